/*
 * Bindable row model for a list cell. Every setter raises PropertyChanged with the property's
 * name, even when the value is the same, so bound cells always refresh. SetColors switches the row
 * between black on yellow when selected and white on transparent when not.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace ValbeVel
{
    /// <summary>
    /// One row of a NiceListView: the text and the colours its cell binds to.
    /// </summary>
    public class MyModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _text;
        /// <summary>
        /// These two defaults match what SetColors(false) sets, so a new row starts with the
        /// unselected look.
        /// </summary>
        private Color _backgroundColor = Color.Transparent;
        private Color _textColor = Color.White;
        private bool _focussed;

        public MyModel(string Text)
        {
            _text = Text;
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged("Text"); }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; OnPropertyChanged("BackgroundColor"); }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; OnPropertyChanged("TextColor"); }
        }

        public bool Focussed
        {
            get { return _focussed; }
            // Focussed only raises its notification; it does not change either colour.
            set { _focussed = value; OnPropertyChanged("Focussed"); }
        }

        public void SetColors(bool Selected)
        {
            // Each of these two setters notifies on its own, so a bound cell receives two
            // PropertyChanged events per call.
            BackgroundColor = Selected ? Color.Yellow : Color.Transparent;
            TextColor = Selected ? Color.Black : Color.White;
        }

        /// <summary>
        /// Multi-select rows use exactly the same colours as single selection.
        /// </summary>
        public void SetColorsMultiSelect(bool Selected)
        {
            SetColors(Selected);
        }

        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
