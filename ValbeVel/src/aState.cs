using System;
using System.Collections.Generic;
using System.Text;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using ValbeVel.Entity;

namespace ValbeVel
{
    public class aState
    {
        public eGame Game;

        public enum QuestionStates { Closed, ShowingQuestion, ShowingAnswer, Animating };
        public QuestionStates QuestionState { get; set; }

        private const int STATE_FRESHNESS_MINUTES = 10; // state is only valid for x number of minutes.

        // To store the state we use characters that are uncommon in strings
        const string UNIT_SEPARATOR = "\u001F";     // Separate characters in a stuct.
        const string RECORD_SEPARATOR = "\u001E";   // Separates records
        
        public static int[] DEFAULT_POINTS = new []{ 100, 200, 300, 400, 500 };

        public aState()
        {
            Game = new eGame();
            Game.OriginalCreator = aSettings.GetOriginalCreator();
        }

        public aState(string SerializedTeamGroup, string SerialisedGame)
        {
            Initialise(
                SerializedTeamGroup == null ? null : eTeamGroup.Deserialise(SerializedTeamGroup), 
                eGame.Deserialise(SerialisedGame));
        }

        private int _currentTeam = -1;
        public int CurrentTeam { get
            {
                return _currentTeam;
            }
            set
            {                
                _currentTeam = value;
            }
        }

        public List<string> TeamNames = new List<string>();
        public List<int> TeamScores = new List<int>();
        public bool EditMode { get; set; }
        public string GroupName { get; set; }
        
        private void Initialise(eTeamGroup TeamGroup, eGame NewGame)
        {
            if(TeamGroup!=null)
            foreach (string Team in TeamGroup.Teams)
            {
                TeamNames.Add(Team);
                TeamScores.Add(0);
            }

            if (NewGame != null)
            {
                Game = NewGame;
            }
        }

        public string Serialize()
        {
            // We use the unit and record separator characters, which are
            // VERY unlikley to be used in the normal course of generating text,
            // as field separators within the literal representation of the state.

            // We have a fixed format for serialisation, which takes the form 
            // of the following.
            //
            // Time the state expires
            // Cached Team Group Name
            // Current Score 1, Current Score 2, ... (unit separated)
            // Game Name
            // Questions available per category (unit separated, each category record separated)

            // Note the information here is dependent on the game file.
            // ie. The game file stores team group name etc.
            
            var ret = new StringBuilder();

            DateTime stamp = DateTime.Now.AddMinutes(STATE_FRESHNESS_MINUTES);
            ret.AppendLine(stamp.ToString());
            ret.AppendLine(GroupName);
            ret.AppendLine(String.Join(UNIT_SEPARATOR, TeamScores.ToArray()));
            ret.AppendLine(Game.Name);
            foreach (eCategory Category in Game.Categories)
            {
                ret.Append(String.Join(UNIT_SEPARATOR, Category._questionsAvailable));
                ret.Append(RECORD_SEPARATOR);
            }

            return ret.ToString();
        }

        /// 
        /// Deserialization assumes the Team Group and Game are already
        /// deserialised (by whatever means) ie. required games are not 
        /// provided when generated.
        /// 
        public static aState Deserialize(string Serialization)
        {
            if (String.IsNullOrEmpty(Serialization)) return null;

            aState ret = null;
            bool Stale = false;
            var CurrentSerialization = Serialization.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            try
            {
                // Has the user waited too long before re-connecting to their device?
                // Don't restore state because the value is quite probably different to what
                // it was when the state was saved.
                DateTime Stamp = DateTime.Parse(CurrentSerialization[0]);
                if (DateTime.Now <= Stamp)
                {
                    string Group = CurrentSerialization[1];
                    string Scores = CurrentSerialization[2];
                    string GameName = CurrentSerialization[3];
                    string Categories = CurrentSerialization[4];
                    
                    // ok, loading state is a little more tricky to manage as the Game needs
                    // to be loaded from the filesystem.
                    ret = new aState(DependencyService.Get<iStorage>().LoadTeamGroup(Group), DependencyService.Get<iStorage>().LoadGame(GameName));
                    ret.GroupName = Group;
                    ret.Game.Name = GameName;
                    var StrScores = Scores.Split(UNIT_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < StrScores.Length;++i)
                    {
                        ret.TeamScores[i] = Int32.Parse(StrScores[i]);
                        
                    }

                    var StrCategories = Categories.Split(RECORD_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < StrCategories.Length; ++i)
                    {
                        var StrQuestionsAvailable = StrCategories[i].Split(UNIT_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < StrQuestionsAvailable.Length; ++j)
                        {
                            ret.Game.Categories[i]._questionsAvailable[j] = Boolean.Parse(StrQuestionsAvailable[j]);
                        }
                    }
                }
                else
                {
                    Stale = true;
                }

            }
            catch
            {
                ret = null;
            }

            if (Stale)
            {
                DependencyService.Get<iStorage>().DeleteState();
            }

            return ret;
        }
    }
}
