/*
 * A ViewCell subclass whose empty constructor adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace ValbeVel
{
    public class ViewCellTransparent : ViewCell
    {
        public ViewCellTransparent()
        {
        }
    }
}
