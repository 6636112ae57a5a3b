/*
 * Keeps an ordered list of trimmed tags without repeats and shows each tag as a tappable button in
 * TagList. Tags come in through the add button, AddTag or the Tags setter. Tapping a tag's button
 * removes that tag, and the trimmed button text is what links each button to its list entry.
 */
using ValbeVel.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagEntry : ContentView
    {
        public List<string> Tags
        {
            get { return _tags; }
            set
            {
                // The copy is taken before clearing, so assigning this control's own list is not
                // emptied by ClearAllTags before it is read.
                var newTags = value == null ? new List<string>() : new List<string>(value);
                ClearAllTags();
                foreach(string s in newTags)
                {
                    AddTag(s);
                }
            }
        }
        private List<string> _tags = new List<string>();

        public TagEntry()
        {
            InitializeComponent();
            AddTagButton.Clicked += AddTagButton_Clicked;
        }

        private void AddTagButton_Clicked(object sender, EventArgs e)
        {
            this.AddTag(newTagBox.Text);
            newTagBox.Text = "";
        }

        public void AddTag(string NewTag)
        {
            if(!string.IsNullOrEmpty(NewTag))
            {
                // The check and the stored entry use the trimmed text, but the button gets the raw
                // text; RemoveTag trims the button text again so they still match.
                if(!_tags.ContainsInsensitive(NewTag.Trim()))
                {
                    _tags.Add(NewTag.Trim());
                    TagList.Children.Add(BuildTagRepresentation(NewTag));
                }
            }
        }

        public void ClearAllTags()
        {
            while(_tags.Count>0)
            {
                // Each RemoveTag call drops the first entry from _tags, so the loop ends when the
                // list is empty.
                RemoveTag(_tags[0]);
            }
        }

        public void RemoveTag(string Tag)
        {
            if(_tags.Contains(Tag))
            {
                _tags.Remove(Tag);
            }

            foreach(View v in TagList.Children)
            {
                // Every child is cast to Button; trimming removes the two-space padding added by
                // BuildTagRepresentation.
                if(((Button)v).Text.Trim() == Tag)
                {
                    TagList.Children.Remove(v);
                    // Returning at once leaves the foreach before it walks the changed collection,
                    // and only the first matching button is removed.
                    return;
                }
            }
        }

        private View BuildTagRepresentation(string Tag)
        {
            var theTag = new Button
            {
                Text = "  " + Tag + "  ",
                BorderRadius = 4,
                BackgroundColor = Color.FromHex("#9FFF"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 4)
            };
            // Each platform names the bundled font file differently; unknown platforms use the iOS
            // name.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    theTag.FontFamily = "MrsKate";
                    break;
                case Device.Android:
                    theTag.FontFamily = "MrsKate.ttf#MrsKate";
                    break;
                case Device.UWP:
                    theTag.FontFamily = "Assets/Fonts/MrsKate.ttf#MrsKate";
                    break;
                default:
                    theTag.FontFamily = "MrsKate";
                    break;
            }
            theTag.Clicked += ReturnTagView_Clicked;
            return theTag;
        }

        private void ReturnTagView_Clicked(object sender, EventArgs e)
        {
            RemoveTag(((Button)sender).Text.Trim());
        }

        public override string ToString()
        {
            // For example, the tags red and blue give "red,blue", and no tags give an empty
            // string.
            return string.Join(",", _tags.ToArray());
        }
    }
}
