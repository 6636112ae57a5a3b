/*
 * Android effect behind the SizeFontToFit routing effect: it limits the native TextView to two
 * lines when the element's MultiLine attached value is true, otherwise to one, and then attaches a
 * ShrinkTextOnLayoutChangeListener for that view. The listener is kept in a field so that
 * detaching removes the same instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using Android.Widget;

[assembly: ResolutionGroupName("ValbeVelEffects")]
[assembly: ExportEffect(typeof(ValbeVel.Droid.LabelSizeFontToFitEffect), "SizeFontToFitEffect")]

namespace ValbeVel.Droid
{
    /// <summary>
    /// Label Android Effect
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LabelSizeFontToFitEffect : PlatformEffect
    {
        private ShrinkTextOnLayoutChangeListener _listener;

        protected override void OnAttached()
        {
            // A control that is not a TextView gets no line limit and no listener.
            if (!(Control is TextView control))
                return;

            var MultiLine = ValbeVel.SizeFontToFitEffect.GetMultiLine(Element);

            if (MultiLine)
            {
                control.SetMaxLines(2);
            }
            else
            {
                control.SetMaxLines(1);
            }
            
            control.AddOnLayoutChangeListener(_listener = new ShrinkTextOnLayoutChangeListener(control));
        }

        protected override void OnDetached()
        {
            if (!(Control is TextView control))
                return;
            control.RemoveOnLayoutChangeListener(_listener);
        }
    }
}
