/*
 * Declares an empty public class with no members or behaviour.
 */
namespace ValbeVel.Forms
{
    public class Class1
    {
    }
}
