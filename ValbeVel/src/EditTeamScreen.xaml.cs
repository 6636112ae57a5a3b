/*
 * Creates a new team group or edits a stored one: the user names the group and builds a list of at
 * most eight teams, which is then saved through the iStorage dependency service. The constructor
 * loads the group when a name is given and wires up the taps and list events. Every change then
 * runs UpdateButtonAvailability, which recomputes _canSave and the button colours. Save checks
 * that flag, asks before replacing a different stored group, drops empty team names, serialises
 * the group and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTeamScreen : ContentPage
    {
        private Entity.eTeamGroup _teamGroup;
        /// <summary>
        /// Holds the name the page was opened with, where empty means add mode; saving under this
        /// same name overwrites without asking.
        /// </summary>
        private string _originalGroupName = "";
        /// <summary>
        /// Set only by UpdateButtonAvailability; while false, save taps do nothing.
        /// </summary>
        private bool _canSave = false;

        public EditTeamScreen(string GroupName)
        {
            this._originalGroupName = GroupName;
            if(!string.IsNullOrEmpty(GroupName))
            {
                this.Title = string.Format(Translation.Strings.Team_Title_Edit, GroupName);
            }
            else
            {
                this.Title = Translation.Strings.Team_Title_Add;
            }

            InitializeComponent();


            NavigationPage.SetHasNavigationBar(this, false);

            var tgrCancel = new TapGestureRecognizer();
            tgrCancel.Tapped += CancelTapRecognizer_Tapped;
            CancelButton.GestureRecognizers.Add(tgrCancel);

            var tgrSave = new TapGestureRecognizer();
            tgrSave.Tapped += SaveTapRecognizer_Tapped;
            SaveButton.GestureRecognizers.Add(tgrSave);

            var tgrAddTeam = new TapGestureRecognizer();
            tgrAddTeam.Tapped += AddTeamRecognizer_Tapped;
            btnAddTeam.GestureRecognizers.Add(tgrAddTeam);

            txtGroupName.TextChanged += TxtGroupName_TextChanged;
            TeamsList.ItemDeleted += TeamsList_ItemDeleted;
            TeamsList.ListUpdated += TeamsList_Updated;

            // In edit mode the stored text is deserialised and the list is bound to the group's
            // own Teams collection.
            if(!string.IsNullOrEmpty(GroupName))
            {
                _teamGroup = Entity.eTeamGroup.Deserialise(DependencyService.Get<iStorage>().LoadTeamGroup(GroupName));
                txtGroupName.Text = GroupName;
                TeamsList.ItemsSource = _teamGroup.Teams;
            }
            else
            {
                _teamGroup = new Entity.eTeamGroup();
                TeamsList.ItemsSource = _teamGroup.Teams;
            }

            // Runs once here so both buttons show the right state before any event fires.
            UpdateButtonAvailability();
        }

        #region events
        private void AddTeamRecognizer_Tapped(object sender, EventArgs e)
        {
            // Works on a copy of the current items; assigning it back below replaces the list's
            // source.
            var teams = new List<string>(TeamsList.ItemsSource);
            if(teams.Count < 8)
            {
                string nextName = "";
                // Takes the first default name numbered 1 to 8 not yet in the list. With fewer
                // than eight items, one of the eight is always free; with "Team 1" and "Team 3"
                // present, i=1 is taken and i=2 is used.
                for (int i = 1; i < 9; i++)
                {
                    nextName = string.Format(Translation.Strings.Team_DefaultTeamName, i);
                    if(!teams.Contains(nextName))
                    {//we found a name that doesn't exist yet, so we can use that
                        break;
                    }

                }
                teams.Add(nextName);

                TeamsList.ItemsSource = teams;

                // Walks the inner list's source to find its last item, so the newly added team can
                // be scrolled into view.
                object lastItem = null;
                foreach(var t in TeamsList._list.ItemsSource)
                {
                    lastItem = t;
                }

                if(lastItem != null) TeamsList._list.ScrollTo(lastItem, ScrollToPosition.MakeVisible, true);
                
            }
            UpdateButtonAvailability();
        }

        private void TeamsList_Updated()
        {
            UpdateButtonAvailability();
        }

        private void TeamsList_ItemDeleted(string NewItem)
        {
            UpdateButtonAvailability();
        }

        private void TxtGroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonAvailability();
        }

        private async void SaveTapRecognizer_Tapped(object sender, EventArgs e)
        {
            if(_canSave)
            {
                //see if this is being overwritten
                bool performsave = true;
                // The trimmed name is checked against every stored group name.
                if (DependencyService.Get<iStorage>().GetTeamGroupsList().Contains(this.txtGroupName.Text.Trim()))
                {
                    //need to ask about overwrite
                    if (this.txtGroupName.Text.Trim().Equals(this._originalGroupName))
                    {//no message required, overwriting what's being edited
                        performsave = true;
                    }
                    else
                    {
                        // Only a name that belongs to a different stored group prompts; the user's
                        // answer decides whether the save goes ahead.
                        performsave = await DisplayAlert(string.Format(Translation.Strings.Team_Overwrite_Title, this.txtGroupName.Text), string.Format(Translation.Strings.Team_Overwrite_Warning, this.txtGroupName.Text), Translation.Strings.Team_Overwrite_Confirm, Translation.Strings.Team_Overwrite_Cancel);
                    }
                }

                if (performsave)
                {
                    _teamGroup.Teams = TeamsList.ItemsSource;
                    _teamGroup.GroupName = txtGroupName.Text.Trim();
                    // Each Remove call drops one empty entry, so the loop repeats until none are
                    // left; names made only of whitespace stay.
                    while(_teamGroup.Teams.Contains(""))
                    {
                        _teamGroup.Teams.Remove("");
                    }
                    DependencyService.Get<iStorage>().SaveTeamGroup(_teamGroup.GroupName, _teamGroup.Serialize());
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Leaves without writing anything; the pop is not awaited.
        /// </summary>
        private void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            //nothing to do, so just go back
            Navigation.PopAsync();
        }
        #endregion

        #region methods
        private void UpdateButtonAvailability()
        {
            // The add button greys out at eight teams, the same limit that
            // AddTeamRecognizer_Tapped enforces.
            btnAddTeam.TextColor = TeamsList.ItemsSource.Count < 8 ? aPresentation.BUTTON_ENABLED : aPresentation.BUTTON_DISABLED;
            // Saving needs one to eight teams, a first team that isn't blank, and a group name
            // that isn't blank; teams after the first aren't checked here.
            _canSave = TeamsList.ItemsSource.Count > 0 &&  TeamsList.ItemsSource.Count <= 8 && TeamsList.ItemsSource[0].Trim() != "" && !string.IsNullOrWhiteSpace(this.txtGroupName.Text) && this.txtGroupName.Text.Length > 0;
            SaveButton.TextColor = _canSave ? aPresentation.BUTTON_ENABLED : aPresentation.BUTTON_DISABLED;
        }
        #endregion
    }
}
