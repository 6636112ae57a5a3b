/*
 * Exercises QuizExchangeClient against a local exchange server: failures when nothing listens, the
 * server's rejected, accepted and duplicate upload answers, and category lists that outlive the
 * server. The client reports through events, so each helper hooks an event, starts the call and
 * blocks on a TaskCompletionSource until the event fires.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValbeVel.QuizExchange;
using ValbeVel.QuizExchange.Models;
using ValbeVel.Translation;
using Xunit;

namespace ValbeVel.Tests
{
    public class ExchangeClientTests
    {
        /// <summary>
        /// Fails the test with a message, rather than hanging, if no event arrives within ten
        /// seconds.
        /// </summary>
        static T Await<T>(TaskCompletionSource<T> result)
        {
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "no answer from the client");
            return result.Task.Result;
        }

        static (bool, string) Upload(QuizExchangeClient client, UploadPostBody upload)
        {
            var result = new TaskCompletionSource<(bool, string)>();
            QuizExchangeClient.QuizUploadResultEvent handler = (success, message) => result.TrySetResult((success, message));
            client.QuizUploadResult += handler;
            client.UploadQuiz(upload);
            var answer = Await(result);
            // Detaching the handler keeps handlers from piling up on a client used for several
            // uploads.
            client.QuizUploadResult -= handler;
            return answer;
        }

        static Dictionary<long, string> Categories(QuizExchangeClient client, long language)
        {
            var result = new TaskCompletionSource<Dictionary<long, string>>();
            // This handler is never detached; TrySetResult ignores every raise after the first,
            // and the list is copied into a new dictionary before it is returned.
            client.CategoriesUpdated += list => result.TrySetResult(new Dictionary<long, string>(list));
            client.RefreshCategories(language);
            return Await(result);
        }

        static UploadPostBody Quiz(string identifier, long[] topics)
        {
            return new UploadPostBody
            {
                Language = 1, Category = 10, GameName = "Birds", Identifier = identifier, UserIdentifier = aSettings.GetUniqueInstallationID(),
                SerializedGame = "<game xmlns=\"http://valbevel.velroza.example/serialization/game\" />", SelectedTopics = topics,
                SelectedAudiences = new long[] { 200 }, NewTopics = new string[0], NewAudiences = new string[0]
            };
        }

        [Fact]
        public void WithTheServerDownListsStayEmptyAndUploadsFail()
        {
            using (var app = new AppOnDevice())
            {
                // Starting an exchange and disposing it at once yields a loopback URL that nothing
                // listens on anymore.
                string stopped;
                using (var exchange = new ExchangeOnLoopback())
                    stopped = exchange.Url;
                // Disposing cleared QUIZ_EXCHANGE_URL, so it is set again by hand to aim the
                // client at the dead address, and cleared again at the end.
                Environment.SetEnvironmentVariable("QUIZ_EXCHANGE_URL", stopped);
                var client = new QuizExchangeClient();

                Assert.Empty(Categories(client, 1));
                Assert.Equal((false, Strings.Exchange_Upload_Failed), Upload(client, Quiz(Guid.NewGuid().ToString(), new long[] { 100 })));
                Environment.SetEnvironmentVariable("QUIZ_EXCHANGE_URL", null);
            }
        }

        [Fact]
        public void UploadsAreRejectedWhenInvalidAndRefusedWhenAlreadyUploaded()
        {
            using (var exchange = new ExchangeOnLoopback())
            using (var app = new AppOnDevice())
            {
                var client = new QuizExchangeClient();
                string identifier = Guid.NewGuid().ToString();

                // An upload with no topics is rejected and not stored, since the same identifier
                // is accepted next; the third upload is refused as a duplicate even though its
                // topics differ.
                Assert.Equal((false, Strings.Exchange_Upload_Rejected), Upload(client, Quiz(identifier, new long[0])));
                Assert.Equal((true, Strings.Exchange_Upload_Success), Upload(client, Quiz(identifier, new long[] { 100 })));
                Assert.Equal((false, Strings.Exchange_Upload_Duplicate), Upload(client, Quiz(identifier, new long[] { 101 })));
            }
        }

        [Fact]
        public void ListsAreCachedAndKeptForLater()
        {
            using (var app = new AppOnDevice())
            {
                QuizExchangeClient client;
                using (var exchange = new ExchangeOnLoopback())
                {
                    client = new QuizExchangeClient();
                    Assert.Equal(3, Categories(client, 1).Count);
                }

                // The server has stopped, so these three categories can only come from what the
                // first client kept; a client created afterwards also gets them, in the listed
                // order, and holds them in its Categories property.
                Assert.Equal(3, Categories(client, 1).Count);
                var later = new QuizExchangeClient();
                Assert.Equal(new[] { "General Knowledge", "Science", "History" }, Categories(later, 1).Values);
                Assert.Equal(3, later.Categories.Count);
            }
        }
    }
}
