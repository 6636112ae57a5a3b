/*
 * Shows the end-of-game podium: it ranks team scores into up to three places and removes grid rows
 * for any place that has no team. It then reveals each place in turn with sounds and a counting
 * score. The constructor computes the placings and builds the hidden layout, and OnAppearing then
 * runs the timed reveal. A tap during the reveal sets _tapped, which makes ScrollPoints jump to
 * the final value. A tap after the reveal stops all sounds and returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WinScreen : ContentPage
    {
        aState _state;
        /// <summary>
        /// Set only when OnAppearing has revealed every place; until then a tap cannot leave the
        /// page.
        /// </summary>
        private bool _finished;
        /// <summary>
        /// Set by a tap during the reveal and never cleared, so every later ScrollPoints call also
        /// jumps straight to its final value.
        /// </summary>
        private bool _tapped;
        iSoundPlayer _sound;
        /// <summary>
        /// One to three entries in place order, with index 0 as first place; each key may join
        /// several tied team names with " &amp; ".
        /// </summary>
        List<KeyValuePair<string, int>> _results;

        public WinScreen(aState State)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _state = State;

            // Placings must exist before BuildScreen, because their count decides which grid rows
            // stay.
            _results = DeterminePlacings(State);
            BuildScreen(_results);

            //tap to continue
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += Tapped;
            layoutGrid.GestureRecognizers.Add(tap);

            // Tapped and OnAppearing both use this platform sound implementation from the
            // DependencyService.
            _sound = DependencyService.Get<iSoundPlayer>();
        }
        void Tapped(object sender, EventArgs e)
        {
            if (_finished)
            {
                _sound.StopAllSounds();
                // The returned task is not awaited, so the handler returns as soon as navigation
                // starts.
                Navigation.PopToRootAsync();
            }
            else
            {
                _tapped = true;
            }
        }

        /// <summary>
        /// The reveal goes first place, then second, then third. Music plays for 3 s before the
        /// first name appears, and each score appears 1 s after its name. Lower places also wait 1
        /// s before their name.
        /// </summary>
        protected override async void OnAppearing()
        {
            _sound.PlaySound("winScreenMusic");
            await Task.Delay(3000);
            _sound.PlaySound("winScreenHit");
            team1Name.IsVisible = true;
            await Task.Delay(1000);
            team1Score.IsVisible = true;
            // The count-down loop plays for a score of zero or less. The same condition picks
            // which loop to stop once counting ends.
            _sound.PlaySound((_results[0].Value > 0) ? "winScreenPointCountUpLoop" : "winScreenPointCountDownLoop");
            await ScrollPoints(team1Score, _results[0].Value);
            _sound.StopSound((_results[0].Value > 0) ? "winScreenPointCountUpLoop" : "winScreenPointCountDownLoop");
            _sound.PlaySound("winScreenHit");
            _sound.PlaySound("winScreenCheer");

            // The Count checks match the rows BuildScreen kept, so labels for removed places are
            // never touched.
            if (_results.Count > 1)
            {
                await Task.Delay(1000);
                _sound.PlaySound("winScreenHit");
                team2Name.IsVisible = true;
                await Task.Delay(1000);
                team2Score.IsVisible = true;
                _sound.PlaySound((_results[1].Value > 0) ? "winScreenPointCountUpLoop" : "winScreenPointCountDownLoop");
                await ScrollPoints(team2Score, _results[1].Value);
                _sound.StopSound((_results[1].Value > 0) ? "winScreenPointCountUpLoop" : "winScreenPointCountDownLoop");
                _sound.PlaySound("winScreenHit");
            }

            if (_results.Count > 2)
            {
                await Task.Delay(1000);
                _sound.PlaySound("winScreenHit");
                team3Name.IsVisible = true;
                await Task.Delay(1000);
                team3Score.IsVisible = true;
                _sound.PlaySound((_results[2].Value > 0) ? "winScreenPointCountUpLoop" : "winScreenPointCountDownLoop");
                await ScrollPoints(team3Score, _results[2].Value);
                _sound.StopSound((_results[2].Value > 0) ? "winScreenPointCountUpLoop" : "winScreenPointCountDownLoop");
                _sound.PlaySound("winScreenHit");
            }
            // Only from here on does a tap navigate away instead of skipping a count.
            _finished = true;
        }

        /// <summary>
        /// Third place is handled before second so RowDefinitions.RemoveAt(2) runs before
        /// RemoveAt(1). With one result, row 2 is removed and then row 1, leaving row 0. The
        /// reverse order would shift the old row 2 down to index 1 first. This relies on the grid
        /// defining three rows.
        /// </summary>
        private void BuildScreen(List<KeyValuePair<string, int>> results)
        {
            // Initialize the display of third-place information.
            if (results.Count == 3)
            {
                team3Name.Text = results[2].Key;
                team3Score.Text = "0";
                team3Name.BackgroundColor = Color.Black;
                team3Name.TextColor = Color.FromRgb(134, 87, 17);
                team3Score.BackgroundColor = Color.Black;
                team3Score.TextColor = Color.FromRgb(134, 87, 17);
                // Each label starts hidden and reading "0" so OnAppearing can reveal it and count
                // up from zero.
                team3Name.IsVisible = false;
                team3Score.IsVisible = false;
            }
            else
            {
                layoutGrid.Children.Remove(team3Name);
                layoutGrid.Children.Remove(team3Score);
                layoutGrid.Children.Remove(team3Medal);
                layoutGrid.RowDefinitions.RemoveAt(2);
            }

            // Initialize the display of second-place information.
            if (results.Count >= 2)
            {
                team2Name.Text = results[1].Key;
                team2Score.Text = "0";
                team2Name.BackgroundColor = Color.Black;
                team2Name.TextColor = Color.FromRgb(155, 155, 155);
                team2Score.BackgroundColor = Color.Black;
                team2Score.TextColor = Color.FromRgb(155, 155, 155);
                team2Name.IsVisible = false;
                team2Score.IsVisible = false;
            }
            else
            {
                layoutGrid.Children.Remove(team2Name);
                layoutGrid.Children.Remove(team2Score);
                layoutGrid.Children.Remove(team2Medal);
                layoutGrid.RowDefinitions.RemoveAt(1);
            }

            // Initialize the display of first-place information.
            team1Name.Text = results[0].Key;
            // First place is always filled, because DeterminePlacings always adds a first entry.
            team1Score.Text = "0";
            team1Name.BackgroundColor = Color.Black;
            team1Name.TextColor = Color.FromRgb(253, 210, 58);
            team1Score.BackgroundColor = Color.Black;
            team1Score.TextColor = Color.FromRgb(253, 210, 58);
            team1Name.IsVisible = false;
            team1Score.IsVisible = false;
        }

        /// <summary>
        /// Find each team with the highest, second-highest and third-highest 
        /// scores in state and return them in place order.
        /// </summary>
        private List<KeyValuePair<string, int>> DeterminePlacings(aState state)
        {
            // Example with scores [5, 9, 9, 2, 5] for teams A to E: highest is 9, second is 5 and
            // third is 2. The result is ("B & C", 9), ("A & E", 5), ("D", 2).
            string firstPlaceNames = "";
            string secondPlaceNames = "";
            string thirdPlaceNames = "";
            int highest = int.MinValue;
            int secondHighest = int.MinValue;
            int thirdHighest = int.MinValue;

            // Find highest score.
            foreach (int score in state.TeamScores)
            {
                if (score > highest)
                {
                    highest = score;
                }
            }

            // Find second-highest score.
            foreach (int score in state.TeamScores)
            {
                // The strict less-than keeps tied leaders out of second place. If every score is
                // equal, secondHighest stays int.MinValue, and so does thirdHighest below.
                if (score > secondHighest && score < highest)
                {
                    secondHighest = score;
                }
            }

            // Find third-highest score.
            foreach (int score in state.TeamScores)
            {
                if (score > thirdHighest && score < secondHighest)
                {
                    thirdHighest = score;
                }
            }

            for (int iTeam = 0; iTeam < state.TeamScores.Count; iTeam++)
            {
                // Build string of names matching highest score.
                if (state.TeamScores[iTeam] == highest)
                {
                    if (firstPlaceNames.Length > 0)
                    {
                        firstPlaceNames += " & ";
                    }
                    firstPlaceNames += state.TeamNames[iTeam];
                }

                // Build string of names matching second-highest score.
                if (secondHighest > int.MinValue && state.TeamScores[iTeam] == secondHighest)
                {
                    if (secondPlaceNames.Length > 0)
                    {
                        secondPlaceNames += " & ";
                    }
                    secondPlaceNames += state.TeamNames[iTeam];
                }

                // Build string of names matching third-highest score.
                if (thirdHighest > int.MinValue && state.TeamScores[iTeam] == thirdHighest)
                {
                    if (thirdPlaceNames.Length > 0)
                    {
                        thirdPlaceNames += " & ";
                    }
                    thirdPlaceNames += state.TeamNames[iTeam];
                }
            }

            List<KeyValuePair<string, int>> returnResults = new List<KeyValuePair<string, int>>();
            // The first entry is always added. With no teams its name is empty and its score is
            // int.MinValue.
            returnResults.Add(new KeyValuePair<string, int>(firstPlaceNames, highest));
            
            // Lower places are listed only if some team matched them, so the list never has gaps.
            if (secondPlaceNames.Length > 0)
            {
                returnResults.Add(new KeyValuePair<string, int>(secondPlaceNames, secondHighest));
            }

            if (thirdPlaceNames.Length > 0)
            {
                returnResults.Add(new KeyValuePair<string, int>(thirdPlaceNames, thirdHighest));
            }

            return returnResults;
        }

        public async Task ScrollPoints(PaddedLabel ScoreLabel, int PointsToAdd)
        {
            // The signed value is kept for the final label, because PointsToAdd is overwritten
            // with its absolute value below.
            int finalScore = PointsToAdd;
            int step = 7;
            int incrementer = (PointsToAdd >= 0) ? step : step * -1;
            PointsToAdd = Math.Abs(PointsToAdd);
            int scoreLabelValue = 0;

            // The label counts in steps of 7 every 30 ms and stops once the remaining points are 7
            // or fewer, or a tap has occurred. For 20: the label shows 7, then 14, and the last
            // line sets 20. For -20: it shows -7, then -14, then -20.
            while (PointsToAdd > step && !_tapped)
            {
                if (PointsToAdd > 0)
                {
                    scoreLabelValue += incrementer;
                }
                PointsToAdd -= step;

                ScoreLabel.Text = scoreLabelValue.ToString();
                await Task.Delay(30);
            }
            // The exact score is always shown last, whether the loop finished or was cut short by
            // a tap.
            ScoreLabel.Text = finalScore.ToString();
        }
    }
}
