/*
 * Exercises the app's device-side services end to end through the iStorage service resolved from
 * DependencyService. Each test starts an AppOnDevice inside a using block, so the app and its
 * files last only for that test. The first test sets out what a fresh start deploys: a game and a
 * team group, both named "Getting Started", which the later tests build on. PlayedState turns
 * those files into a half-played state that the two progress tests save, serialise and read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValbeVel.Association;
using ValbeVel.Entity;
using Xamarin.Forms;
using Xunit;

namespace ValbeVel.Tests
{
    public class PlatformTests
    {
        /// <summary>
        /// The property is expression-bodied, so the service is looked up on every access, after
        /// the test's AppOnDevice has started.
        /// </summary>
        static iStorage Storage => DependencyService.Get<iStorage>();

        [Fact]
        public void FirstStartDeploysAndListsTheGettingStartedFiles()
        {
            using (var app = new AppOnDevice())
            {
                Assert.Contains("== StartPage ==", app.Screen);
                // Exactly two screen lines must carry this label, so one or three would fail.
                Assert.Equal(2, app.Screen.Split('\n').Count(line => line.Contains("Label \"Getting Started\"")));
                Assert.True(File.Exists(Path.Combine(app.Files, "Getting Started.ValbeVelGame")));
                Assert.True(File.Exists(Path.Combine(app.Files, "Getting Started.ValbeVelClass")));
                Assert.DoesNotContain("SUBSCRIBE!", app.Screen);

                // The subscribe button is missing at first and must appear only after the app has
                // been driven through a 2.5 second wait.
                Assert.Contains("SubscribeButton Label \"SUBSCRIBE!\"", app.Do("wait 2.5"));

                var game = eGame.Deserialise(Storage.LoadGame("Getting Started"));
                Assert.Equal(3, game.Categories.Count);
                // In a freshly deployed game, every question in every category starts open.
                Assert.True(game.Categories.TrueForAll(c => Array.TrueForAll(c._questionsAvailable, a => a)));
                Assert.Equal(2, eTeamGroup.Deserialise(Storage.LoadTeamGroup("Getting Started")).Teams.Count);
            }
        }

        [Fact]
        public void StorageKeepsGamesGroupsListsAndSettings()
        {
            using (var app = new AppOnDevice())
            {
                Storage.SaveGame("Rivers", "game text");
                Storage.SaveGame("Rivers", "newer game text");
                Storage.SaveTeamGroup("Year 5", "group text");
                Assert.Equal("newer game text", Storage.LoadGame("Rivers"));
                // The list is sorted before the check because the assertion doesn't rely on
                // storage order, and the deployed game sits beside the saved one.
                Assert.Equal(new[] { "Getting Started", "Rivers" }, Storage.GetGamesList().OrderBy(n => n));
                Assert.Contains("Year 5", Storage.GetTeamGroupsList());

                Storage.DeleteGame("Rivers");
                Storage.DeleteTeamGroup("Year 5");
                // A deleted game or group loads as an empty string, while a list that was never
                // saved loads as null.
                Assert.Equal("", Storage.LoadGame("Rivers"));
                Assert.Equal("", Storage.LoadTeamGroup("Year 5"));
                Assert.DoesNotContain("Year 5", Storage.GetTeamGroupsList());

                Assert.Null(Storage.LoadList("Topics"));
                Storage.SaveList("Topics", new Dictionary<long, string> { { 3, "History" }, { 12, "Maths" } });
                // List keys are longs and need not be consecutive, as with 3 and 12 here.
                Assert.Equal(new Dictionary<long, string> { { 3, "History" }, { 12, "Maths" } }, Storage.LoadList("Topics"));

                Storage.SaveSettings(new List<string> { "2", "Ada" });
                Assert.Equal(new[] { "2", "Ada" }, Storage.LoadSettings());
            }
        }

        [Fact]
        public void SettingsKeepLanguageAndAuthor()
        {
            using (var app = new AppOnDevice())
            {
                // The first call's argument becomes the stored language, so the next call, with 1,
                // still gets 7.
                Assert.Equal(7, aSettings.GetLanguage(7));
                Assert.Equal(7, aSettings.GetLanguage(1));
                aSettings.SetAuthor("Ada");
                aSettings.SetLanguage(2);
                Assert.Equal("Ada", aSettings.GetAuthor());
                Assert.Equal(2, aSettings.GetLanguage(1));

                // A one-entry settings list isn't read as a language. The author comes back empty,
                // and GetLanguage returns its fallback 1 instead of 5.
                Storage.SaveSettings(new List<string> { "5" });
                Assert.Equal("", aSettings.GetAuthor());
                Assert.Equal(1, aSettings.GetLanguage(1));
            }
        }

        [Fact]
        public void OnlyThisInstallationIsTheOriginalCreator()
        {
            using (var app = new AppOnDevice())
            {
                // Only this installation's own token passes. A token made with another key, with
                // this installation's ID but a different timestamp, or an empty one is rejected.
                Assert.True(aSettings.IsOriginalCreator(aSettings.GetOriginalCreator()));
                Assert.False(aSettings.IsOriginalCreator(aEncryption.EncryptString("1981-Feb-02 10:00:00", "another-installation")));
                Assert.False(aSettings.IsOriginalCreator(aEncryption.EncryptString("1990-Feb-02 10:00:00", aSettings.GetUniqueInstallationID())));
                Assert.False(aSettings.IsOriginalCreator(""));

                var purchased = new DateTime(2021, 3, 4, 15, 16, 17);
                // The round trip keeps only the date, so the 15:16:17 time of day is lost.
                Assert.Equal(purchased.Date, aEncryption.Decrypt(aEncryption.Encrypt(purchased)));
            }
        }

        static aState PlayedState()
        {
            // The state is built from the deployed group text and game text.
            var state = new aState(Storage.LoadTeamGroup("Getting Started"), Storage.LoadGame("Getting Started"));
            state.GroupName = "Getting Started";
            state.Game.Name = "Getting Started";
            state.TeamScores[0] = 300;
            state.TeamScores[1] = -100;
            state.Game.Categories[1].CloseQuestion(2);
            return state;
        }

        [Fact]
        public void SavedProgressComesBackWhileFresh()
        {
            using (var app = new AppOnDevice())
            {
                Storage.SaveState(PlayedState());

                var resumed = aState.Deserialize(Storage.LoadState());

                Assert.Equal("Getting Started", resumed.GroupName);
                Assert.Equal(new[] { "Red Team", "Blue Team" }, resumed.TeamNames);
                Assert.Equal(new[] { 300, -100 }, resumed.TeamScores);
                Assert.Equal(new[] { true, true, false, true, true }, resumed.Game.Categories[1]._questionsAvailable);
                Assert.All(resumed.Game.Categories[0]._questionsAvailable, Assert.True);

                // A state with no team scores keeps its empty line, so the game is still found.
                var noScores = PlayedState();
                noScores.TeamScores.Clear();
                resumed = aState.Deserialize(noScores.Serialize());
                Assert.Equal("Getting Started", resumed.Game.Name);
                Assert.False(resumed.Game.Categories[1]._questionsAvailable[2]);
            }
        }

        [Fact]
        public void StaleOrBrokenProgressIsNotResumed()
        {
            using (var app = new AppOnDevice())
            {
                string saved = PlayedState().Serialize();
                // The first serialised line is the state's timestamp.
                string stamp = saved.Split(Environment.NewLine)[0];

                Storage.SaveState(PlayedState());
                Assert.Null(aState.Deserialize(saved.Replace(stamp, DateTime.Now.AddSeconds(-1).ToString())));
                Assert.Equal("", Storage.LoadState());

                // Unreadable or empty text yields null rather than throwing.
                Assert.Null(aState.Deserialize("not a state"));
                Assert.Null(aState.Deserialize(""));
            }
        }
    }
}
