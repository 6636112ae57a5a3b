/*
 * Turns pan updates into swipe directions. On any update where the pan's running total has moved
 * more than 20 units along one axis while staying within 5 of zero on the other, Swiped is raised
 * for that direction. A single pan can therefore raise it on several updates.
 */
using Xamarin.Forms;

namespace ValbeVel
{
    public class SwipeGestureRecognizer : PanGestureRecognizer
    {
        public delegate void SwipedEvent(SwipeDirections SwipeDirection);
        public event SwipedEvent Swiped;
        private const int SWIPE_THRESHOLD = 20;
        public SwipeGestureRecognizer()
        {
            PanUpdated += SwipeGestureRecognizer_PanUpdated;
        }

        void SwipeGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // & evaluates both comparisons here, giving the same result as &&. For example, TotalX
            // 30 with TotalY 2 raises Right, while TotalY 6 raises nothing.
            if ((e.TotalY > -5   & (e.TotalY < 5)))
            {
                if (e.TotalX > SWIPE_THRESHOLD)
                {
                    Swiped(SwipeDirections.Right);
                }
                if (e.TotalX < -SWIPE_THRESHOLD)
                {
                    Swiped(SwipeDirections.Left);
                }
            }

            if ((e.TotalX > -5 & (e.TotalX < 5)))
            {
                if (e.TotalY > SWIPE_THRESHOLD)
                {
                    Swiped(SwipeDirections.Down);
                }

                if (e.TotalY < -SWIPE_THRESHOLD)
                {
                    Swiped(SwipeDirections.Up);
                }
            }
        }
    }
}
