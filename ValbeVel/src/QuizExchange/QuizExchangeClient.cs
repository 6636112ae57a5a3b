/*
 * Wraps the quiz exchange web service: each public call starts an async void worker that awaits a
 * matching server helper and reports the outcome only by raising one of the events. Callers
 * therefore subscribe before calling, then read results from the event arguments or the public
 * lists. Every request goes through one shared HttpClient, and AuthoriseClient rewrites its auth
 * and identifier headers just before each request. Lookup lists are first filled from local
 * storage. They are then fetched again when their per-list expiry has passed or their parent id
 * has changed, and saved back after a successful fetch.
 */
using ValbeVel;
using ValbeVel.Association;
using ValbeVel.Entity;
using ValbeVel.QuizExchange.Models;
using ValbeVel.Translation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ValbeVel.QuizExchange
{
    public class QuizExchangeClient
    {
        /// <summary>
        /// A single HttpClient serves every request, and the per-request credentials live in its
        /// default headers.
        /// </summary>
        private HttpClient _client;
        private const string QUIZ_EXCHANGE_URL = "https://quiz-exchange.example";
        /// <summary>
        /// Within this many minutes of a successful fetch, a refresh with the same parent id makes
        /// no request.
        /// </summary>
        private const int CACHE_EXPIRY_MINUTES = 60;

        private iStorage _storage;

        #region events

        /// <summary>
        /// GetList raises these once with the stored list, if there is one, and again after the
        /// server attempt.
        /// </summary>
        public event ListUpdatedEvent LanguagesUpdated = null;
        public event ListUpdatedEvent CategoriesUpdated = null;
        public event ListUpdatedEvent TopicsUpdated = null;
        public event ListUpdatedEvent AudiencesUpdated = null;
        public delegate void ListUpdatedEvent(Dictionary<long, string> UpdatedList);
       
        public event SearchCompleteEvent SearchComplete = null;
        public delegate void SearchCompleteEvent(List<eQuizMetadata> UpdatedResults);

        public event QuizDownloadedEvent QuizDownloaded = null;
        /// <summary>
        /// Carries the quiz text and the UpVoted, DownVoted and Flagged values taken from the
        /// download response.
        /// </summary>
        public delegate void QuizDownloadedEvent(long quizId, string SerializedQuiz, bool userUpvoted, bool userDownvoted, bool userFlagged);

        public event QuizUploadResultEvent QuizUploadResult = null;
        public delegate void QuizUploadResultEvent(bool Success, string Result);

        public event QuizDeleteResultEvent QuizDeleteResult = null;
        public delegate void QuizDeleteResultEvent(bool Success);

        /// <summary>
        /// FlagVoteIncrement raises one of these four, chosen by the action name it was given.
        /// </summary>
        public event FlagVoteResultEvent IncrementDownloadsResult = null;
        public event FlagVoteResultEvent FlagResult = null;
        public event FlagVoteResultEvent UpVoteResult = null;
        public event FlagVoteResultEvent DownVoteResult = null;
        public delegate void FlagVoteResultEvent(bool Success);

        #endregion

        public Dictionary<long, string> Languages { get; set; }
        public Dictionary<long, string> Categories { get; set; }
        public Dictionary<long, string> Topics { get; set; }
        public Dictionary<long, string> Audiences { get; set; }
        public List<eQuizMetadata> SearchResults { get; set; }
        /// <summary>
        /// DownloadQuizFromServer fills this in place on success, so it keeps the last successful
        /// download.
        /// </summary>
        public QuizDownloadResponse _downloadedQuiz { get; set; }

        /// <summary>
        /// Expiry per list name only, not per parent; the parent fields below are what detect a
        /// change of parent.
        /// </summary>
        private Dictionary<string, DateTime> _cacheExpiries = new Dictionary<string, DateTime>();
        /// <summary>
        /// -1 means no parent has been requested yet, so the first refresh with a real id differs
        /// from it and forces a fetch.
        /// </summary>
        private long _categoryParent = -1;
        private long _topicParent = -1;
        private long _audienceParent = -1;

        public QuizExchangeClient()
        {
            _storage = Xamarin.Forms.DependencyService.Get<iStorage>();

            this.Languages = new Dictionary<long, string>();
            // MinValue makes the first refresh of each list reach the server.
            this._cacheExpiries.Add("Languages", DateTime.MinValue);

            this.Categories = new Dictionary<long, string>();
            this._cacheExpiries.Add("Categories", DateTime.MinValue);

            this.Topics = new Dictionary<long, string>();
            this._cacheExpiries.Add("Topics", DateTime.MinValue);

            this.Audiences = new Dictionary<long, string>();
            this._cacheExpiries.Add("Audiences", DateTime.MinValue);

            this.SearchResults = new List<eQuizMetadata>();

            this._downloadedQuiz = new QuizDownloadResponse();

            // Setup client for long ranging services
            _client = new HttpClient();
            // Lets large quiz bodies be buffered whole.
            _client.MaxResponseContentBufferSize = Int32.MaxValue;
            // Set once: HttpClient takes no new timeout after its first request. Uploads need the longest.
            _client.Timeout = new TimeSpan(0, 5, 0);
            // QUIZ_EXCHANGE_URL in the environment points the client at another exchange, such as one on this machine.
            var exchangeUrl = Environment.GetEnvironmentVariable("QUIZ_EXCHANGE_URL");
            // Relative paths such as "Topics/5" resolve against this base address.
            _client.BaseAddress = new Uri(string.IsNullOrEmpty(exchangeUrl) ? QUIZ_EXCHANGE_URL : exchangeUrl);
            _client.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            // AuthoriseClient replaces both of these headers before every request.
            _client.DefaultRequestHeaders.Add("auth", "AUTH_PLACEHOLDER");
            _client.DefaultRequestHeaders.Add("identifier", "");
        }

        public void RefreshLanguages()
        {
            // Languages have no parent, so 0 is passed for both ids and only expiry can trigger a
            // fetch.
            GetList("Languages", 0, 0, this.Languages, _cacheExpiries, LanguagesUpdated);
        }

        public void RefreshCategories(long LanguageId)
        {
            // The argument captures the old _categoryParent before it is overwritten, and the new
            // id is recorded whether or not the fetch succeeds. Example: RefreshCategories(3)
            // twice within 60 minutes fetches once, and a following RefreshCategories(4) fetches
            // at once.
            GetList("Categories", LanguageId, _categoryParent, this.Categories, _cacheExpiries, CategoriesUpdated);
            _categoryParent = LanguageId;
        }
        public void RefreshTopics(long CategoryId)
        {
            // Topics and audiences keep separate parent fields, although both take a category id.
            GetList("Topics", CategoryId, _topicParent, this.Topics, _cacheExpiries, TopicsUpdated);
            _topicParent = CategoryId;
        }
        public void RefreshAudiences(long CategoryId)
        {
            GetList("Audiences", CategoryId, _audienceParent, this.Audiences, _cacheExpiries, AudiencesUpdated);
            _audienceParent = CategoryId;
        }

        public void Search(List<long> TopicsFilter, List<long> AudiencesFilter, string SearchTerms)
        {
            // A null filter list throws here, before any request is made.
            SearchQuizzes(TopicsFilter.ToArray(), AudiencesFilter.ToArray(), SearchTerms, this.SearchResults, SearchComplete);
        }

        #region internal methods

        /// <summary>
        /// Being async void, this returns at its first await and the caller cannot wait for it;
        /// results arrive only through updatedEvent.
        /// </summary>
        public async void GetList(string ListName, long ParentId, long PreviousParentId, Dictionary<long, string> ListCache, Dictionary<string, DateTime> ListCacheExpiryDate, ListUpdatedEvent updatedEvent)
        {
            var SavedList = _storage.LoadList(ListName);

            if (SavedList != null)
            {
                // Clearing and refilling keeps the same dictionary instance that the public
                // property and event subscribers hold.
                ListCache.Clear();
                foreach (var item in SavedList)
                    ListCache.Add(item.Key, item.Value);
                if (updatedEvent != null)
                    updatedEvent(ListCache);
            }

            var result = await GetListFromServer(ListName, ParentId, PreviousParentId, ListCache, ListCacheExpiryDate);

            if (result)
                _storage.SaveList(ListName, ListCache);

            // This is raised even when the server was skipped or failed, so subscribers get
            // whatever ListCache now holds: the stored copy or the earlier in-memory contents.
            if (updatedEvent != null)
                updatedEvent(ListCache);
        }

        /// <summary>
        /// Returns true only when a fetch replaced ListCache. A fresh cache, a non-success status
        /// or an exception gives false.
        /// </summary>
        async Task<bool> GetListFromServer(string ListName, long ParentId, long PreviousParentId, Dictionary<long, string> ListCache, Dictionary<string, DateTime> ListCacheExpiryDate)
        {
            var Updated = false;

            // Check for cache timeout
            if (DateTime.Now > ListCacheExpiryDate[ListName] || ParentId != PreviousParentId)
            {
                try
                {
                    AuthoriseClient(_client, ListName);

                    HttpResponseMessage response = await _client.GetAsync(ListName + "/" + ParentId.ToString());

                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = await response.Content.ReadAsStringAsync();
                        // The list is cleared before the body is parsed, so a body that fails to
                        // parse leaves it empty and returns false.
                        ListCache.Clear();
                        foreach (var item in JsonConvert.DeserializeObject<Dictionary<long, string>>(jsonString))
                        {
                            ListCache.Add(item.Key, item.Value);
                        }
                        // The expiry is set only on success, so a failed fetch is tried again on
                        // the next refresh.
                        ListCacheExpiryDate[ListName] = DateTime.Now.AddMinutes(CACHE_EXPIRY_MINUTES);

                        Updated = true;
                    }
                }
                catch (Exception ex) { Updated = false; }
            }

            return Updated;
        }

        async void SearchQuizzes(long[] TopicFilter, long[] AudienceFilter, string SearchTerms, List<eQuizMetadata> SearchResults, SearchCompleteEvent searchComplete)
        {
            // The result is ignored and searchComplete always fires. If the search failed, it
            // fires with an empty list, because the helper clears the list first.
            await SearchQuizzesFromServer(TopicFilter, AudienceFilter, SearchTerms, SearchResults);

            if (searchComplete != null)
                searchComplete(SearchResults);
        }

        async Task<bool> SearchQuizzesFromServer(long[] TopicFilter, long[] AudienceFilter, string SearchTerms, List<eQuizMetadata> SearchResults)
        {
            try
            {
                // Clearing up front means a failure yields no results rather than the previous
                // search's results.
                SearchResults.Clear();

                // The body carries the filters, the search terms and this installation's id.
                var postBody = new SearchPostBody(TopicFilter, AudienceFilter, SearchTerms, aSettings.GetUniqueInstallationID());
                var stringPostBody = new StringContent(JsonConvert.SerializeObject(postBody), Encoding.UTF8, "application/json");

                AuthoriseClient(_client, "Search");
                HttpResponseMessage response = await _client.PostAsync("Search", stringPostBody);

                if (response.IsSuccessStatusCode)
                {
                    // A body of null deserialises to null, so the foreach throws and the catch
                    // returns false.
                    var results = JsonConvert.DeserializeObject<List<eQuizMetadata>>(await response.Content.ReadAsStringAsync());

                    foreach (var item in results)
                    {
                        SearchResults.Add(item);
                    }

                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }

        }

        public void DownloadQuiz(long QuizId)
        {
            // Passes the shared _downloadedQuiz, so a success overwrites the public property in
            // place.
            DownloadQuiz(QuizId, _downloadedQuiz, QuizDownloaded);
        }

        async void DownloadQuiz(long QuizId, QuizDownloadResponse DownloadedQuiz, QuizDownloadedEvent quizDownloaded)
        {
            // A failed download hands on no quiz, not the one downloaded before it.
            if (!await DownloadQuizFromServer(QuizId, DownloadedQuiz))
                DownloadedQuiz = new QuizDownloadResponse();

            // On failure the event carries the values of a fresh QuizDownloadResponse, while
            // _downloadedQuiz keeps its earlier contents.
            if (QuizDownloaded != null)
                QuizDownloaded(QuizId, DownloadedQuiz.SerializedQuiz, DownloadedQuiz.UpVoted, DownloadedQuiz.DownVoted, DownloadedQuiz.Flagged);
        }

        async Task<bool> DownloadQuizFromServer(long QuizId, QuizDownloadResponse DownloadedQuiz)
        {
            try
            {
                AuthoriseClient(_client, "Download");

                // The route is Download/{quiz id}/{installation id}, for example Download/42/
                // followed by the id.
                HttpResponseMessage response = await _client.GetAsync("Download/" + QuizId.ToString() + "/" + aSettings.GetUniqueInstallationID());

                if (response.IsSuccessStatusCode)
                {
                    var results = JsonConvert.DeserializeObject<QuizDownloadResponse>(await response.Content.ReadAsStringAsync());

                    // Copying the fields one by one, rather than swapping the object, changes the
                    // instance the caller already holds.
                    DownloadedQuiz.DownVoted = results.DownVoted;
                    DownloadedQuiz.Flagged = results.Flagged;
                    DownloadedQuiz.SerializedQuiz = results.SerializedQuiz;
                    DownloadedQuiz.UpVoted = results.UpVoted;

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// NewTopics and NewAudiences must be non-null arrays. Setting an expiry to MinValue makes
        /// the next refresh of that list fetch, so newly added topics or audiences appear.
        /// </summary>
        public void UploadQuiz(UploadPostBody UploadRequest)
        {
            //refresh new topics & audiences lists
            if (UploadRequest.NewTopics.Length > 0)
                _cacheExpiries["Topics"] = DateTime.MinValue;

            if (UploadRequest.NewAudiences.Length > 0)
                _cacheExpiries["Audiences"] = DateTime.MinValue;

            UploadQuiz(UploadRequest, QuizUploadResult);
        }

        async void UploadQuiz(UploadPostBody UploadRequest, QuizUploadResultEvent quizUploadResult)
        {
            var result = await UploadQuizToServer(UploadRequest);

            if (quizUploadResult != null)
                quizUploadResult(result == Strings.Exchange_Upload_Success, result);
        }

        async Task<string> UploadQuizToServer(UploadPostBody uploadRequest)
        {
            try
            {
                var stringPostBody = new StringContent(JsonConvert.SerializeObject(uploadRequest), Encoding.UTF8, "application/json");

                AuthoriseClient(_client, "Upload");
                HttpResponseMessage response = await _client.PostAsync("Upload", stringPostBody);

                if (response.IsSuccessStatusCode)
                {
                    return Strings.Exchange_Upload_Success;
                }
                else
                {

                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.BadRequest:          //400; model invalid
                            {
                                string ErrorMessage = await response.Content.ReadAsStringAsync();
                                // Strips the JSON wrapper by plain text replacement:
                                // {"Message":"Title is required"} becomes Title is required.
                                // Escaped characters inside the message are left as they are.
                                ErrorMessage = ErrorMessage.Replace("{\"Message\":\"", "").Replace("\"}", "");

                                if (!string.IsNullOrEmpty(ErrorMessage))
                                    return string.Format(Strings.Exchange_Upload_Rejected, ErrorMessage);
                                else
                                    return Strings.Exchange_Upload_Failed;
                            }
                        // Answered with its own message instead of the generic failure text.
                        case System.Net.HttpStatusCode.Conflict:            //409; duplicate identifier
                            {
                                return Strings.Exchange_Upload_Duplicate;
                            }
                        default:
                            return Strings.Exchange_Upload_Failed;
                    }
                }
            }
            catch
            {
                // Any exception, including the request timing out after five minutes, is reported
                // as the generic failure text.
                return Strings.Exchange_Upload_Failed;
            }
        }

        public void DeleteQuiz(eGame Game)
        {
            var DeleteRequest = new DeletePostBody();
            // The game identifier is sent as a string.
            DeleteRequest.GameIdentifier = Game.Identifier.ToString();
            DeleteRequest.UserIdentifier = aSettings.GetUniqueInstallationID();

            DeleteQuiz(DeleteRequest, QuizDeleteResult);
        }

        async void DeleteQuiz(DeletePostBody DeleteRequest, QuizDeleteResultEvent quizDeleteResult)
        {
            var result = await DeleteQuizFromServer(DeleteRequest);

            // This is true only when the server answered with a success status.
            if (quizDeleteResult != null)
                quizDeleteResult(result);
        }

        async Task<bool> DeleteQuizFromServer(DeletePostBody deleteRequest)
        {
            try
            {
                var stringPostBody = new StringContent(JsonConvert.SerializeObject(deleteRequest), Encoding.UTF8, "application/json");

                AuthoriseClient(_client, "Delete");
                // The auth token is built with the method name "Delete", while the route posted to
                // is "Remove".
                HttpResponseMessage response = await _client.PostAsync("Remove", stringPostBody);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        public void IncrementDownloads(long QuizPK)
        {
            // Each of these four builds the same body from the quiz id and the installation id;
            // only Flag adds a reason.
            var FlagVoteRequest = new FlagVotePostBody();
            FlagVoteRequest.QuizId = QuizPK;
            FlagVoteRequest.UserIdentifier = aSettings.GetUniqueInstallationID();

            FlagVoteIncrement("IncrementDownloads", FlagVoteRequest, QuizDeleteResult);
        }

        public void UpVote(long QuizPK)
        {
            var FlagVoteRequest = new FlagVotePostBody();
            FlagVoteRequest.QuizId = QuizPK;
            FlagVoteRequest.UserIdentifier = aSettings.GetUniqueInstallationID();

            FlagVoteIncrement("UpVote", FlagVoteRequest, QuizDeleteResult);
        }

        public void DownVote(long QuizPK)
        {
            var FlagVoteRequest = new FlagVotePostBody();
            FlagVoteRequest.QuizId = QuizPK;
            FlagVoteRequest.UserIdentifier = aSettings.GetUniqueInstallationID();

            FlagVoteIncrement("DownVote", FlagVoteRequest, QuizDeleteResult);
        }

        public void Flag(long QuizPK, string FlagReason)
        {
            var FlagVoteRequest = new FlagVotePostBody();
            FlagVoteRequest.QuizId = QuizPK;
            FlagVoteRequest.UserIdentifier = aSettings.GetUniqueInstallationID();
            FlagVoteRequest.FlagReason = FlagReason;

            FlagVoteIncrement("Flag", FlagVoteRequest, QuizDeleteResult);
        }

        /// <summary>
        /// Action serves as the route, as the method name in the auth token, and as the selector
        /// for which result event fires. Any other name still posts but raises no event.
        /// </summary>
        async void FlagVoteIncrement(string Action, FlagVotePostBody Request, QuizDeleteResultEvent quizDeleteResult)
        {
            var result = await FlagVoteIncrementToServer(Action, Request);

            switch (Action)
            {
                case "IncrementDownloads":
                    if (IncrementDownloadsResult != null)
                        IncrementDownloadsResult(result);
                    break;
                case "UpVote":
                    if (UpVoteResult != null)
                        UpVoteResult(result);
                    break;
                case "DownVote":
                    if (DownVoteResult != null)
                        DownVoteResult(result);
                    break;
                case "Flag":
                    if (FlagResult != null)
                        FlagResult(result);
                    break;
            }
        }

        async Task<bool> FlagVoteIncrementToServer(string Action, FlagVotePostBody Request)
        {
            try
            {
                var stringPostBody = new StringContent(JsonConvert.SerializeObject(Request), Encoding.UTF8, "application/json");

                AuthoriseClient(_client, Action);
                // The route is the action name itself, for example "UpVote".
                HttpResponseMessage response = await _client.PostAsync(Action, stringPostBody);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds fresh credentials for each request. A new GUID is sent as the identifier header.
        /// The auth header holds a second random GUID, the method name and that identifier,
        /// encrypted with the key from QuizExhangeInterface.k().
        /// </summary>
        void AuthoriseClient(HttpClient client, string methodName)
        {
            string dynamicIdentifier = Guid.NewGuid().ToString();
            string encryptedAuthorisation = aEncryption.EncryptString(Guid.NewGuid().ToString() + methodName + dynamicIdentifier, QuizExhangeInterface.k());

            // Remove comes before Add so each header ends up with exactly one value, since Add
            // alone appends to the values already present.
            _client.DefaultRequestHeaders.Remove("identifier");
            _client.DefaultRequestHeaders.Add("identifier", dynamicIdentifier);
            _client.DefaultRequestHeaders.Remove("auth");

            _client.DefaultRequestHeaders.Add("auth", encryptedAuthorisation);
        }

        #endregion
    }
}
