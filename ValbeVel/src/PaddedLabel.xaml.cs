/*
 * Wraps an inner label (LabelBox) in a Border view and exposes its text, colours, weight and
 * wrapping as properties that write straight through to those inner controls. Most setters, and
 * every size change of the view, route through PaddedLabel_SizeChanged, which asks
 * aPresentation.RefreshFontSize to refit the label's font while AutosizeText is true.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaddedLabel : ContentView
    {

        public bool AutosizeText { get; set; }


        public string Text
        {
            get { return LabelBox.Text; }

            set
            {
                LabelBox.Text = value;
                // The handler ignores its arguments, so nulls are passed; new text may need a
                // different font size.
                PaddedLabel_SizeChanged(null, null);
            }
        }


        public Color BackgroundColor
        {
            // Reads and writes the Border's colour rather than this view's own background.
            get { return Border.BackgroundColor; }

            set { 
                Border.BackgroundColor = value;
                PaddedLabel_SizeChanged(null, null);
            }
        }



        public Color TextColor
        {
            get { return LabelBox.TextColor; }

            set { 
                LabelBox.TextColor = value;
                PaddedLabel_SizeChanged(null, null);
            }
        }




        public bool Bold
        {
            get { return LabelBox.FontAttributes == FontAttributes.Bold; }

            set { 
                LabelBox.FontAttributes = value ? FontAttributes.Bold : FontAttributes.None;
                PaddedLabel_SizeChanged(null, null);
            }
        }

        public bool Multiline
        {
            get { return LabelBox.LineBreakMode == LineBreakMode.WordWrap; }

            set
            {
                LabelBox.LineBreakMode = value ? LineBreakMode.WordWrap : LineBreakMode.NoWrap;
                // This setter does not trigger a refit; the wrap mode is passed to
                // SizeFontToFitEffect instead.
                SizeFontToFitEffect.SetMultiLine(LabelBox, value);
            }
        }



        public PaddedLabel()
        {
            InitializeComponent();
            // Autosizing starts enabled for every new instance.
            AutosizeText = true;

            this.SizeChanged += PaddedLabel_SizeChanged;
        }

        public void PaddedLabel_SizeChanged(object sender, EventArgs e)
        {
            if (AutosizeText)
            {
                ValbeVel.aPresentation.RefreshFontSize(LabelBox);
            }
        }

        public void ResizeText()
        {
            // Skips the AutosizeText check, so callers can force a refit while autosizing is off.
            ValbeVel.aPresentation.RefreshFontSize(LabelBox);
        }
    }
}
