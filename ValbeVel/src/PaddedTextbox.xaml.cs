/*
 * A content view that pairs an entry named TextBox with a label named label. Each text change in
 * the entry is copied to the label, and the label's colors are what this view exposes. Tapping
 * anywhere on the view refocuses the entry. Focus and completion on the entry are raised again as
 * this view's own events, with the view as the argument.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaddedTextbox : ContentView
    {
        /// <summary>
        /// Declaring Focused here hides the inherited VisualElement.Focused event, so subscribers
        /// through this type receive the view, not FocusEventArgs.
        /// </summary>
        public delegate void FocusedEvent(PaddedTextbox TextBox);
        public event FocusedEvent Focused;

        public delegate void CompletedEvent(PaddedTextbox TextBox);
        public event CompletedEvent Completed;

        public PaddedTextbox()
        {
            InitializeComponent();

            TextBox.Focused += TextBox_Focused;
            TextBox.Completed += TextBox_Completed;
            TextBox.TextChanged += TextBox_TextChanged;

            TextBox.Unfocus();

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += label_Tapped;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void label_Tapped(object sender, EventArgs e)
        {
            TextBox.Unfocus();


            // Focus is queued on the main thread so it runs after the Unfocus above, which lets a
            // tap refocus an entry that already has focus.
            Device.BeginInvokeOnMainThread(() =>
            {
                TextBox.Focus();
            });
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            label.Text = TextBox.Text;
        }

        private void TextBox_Completed(object sender, EventArgs e)
        {
            if (Completed != null)
            {
                // The entry loses focus only when a Completed handler is attached; with none,
                // focus stays where it was.
                Completed(this);
                TextBox.Unfocus();
            }
        }

        private void TextBox_Focused(object sender, FocusEventArgs e)
        {
            if (Focused != null)
            {
                Focused(this);
            }
        }

		public string Text
        {
            get
            {
                return TextBox.Text;
            }
            set
            {
                TextBox.Text = value;
                // The label is also set directly, so it matches the new text even when the entry
                // raises no TextChanged.
                label.Text = value;
            }
        }

        public double FontSize
        {
            get
            {
                return TextBox.FontSize;
            }
            set
            {
                TextBox.FontSize = value;
            }
        }

        
        /// <summary>
        /// Hides the inherited BackgroundColor, so setting it through this type colors only the
        /// label, not the view itself.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return label.BackgroundColor;
            }
            set
            {
                label.BackgroundColor = value;
            }

        }

        public Color TextColor
        {
            get
            {
                return label.TextColor;
            }
            set
            {
                label.TextColor = value;
            }
        }
    }
}
