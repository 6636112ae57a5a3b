/*
 * Drives the app through its local screens: team groups, the game editor, the saving rules, play
 * with scoring and the win screen, resuming after a restart, house ads and the subscription page.
 * Tests plant games and team groups through the iStorage service, steer the app with text
 * commands, and read the stored XML back through the entity classes. Tap targets an element by a
 * line of its screen text, using the number AppOnDevice.Number gives for it. The ad-break theory
 * instead calls AdBreak directly on a game state and counts the ad pages pushed onto a navigation
 * stack.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ValbeVel.Control;
using ValbeVel.Entity;
using Xamarin.Forms;
using Xunit;

namespace ValbeVel.Tests
{
    public class GameTests
    {
        static iStorage Storage => DependencyService.Get<iStorage>();

        static string Tap(AppOnDevice app, string text)
        {
            return app.Do("tap " + app.Number(text));
        }

        [Fact]
        public void TeamGroupsAreAddedEditedAndDeleted()
        {
            using (var app = new AppOnDevice())
            {
                // Cancelling after adding a team leaves only the existing group in storage, which
                // is checked after a one-second wait.
                app.Do("tap AddTeamButton", "tap btnAddTeam", "tap CancelButton", "wait 1");
                Assert.Equal(new[] { "Getting Started" }, Storage.GetTeamGroupsList());

                app.Do("tap AddTeamButton", "tap SaveButton");
                Assert.Contains("== EditTeamScreen ==", app.Screen);
                // Nine taps of Add still stop at Team 8; the screen never goes past eight teams.
                for (int i = 0; i < 9; i++)
                    app.Do("tap btnAddTeam");
                Assert.Contains("Entry \"Team 8\"", app.Screen);
                Assert.DoesNotContain("Team 9", app.Screen);

                // Renames Team 1, deletes Team 2 through its context menu, then tries the taken
                // name Getting Started, which asks before overwriting; after cancelling, the group
                // is saved as Year 5 instead.
                app.Do("type " + app.Number("Entry \"Team 1\"") + " Owls", "menu TeamsList Team 2 Delete", "type txtGroupName Getting Started", "tap SaveButton");
                Assert.Contains("[alert] Overwrite?", app.Screen);
                app.Do("answer cancel", "type txtGroupName Year 5", "tap SaveButton");
                Assert.Contains("Label \"Year 5\"", app.Screen);
                Assert.Equal(new[] { "Owls", "Team 3", "Team 4", "Team 5", "Team 6", "Team 7", "Team 8" }, eTeamGroup.Deserialise(Storage.LoadTeamGroup("Year 5")).Teams);

                app.Do("pick TeamsList Year 5", "tap EditTeamButton");
                Assert.Contains("txtGroupName Entry \"Year 5\"", app.Screen);
                Assert.Contains("Entry \"Owls\"", app.Screen);
                // Deleting through the start page's context menu leaves only the original group.
                app.Do("tap CancelButton", "menu TeamsList Year 5 Delete");
                Assert.Equal(new[] { "Getting Started" }, Storage.GetTeamGroupsList());
            }
        }

        [Fact]
        public void EditingAGameSavesTitlesQuestionsPicturesAndPoints()
        {
            using (var app = new AppOnDevice())
            {
                string picture = Path.Combine(app.Files, "owl.png");
                File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
                app.Do("pick GamesList Getting Started", "tap EditGameButton");
                app.Do("type " + app.Number("_titleLabel PaddedTextbox \"Animals\"") + " Wild Animals");

                Tap(app, "PointsLabel PaddedLabel \"100\"");
                Assert.Contains("QuestionBox Editor \"Which animal is known as the king of the jungle?\"", app.Screen);
                // Opening the 100 slot shows its existing question; the new points, 150, then
                // appear on the board.
                app.Do("type QuestionBox Which cat has stripes?", "type AnswerBox The tiger", "type PointsBox 150", "tap SaveButton");
                Assert.Contains("PointsLabel PaddedLabel \"150\"", app.Screen);

                Tap(app, "PointsLabel PaddedLabel \"200\"");
                // The picked file is attached to the 200 slot; the first save closes the question
                // editor, and the second saves the game and returns to the start page.
                app.Do("tap UseImageButton", "answer " + picture, "tap SaveButton", "tap SaveButton");
                Assert.Contains("== StartPage ==", app.Screen);

                var animals = eGame.Deserialise(Storage.LoadGame("Getting Started")).Categories[0];
                Assert.Equal("Wild Animals", animals.Title);
                Assert.Equal(("Which cat has stripes?", "The tiger", 150), (animals.Questions[0], animals.Answers[0], animals.Points[0]));
                // The picture is stored inline as the question text with an image: prefix, while
                // the answer is kept.
                Assert.Equal(("image:AQID", "Eight"), (animals.Questions[1], animals.Answers[1]));

                // Each load of a picture reads the stream afresh.
                var source = (StreamImageSource)aPresentation.ImageFromBase64("AQID");
                for (int i = 0; i < 2; i++)
                    using (var stream = source.Stream(CancellationToken.None).Result)
                        Assert.Equal(3, stream.Read(new byte[4], 0, 4));
            }
        }

        [Fact]
        public void SavingChecksTheGameAndAsksBeforeOverwritingOrLeaving()
        {
            using (var app = new AppOnDevice())
            {
                app.Do("tap AddGameButton", "tap btnAddCategory");
                Assert.Equal(4, app.Screen.Split('\n').Count(line => line.Contains("_titleLabel PaddedTextbox \"Category 1\"")));
                // A left-down swipe doesn't reveal the delete button, a plain left swipe does, and
                // deleting leaves three titles.
                Assert.DoesNotContain("_deleteButton", app.Do("swipe " + app.Number("_titleLabel PaddedTextbox") + " left-down"));
                app.Do("swipe " + app.Number("_titleLabel PaddedTextbox") + " left", "tap _deleteButton");
                Assert.Equal(3, app.Screen.Split('\n').Count(line => line.Contains("_titleLabel PaddedTextbox")));

                // A game with empty questions can't be saved; cancelling then asks before
                // discarding, and nothing named Birds is stored.
                app.Do("type txtGameName Birds", "tap SaveButton");
                Assert.Contains("[alert] Incomplete question", app.Screen);
                app.Do("answer accept", "tap CancelButton");
                Assert.Contains("[alert] Cancel Creating Game", app.Screen);
                app.Do("answer accept");
                Assert.Contains("== StartPage ==", app.Screen);
                Assert.DoesNotContain("Birds", Storage.GetGamesList());

                // A copy saved as Quiz Night makes renaming Getting Started to that name ask
                // first; cancel keeps the editor open, and accept saves.
                Storage.SaveGame("Quiz Night", Storage.LoadGame("Getting Started"));
                app.Do("tap AddTeamButton", "tap CancelButton", "pick GamesList Getting Started", "tap EditGameButton", "type txtGameName Quiz Night", "tap SaveButton");
                Assert.Contains("[alert] Overwrite?: This question already exists", app.Screen);
                Assert.Contains("== Board ==", app.Do("answer cancel"));
                app.Do("tap SaveButton", "answer accept");
                Assert.Contains("== StartPage ==", app.Screen);

                app.Do("menu GamesList Quiz Night Delete");
                Assert.Equal(new[] { "Getting Started" }, Storage.GetGamesList());
            }
        }

        /// <summary>
        /// Writes a one-category game whose five slots all hold a question and an answer, plus a
        /// three-team group, straight to storage.
        /// </summary>
        static void SaveShortGame()
        {
            var game = new eGame { Name = "Short", OriginalCreator = "" };
            var category = game.AddCategory();
            category.Title = "Only";
            for (int i = 0; i < eCategory.QUESTIONS_PER_CATEGORY; i++)
                category.SetQuestion(i, "Q" + i, "A" + i);
            Storage.SaveGame("Short", game.Serialize());
            var group = new eTeamGroup { GroupName = "Three" };
            group.Teams.AddRange(new[] { "Ann", "Bob", "Cid" });
            Storage.SaveTeamGroup("Three", group.Serialize());
        }

        /// <summary>
        /// Selects the team, opens the slot by its points, taps the question display, then taps the
        /// correct or incorrect mark.
        /// </summary>
        static void Answer(AppOnDevice app, string team, string points, string mark)
        {
            Tap(app, "TeamNameLabel Label \"" + team + "\"");
            Tap(app, "PointsLabel PaddedLabel \"" + points + "\"");
            app.Do("tap QuestionDisplay", "tap " + mark);
        }

        [Fact]
        public void PlayingScoresQuestionsUntilTheWinScreenPlacesTheTeams()
        {
            using (var app = new AppOnDevice())
            {
                SaveShortGame();
                app.Do("tap AddTeamButton", "tap CancelButton", "pick GamesList Short", "pick TeamsList Three", "tap PlayButton");
                Assert.Contains("shroud Shroud", app.Screen);
                // The board starts under a shroud; tapping it shows the title, and tapping the
                // title removes the shroud.
                Assert.Contains("gameTitle Label \"Short\"", app.Do("tap shroud"));
                Assert.DoesNotContain("shroud", app.Do("tap gameTitle"));

                Answer(app, "Ann", "100", "CorrectImage");
                Assert.Contains("ScoreLabel Label \"100\"", app.Screen);
                Assert.DoesNotContain("PaddedLabel \"100\"", app.Screen);
                Answer(app, "Bob", "200", "CorrectImage");
                Answer(app, "Cid", "300", "IncorrectImage");
                Assert.Contains("ScoreLabel Label \"-300\"", app.Screen);

                // Cid ends on -300 + 500 = 200, tying Bob at 200, with Ann on 100.
                Answer(app, "Cid", "500", "CorrectImage");
                Tap(app, "PointsLabel PaddedLabel \"400\"");
                app.Do("tap QuestionDisplay");
                Assert.Contains("QuestionLabel PaddedLabel \"Q3\"", app.Screen);
                Assert.DoesNotContain("AnswerLabel", app.Screen);
                // The 400 slot is shown but never marked; a pinch closes it without scoring, and
                // it was the last open slot.
                app.Do("pinch QuestionDisplay");
                Assert.DoesNotContain("PaddedLabel \"400\"", app.Screen);

                // With every slot closed, the win screen follows and is pushed once; the tied
                // teams share first place as "Bob & Cid", Ann takes second, and no third place is
                // shown.
                string screen = app.Do("wait 10");
                Assert.Contains("== WinScreen ==", screen);
                Assert.Single(Application.Current.MainPage.Navigation.NavigationStack.OfType<WinScreen>());
                Assert.Contains("team1Name PaddedLabel \"Bob & Cid\"", screen);
                Assert.Contains("team1Score PaddedLabel \"200\"", screen);
                Assert.Contains("team2Name PaddedLabel \"Ann\"", screen);
                Assert.Contains("team2Score PaddedLabel \"100\"", screen);
                Assert.DoesNotContain("team3", screen);
                Assert.Contains("== StartPage ==", app.Do("tap layoutGrid"));
                // Leaving the win screen clears the saved game state to an empty string.
                Assert.Equal("", Storage.LoadState());
            }
        }

        static void PlayGettingStarted(AppOnDevice app)
        {
            app.Do("pick GamesList Getting Started", "pick TeamsList Getting Started", "tap PlayButton", "tap shroud", "tap gameTitle");
        }

        [Fact]
        public void ProgressIsResumedAfterARestartUntilTheGameIsQuit()
        {
            using (var app = new AppOnDevice())
            {
                PlayGettingStarted(app);
                Answer(app, "Blue Team", "100", "CorrectImage");

                app.Restart();
                string screen = app.WaitFor("== Board ==");
                Assert.Contains("== Board ==", screen);
                Assert.Contains("ScoreLabel Label \"100\"", screen);
                Assert.DoesNotContain("shroud", screen);
                // After the restart the board comes back without the shroud and with the score,
                // and the answered 100 slot stays closed, leaving two such slots.
                Assert.Equal(2, screen.Split('\n').Count(line => line.Contains("PointsLabel PaddedLabel \"100\"")));

                app.Do("pinch side");
                Assert.Contains("[alert] Quit Game", app.Screen);
                Assert.Contains("== StartPage ==", app.Do("answer accept"));
                // Quitting drops the saved progress, so a further restart opens the start page.
                Assert.Contains("== StartPage ==", app.Restart());
            }
        }

        [Fact]
        public void EveryFifthAnsweredQuestionShowsTheHouseAdToPlayersWithoutASubscription()
        {
            using (var app = new AppOnDevice())
            {
                PlayGettingStarted(app);
                // Five slots are opened and closed by pinching, each returning to the board with
                // no ad.
                foreach (string points in new[] { "100", "200", "300", "400", "500" })
                {
                    Tap(app, "PointsLabel PaddedLabel \"" + points + "\"");
                    Assert.Contains("== Board ==", app.Do("pinch QuestionDisplay"));
                }

                // Opening a sixth slot pushes the house ad first; after six seconds the question
                // is on screen.
                Assert.Contains("== DefaultAd ==", Tap(app, "PointsLabel PaddedLabel \"100\""));
                string screen = app.Do("wait 6");
                Assert.Contains("== Board ==", screen);
                Assert.Contains("QuestionDisplay QuestionView", screen);
                Assert.Contains("QuestionLabel PaddedLabel", screen);
            }
        }

        [Theory]
        [InlineData(false, new[] { 0, 0, 1, 1, 2 })]
        [InlineData(true, new[] { 0, 0, 0, 0, 0 })]
        public void AdBreaksFollowTheAnsweredQuestionsAndTheSubscription(bool subscribed, int[] adsShown)
        {
            using (var app = new AppOnDevice(subscribed))
            {
                var state = new aState(null, Storage.LoadGame("Getting Started"));
                var navigation = new NavigationPage(new ContentPage());
                var adBreak = new AdBreak(navigation.Navigation, state, new cSubscriptions());
                // Totals of closed questions checked at each step; each pass reaches its total by
                // closing questions 0 to n-1 again, re-closing the earlier ones.
                var answered = new[] { 0, 4, 5, 6, 10 };

                for (int i = 0; i < answered.Length; i++)
                {
                    for (int q = 0; q < answered[i]; q++)
                        state.Game.Categories[q / 5].CloseQuestion(q % 5);
                    adBreak.ShowAdIfRequired(state);
                    // Ads stay on the stack, so the count is cumulative: without a subscription,
                    // one ad appears at 5 closed and a second at 10, with none at 4 or 6; a
                    // subscriber sees none.
                    Assert.Equal(adsShown[i], navigation.Navigation.NavigationStack.Count(page => page is DefaultAd));
                }
            }
        }

        [Fact]
        public void SubscribeShowsTheStoresOfferAndStaysUsableWhenCancelled()
        {
            using (var app = new AppOnDevice())
            {
                // After a 2.5-second wait the start page offers Subscribe, which opens the store's
                // one-year offer at its price.
                app.Do("wait 2.5", "tap SubscribeButton");
                Assert.Contains("TitleLabel Label \"ValbeVel Subscription (1 year)\"", app.Screen);
                Assert.Contains("PriceLabel Label \"$4.99\"", app.Screen);

                Tap(app, "Button \"Subscribe\"");
                // Subscribing starts the platform's purchase activity and clears the busy
                // indicator.
                Assert.Contains("[activity] com.android.vending.billing.PURCHASE", app.Screen);
                Assert.DoesNotContain("busyIndicator", app.Screen);

                // Restore leaves the offer on screen, the terms link opens the browser, and going
                // back brings the SUBSCRIBE! button back after another wait.
                Assert.Contains("PriceLabel Label \"$4.99\"", app.Do("tap RestoreButton"));
                Assert.Contains("[browser] https://quizhost.example/privacyterms.php", app.Do("tap TermsLink"));
                Assert.Contains("SubscribeButton Label \"SUBSCRIBE!\"", app.Do("tap BackButton", "wait 2.5"));
            }
        }
    }
}
