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
    /// Attached settings the platform effect reads from its label.
    /// </summary>
    public static class SizeFontToFitEffect
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.CreateAttached("Width", typeof(double), typeof(SizeFontToFitEffect), 0.0);
        public static readonly BindableProperty HeightProperty = BindableProperty.CreateAttached("Height", typeof(double), typeof(SizeFontToFitEffect), 0.0);
        public static readonly BindableProperty MultiLineProperty = BindableProperty.CreateAttached("MultiLine", typeof(bool), typeof(SizeFontToFitEffect), false);

        public static double GetWidth(BindableObject view) { return (double)view.GetValue(WidthProperty); }
        public static double GetHeight(BindableObject view) { return (double)view.GetValue(HeightProperty); }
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
