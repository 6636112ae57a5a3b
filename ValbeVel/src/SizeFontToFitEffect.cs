using Xamarin.Forms;

namespace ValbeVel
{
    /// <summary>
    /// Routes to the platform effect exported as "SizeFontToFitEffect" in the "ValbeVelEffects" group,
    /// which shrinks a label's font until its text fits.
    /// </summary>
    public class LabelSizeFontToFitEffect : RoutingEffect
    {
        public LabelSizeFontToFitEffect() : base("ValbeVelEffects.SizeFontToFitEffect")
        {
        }
    }

    /// <summary>
    /// The attached setting the platform effect reads from its label.
    /// </summary>
    public static class SizeFontToFitEffect
    {
        public static readonly BindableProperty MultiLineProperty = BindableProperty.CreateAttached("MultiLine", typeof(bool), typeof(SizeFontToFitEffect), false);

        public static bool GetMultiLine(BindableObject view) { return (bool)view.GetValue(MultiLineProperty); }
        public static void SetMultiLine(BindableObject view, bool value) { view.SetValue(MultiLineProperty, value); }
    }

    /// <summary>
    /// Refits a label's font whenever the trigger that holds it fires (its size changed).
    /// </summary>
    public class SizeChangedTriggerAction : TriggerAction<Label>
    {
        protected override void Invoke(Label sender)
        {
            aPresentation.RefreshFontSize(sender);
        }
    }
}
