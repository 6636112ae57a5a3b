/*
 * Declares an internal class Translation that has no members.
 */
namespace ValbeVel.Translation
{
	class Translation
	{
	}
}
