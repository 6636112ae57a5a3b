/*
 * Drives the app through the quiz exchange screens against a local exchange server and then checks
 * the server's own records: categories per saved language, search filters, the purchase offer for
 * non-subscribers, previews, votes and flags, downloads into the editor, uploads and deletes. Each
 * test steers the app with text commands and asserts on the screen text they return, while
 * ExchangeOnLoopback reads back download counts, votes and uploads. Storage reaches the same files
 * the app uses, so tests can plant games before navigating and inspect them afterwards.
 */
using System;
using System.Linq;
using ValbeVel.Entity;
using ValbeVel.QuizExchange.Models;
using Xamarin.Forms;
using Xunit;

namespace ValbeVel.Tests
{
    public class ExchangeTests
    {
        static iStorage Storage => DependencyService.Get<iStorage>();

        /// <summary>
        /// Walks from the start page to the World Capitals result and returns the screen once the
        /// preview shows; the tests call it only with a subscribed app.
        /// </summary>
        static string OpenSampleQuiz(AppOnDevice app)
        {
            app.Do("tap DownloadButton");
            app.WaitFor("General Knowledge");
            app.Do("pick CategoriesList General Knowledge", "tap SearchBn");
            app.WaitFor("World Capitals");
            app.Do("pick resultsList World Capitals");
            return app.WaitFor("== QuizPreviewScreen ==");
        }

        [Fact]
        public void DownloadShowsTheCategoriesOfTheSavedLanguage()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice())
            {
                app.Do("tap DownloadButton");
                string screen = app.WaitFor("General Knowledge");

                Assert.Contains("== QuizExchange ==", screen);
                Assert.Contains("Label \"Science\"", screen);
                // Only the English names appear, matching the language already saved; the German
                // name shows up only after switching.
                Assert.DoesNotContain("Allgemeinwissen", screen);
            }
        }

        [Fact]
        public void PickingALanguageSavesItAndReloadsTheCategories()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice())
            {
                app.Do("tap DownloadButton", "tap LanguageButton");
                app.WaitFor("Deutsch");
                app.Do("pick ListPicker Deutsch");
                string screen = app.WaitFor("Allgemeinwissen");

                Assert.Contains("== QuizExchange ==", screen);
                Assert.DoesNotContain("Science", screen);
                // Picking Deutsch is saved, so aSettings.GetLanguage(1) now returns 2.
                Assert.Equal(2, aSettings.GetLanguage(1));
            }
        }

        [Fact]
        public void SearchFiltersByTopicAudienceAndWords()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice())
            {
                app.Do("tap DownloadButton");
                app.WaitFor("General Knowledge");
                app.Do("pick CategoriesList General Knowledge");
                app.WaitFor("Children");
                // Geography, Adults and the word capital together still match the sample quiz.
                app.Do("pick TopicList Geography", "pick AudienceList Adults", "type SearchTerms capital", "tap SearchBn");
                Assert.Contains("Label \"Capital cities from every continent\"", app.WaitFor("== SearchResultsScreen =="));

                // Adults is picked a second time and Children is added, and this search finds
                // nothing; accepting the alert returns to the search screen.
                app.Do("tap BackButton", "pick AudienceList Adults", "pick AudienceList Children", "tap SearchBn");
                Assert.Contains("[alert] No Games Found", app.WaitFor("[alert]"));
                Assert.Contains("== SearchScreen ==", app.Do("answer accept"));
            }
        }

        [Fact]
        public void OpeningAResultWithoutASubscriptionOffersOne()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice())
            {
                app.Do("tap DownloadButton");
                app.WaitFor("General Knowledge");
                app.Do("pick CategoriesList General Knowledge", "tap SearchBn");
                app.WaitFor("World Capitals");

                string screen = app.Do("pick resultsList World Capitals");

                Assert.Contains("== PurchaseScreen ==", screen);
                Assert.Contains("PriceLabel Label \"$4.99\"", screen);
                // Opening the result without a subscription doesn't count as a download: the count
                // stays at 12, while a real download in DownloadOpensTheQuizInTheEditorToSave
                // raises it to 13.
                Assert.Equal(12, exchange.Search("capital").Single().Downloads);
            }
        }

        [Fact]
        public void OpeningAResultAsASubscriberPreviewsTheQuiz()
        {
            // The exchange is disposed inside the app's lifetime, so the second pick runs with the
            // server gone.
            var exchange = new ExchangeOnLoopback();
            using (var app = new AppOnDevice(subscribed: true))
            {
                string screen;
                using (exchange)
                {
                    screen = OpenSampleQuiz(app);

                    Assert.Contains("Label \"What is the capital of France?\"", screen);
                    Assert.Contains("Label \"Paris\"", screen);
                    Assert.Contains("Label \"Africa\"", screen);
                    Assert.Contains("- row 3.5", screen);
                    app.Do("tap BackButton");
                }

                // A download that fails opens no preview.
                screen = app.Do("pick resultsList World Capitals", "wait 1");
                Assert.Contains("== SearchResultsScreen ==", screen);
                Assert.DoesNotContain("searchingIndicator", screen);
            }
        }

        [Fact]
        public void VotesAndFlagsReachTheExchange()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice(subscribed: true))
            {
                OpenSampleQuiz(app);
                string user = aSettings.GetUniqueInstallationID();

                app.Do("tap btnUpVote");
                Assert.Contains("[upvoted.png]", app.Screen);
                Assert.True(exchange.Download(ExchangeOnLoopback.SampleQuiz, user).UpVoted);

                // A down vote clears the earlier up vote on the server.
                app.Do("tap btnDownVote");
                var votes = exchange.Download(ExchangeOnLoopback.SampleQuiz, user);
                Assert.False(votes.UpVoted);
                Assert.True(votes.DownVoted);

                // The first flag asks for a reason and records the flag; a second tap removes it
                // and restores the plain icon.
                app.Do("tap btnFlag");
                Assert.Contains("[prompt] Report Question", app.Screen);
                app.Do("answer Not a quiz");
                Assert.True(exchange.Download(ExchangeOnLoopback.SampleQuiz, user).Flagged);

                app.Do("tap btnFlag");
                Assert.Contains("[flag.png]", app.Screen);
                Assert.False(exchange.Download(ExchangeOnLoopback.SampleQuiz, user).Flagged);
            }
        }

        [Fact]
        public void DownloadOpensTheQuizInTheEditorToSave()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice(subscribed: true))
            {
                OpenSampleQuiz(app);

                string screen = app.Do("tap DownloadButton");
                Assert.Contains("== Board ==", screen);
                Assert.Contains("txtGameName Entry \"World Capitals\"", screen);
                // A downloaded quiz opens in the editor without the Upload button, and the
                // download raises the server count from 12 to 13.
                Assert.DoesNotContain("btnQuizExchangeUpload", screen);
                Assert.Equal(13, exchange.Search("capital").Single().Downloads);

                screen = app.Do("tap SaveButton");
                Assert.Contains("== StartPage ==", screen);
                Assert.Contains("Label \"World Capitals\"", screen);
                // Saving writes the quiz under its title, with its answers intact.
                Assert.Equal("Rome", eGame.Deserialise(Storage.LoadGame("World Capitals")).Categories[0].Answers[2]);
            }
        }

        /// <summary>
        /// Copies the stored Getting Started game under a new name, stamped with this
        /// installation's creator value and the given upload date, then opens it in the editor from
        /// the start page.
        /// </summary>
        static void SaveOwnGame(AppOnDevice app, string name, DateTime uploadDate)
        {
            var game = eGame.Deserialise(Storage.LoadGame("Getting Started"));
            game.Name = name;
            game.OriginalCreator = aSettings.GetOriginalCreator();
            game.UploadDate = uploadDate;
            Storage.SaveGame(name, game.Serialize());
            app.Do("tap AddTeamButton", "tap CancelButton", "pick GamesList " + name, "tap EditGameButton");
        }

        [Fact]
        public void UploadSendsTheGameWithItsDetailsOnce()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice(subscribed: true))
            {
                SaveOwnGame(app, "Animal Magic", DateTime.MinValue);
                // With UploadDate at DateTime.MinValue, the editor offers Upload for the game.
                Assert.Contains("btnQuizExchangeUpload Button \"Upload\"", app.Screen);

                app.Do("tap btnQuizExchangeUpload", "tap NextButton");
                app.WaitFor("General Knowledge");
                // The tag and audience typed here are created on the server together with the
                // quiz, as the Families check below confirms.
                app.Do("pick CategoriesList General Knowledge", "type descriptionBox Animals of the world", "type newTagBox animals", "tap AddTagButton", "tap NextButton");
                app.WaitFor("Trivia");
                app.Do("pick TopicList Trivia", "type newAudienceBox Families", "tap AddAudienceButton", "type authorBox Ada", "tap UploadButton");
                Assert.Contains("[alert] Upload: Your quiz has been uploaded successfully!", app.WaitFor("[alert]"));
                Assert.Contains("== StartPage ==", app.Do("answer accept"));

                var uploaded = exchange.Search("Animals of the world").Single();
                Assert.Equal("Animal Magic", uploaded.Title);
                Assert.Equal("Ada", uploaded.Author);
                Assert.Equal("animals", uploaded.Tags);
                Assert.Contains("Families", exchange.List("Audiences", 10).Values);
                // A successful upload stamps the stored game with an upload date.
                Assert.True(eGame.Deserialise(Storage.LoadGame("Animal Magic")).UploadDate > DateTime.MinValue);

                // A second upload of the same game prefills the author and lists the new Families
                // audience, but the server refuses it because the identifier is already used.
                app.Do("pick GamesList Animal Magic", "tap EditGameButton", "tap btnQuizExchangeUpload", "tap NextButton");
                app.WaitFor("General Knowledge");
                app.Do("pick CategoriesList General Knowledge", "type descriptionBox Again", "tap NextButton");
                Assert.Contains("authorBox Entry \"Ada\"", app.WaitFor("Families"));
                app.Do("pick TopicList Trivia", "pick AudienceList Families", "tap UploadButton");
                Assert.Contains("You have already uploaded a quiz with the same identifier", app.WaitFor("[alert]"));
            }
        }

        [Fact]
        public void DeleteRemovesTheUploadedGameFromTheExchange()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice(subscribed: true))
            {
                // Both games carry an upload date, but only Animal Magic is put on the server, and
                // that directly over HTTP.
                SaveOwnGame(app, "Bird Song", DateTime.UtcNow);
                // Leaves the Bird Song editor before the second game is opened.
                app.Do("tap CancelButton");
                SaveOwnGame(app, "Animal Magic", DateTime.UtcNow);
                var game = eGame.Deserialise(Storage.LoadGame("Animal Magic"));
                exchange.Upload(new UploadPostBody
                {
                    Language = 1, Category = 10, GameName = game.Name, Identifier = game.Identifier.ToString(), SerializedGame = game.Serialize(),
                    UserIdentifier = aSettings.GetUniqueInstallationID(), SelectedTopics = new long[] { 100 }, SelectedAudiences = new long[] { 200 }, Description = "Wild"
                });

                app.Do("tap btnQuizExchangeDelete");
                Assert.Contains("[alert] Delete?: Are you sure you want to delete this file?", app.Screen);
                app.Do("answer accept");
                Assert.Contains("[alert] Delete?: File deleted", app.WaitFor("File deleted"));

                // Deleting removes the quiz from the server and resets only Animal Magic's upload
                // date to MinValue; Bird Song keeps its own.
                Assert.Empty(exchange.Search("Wild"));
                Assert.Equal(DateTime.MinValue, eGame.Deserialise(Storage.LoadGame("Animal Magic")).UploadDate);
                Assert.True(eGame.Deserialise(Storage.LoadGame("Bird Song")).UploadDate > DateTime.MinValue);
            }
        }
    }
}
