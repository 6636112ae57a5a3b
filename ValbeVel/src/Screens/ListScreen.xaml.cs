/*
 * Loads languages or categories from a quiz exchange client and lets the player pick one,
 * reporting the entry's numeric key and its text. The constructor subscribes to the client's
 * update event before asking it to refresh, so the list fills when results arrive. The update
 * handler keeps the key-to-text map but shows only the texts, and a selection is turned back into
 * its key by matching the text. Tapping the cancel label pops this page.
 */
using ValbeVel.QuizExchange;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListScreen : ContentPage
    {
        public enum Lists
        {
            Languages,
            Categories,
            Topics,
            Audiences
        }
        public delegate void ItemSelectedEvent(long ItemValue, string ItemText);
        public event ItemSelectedEvent ItemSelected;
        /// <summary>
        /// Latest key-to-text map from the client, kept so that a selected text can be turned back
        /// into its key.
        /// </summary>
        private Dictionary<long, string> _list;
        private QuizExchangeClient _quizExchange;

        public ListScreen()
        {
            InitializeComponent();
        }

        public ListScreen(Lists ListType, string Title, int ParentId, QuizExchangeClient quizExchange)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            TitleLabel.Text = Title;
            ListPicker.ItemSelected += ListPicker_ItemSelected;

            this._quizExchange = quizExchange;
            switch (ListType)
            {
                case Lists.Languages:
                    // Subscribing first means an update raised inside the refresh call itself
                    // still reaches the handler.
                    this._quizExchange.LanguagesUpdated += _quizExchange_ListUpdated;
                    this._quizExchange.RefreshLanguages();
                    break;
                case Lists.Categories:
                    this._quizExchange.CategoriesUpdated += _quizExchange_ListUpdated;
                    this._quizExchange.RefreshCategories(ParentId);
                    break;
            }

            TapGestureRecognizer CancelTapRecognizer = new TapGestureRecognizer();
            CancelTapRecognizer.Tapped += CancelTapRecognizer_Tapped;
            BackButton.GestureRecognizers.Add(CancelTapRecognizer);

        }

        private void _quizExchange_ListUpdated(Dictionary<long, string> UpdatedList)
        {
            this._list = UpdatedList;

            ListPicker.ItemsSource = new List<string>(UpdatedList.Values);
        }

        private void ListPicker_ItemSelected(string SelectedItem)
        {
            if (ItemSelected != null)
            {
                // Texts are compared exactly, and when several entries share a text, only the
                // first one enumerated is reported.
                foreach (KeyValuePair<long, string> kvp in this._list)
                {
                    if (kvp.Value.Equals(SelectedItem))
                    {
                        ItemSelected(kvp.Key, SelectedItem);
                        break;
                    }
                }
            }
        }

        private async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync(true);
        }

    }
}
