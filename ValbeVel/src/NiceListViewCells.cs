/*
 * Supplies the row templates used by the list wrappers: a centred read-only label cell, a
 * transparent variant and an editable entry cell. Each cell binds its colours and text to the row
 * model, picks the custom font path for the running platform, and through an optional context-menu
 * delete reports the row's text back to its owning list. The edit cell also removes the row from
 * the list itself before reporting it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;


namespace ValbeVel
{
    /// <summary>
    /// Read-only row whose label binds to the row model's text and colours.
    /// </summary>
    public class MyCell : ViewCell
    {
        public MyCell(NiceListView model, bool CanDelete)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small")
            };

            // These paths resolve against the cell's binding context, which is the MyModel row the
            // ListView assigns.
            label.SetBinding(Label.BackgroundColorProperty, "BackgroundColor");
            label.SetBinding(Label.TextColorProperty, "TextColor");
            label.SetBinding(Label.TextProperty, "Text");

            // Each platform locates a bundled font by a different name or path, so the family
            // string is chosen at runtime.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    label.FontFamily = "MrsKate";
                    break;
                case Device.Android:
                    label.FontFamily = "MrsKate.ttf#MrsKate";
                    break;
                case Device.UWP:
                    label.FontFamily = "Assets/Fonts/MrsKate.ttf#MrsKate";
                    break;
            }

            label.SizeChanged += Label_SizeChanged;

            // Only the deleting lists add this menu; without it the cell has no context actions.
            if (CanDelete)
            {
                var del = new MenuItem { Text = Translation.Strings.Common_Delete, IsDestructive = true };
                // Binding to "." passes the row model itself, so the handler can read the text of
                // the row that was pressed.
                del.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                del.Clicked += (sender, e) =>
                {
                    var mi = ((MenuItem)sender);
                    model.List_ItemDeleted(((MyModel)mi.CommandParameter).Text);
                };

                this.ContextActions.Add(del);
            }
            this.View = label;

        }

        private void Label_SizeChanged(object sender, System.EventArgs e)
        {
        }
    }
    /// <summary>
    /// A MyCell row whose own background stays transparent; only the bound label colours mark it.
    /// </summary>
    public class MyCellTransparent : MyCell
    {
        public MyCellTransparent(NiceListView model, bool CanDelete) : base(model, CanDelete)
        {
        }
    }
    /// <summary>
    /// Editable row whose entry fills the cell and edits the row model's text.
    /// </summary>
    public class MyEditCell : ViewCell
    {
        public MyEditCell(NiceListViewEditor model)
        {

            var layout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            Entry TextBox;
            TextBox = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            TextBox.SetBinding(Entry.BackgroundColorProperty, "BackgroundColor");
            TextBox.SetBinding(Entry.TextColorProperty, "TextColor");
            TextBox.SetBinding(Entry.TextProperty, "Text");
            // Links the entry's focus to the row's Focussed flag, which List_Updated sets for
            // empty rows.
            TextBox.SetBinding(Entry.IsFocusedProperty, "Focussed");

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    TextBox.FontFamily = "MrsKate";
                    break;
                case Device.Android:
                    TextBox.FontFamily = "MrsKate.ttf#MrsKate";
                    break;
                case Device.UWP:
                    TextBox.FontFamily = "Assets/Fonts/MrsKate.ttf#MrsKate";
                    break;
            }


            // The constraints pin the entry at the origin and make it as wide and tall as the
            // layout.
            layout.Children.Add(TextBox, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            var del = new MenuItem { Text = Translation.Strings.Common_Delete, IsDestructive = true };
            del.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            // Rebuilds the item list without the pressed text, reassigns it, and only then raises
            // the delete event.
            del.Clicked += (sender, e) =>
            {
                var mi = ((MenuItem)sender);
                var deletedItem = ((MyModel)mi.CommandParameter).Text;

                // List.Remove drops only the first match, so deleting "A" from ["A","B","A"]
                // leaves ["B","A"].
                var lst = new List<string>(model.ItemsSource);
                if (lst.Contains(deletedItem))
                {
                    lst.Remove(deletedItem);
                }

                model.ItemsSource = lst;

                model.List_ItemDeleted(deletedItem);
            };
            this.ContextActions.Add(del);

            this.View = layout;

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
