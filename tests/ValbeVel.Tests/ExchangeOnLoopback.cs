/*
 * Hosts the exchange server in-process on a loopback port and gives tests direct HTTP calls to it,
 * for checking what the app sent. The constructor blocks until the server has started and then
 * points QUIZ_EXCHANGE_URL at its address; Dispose clears the variable, stops the server and
 * releases the HTTP client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using ValbeVel.QuizExchange.Models;
using ValbeVel.QuizExchange.Server;

namespace ValbeVel.Tests
{
    /// <summary>
    /// The exchange server stand-in on a loopback port, with QUIZ_EXCHANGE_URL pointing the app at it.
    /// </summary>
    sealed class ExchangeOnLoopback : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and logging is cut back to warnings.
        /// </summary>
        readonly WebApplication _server = ExchangeServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        readonly HttpClient _client = new HttpClient();

        public ExchangeOnLoopback()
        {
            _server.StartAsync().Wait();
            // The bound address, with its chosen port, is read only after the server has started.
            _client.BaseAddress = new Uri(_server.Urls.First());
            // Every request carries the auth and identifier headers, both with the value test.
            _client.DefaultRequestHeaders.Add("auth", "test");
            _client.DefaultRequestHeaders.Add("identifier", "test");
            Environment.SetEnvironmentVariable("QUIZ_EXCHANGE_URL", _server.Urls.First());
        }

        public const long SampleQuiz = 1000;

        public string Url => _client.BaseAddress.ToString();

        public List<eQuizMetadata> Search(string words)
        {
            // Searches with no topic or audience filter, only by the given words.
            var response = _client.PostAsJsonAsync("Search", new SearchPostBody(new long[0], new long[0], words, "test"), new JsonSerializerOptions()).Result;
            return response.Content.ReadFromJsonAsync<List<eQuizMetadata>>().Result;
        }

        public QuizDownloadResponse Download(long quizId, string user)
        {
            return _client.GetFromJsonAsync<QuizDownloadResponse>("Download/" + quizId + "/" + user).Result;
        }

        public Dictionary<long, string> List(string name, long parent)
        {
            return _client.GetFromJsonAsync<Dictionary<long, string>>(name + "/" + parent).Result;
        }

        public void Upload(UploadPostBody upload)
        {
            _client.PostAsJsonAsync("Upload", upload, new JsonSerializerOptions()).Result.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("QUIZ_EXCHANGE_URL", null);
            _server.StopAsync().Wait();
            _client.Dispose();
        }
    }
}
