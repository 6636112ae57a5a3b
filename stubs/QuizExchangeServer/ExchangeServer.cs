/*
 * The quiz exchange stand-in's endpoints, as QuizExchangeClient calls them. Everything is kept in
 * memory: seeded languages (1 is English), categories per language, topics and audiences per
 * category and one sample quiz. Requests without the auth and identifier headers get 401.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ValbeVel.QuizExchange.Models;

namespace ValbeVel.QuizExchange.Server
{
    public static class ExchangeServer
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var exchange = new Exchange();

            app.Use(async (context, next) =>
            {
                if (string.IsNullOrEmpty(context.Request.Headers["auth"]) || string.IsNullOrEmpty(context.Request.Headers["identifier"]))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next(context);
            });

            app.MapGet("/Languages/{parentId}", (long parentId) => exchange.Languages);
            app.MapGet("/Categories/{languageId}", (long languageId) => exchange.ListOf(exchange.Categories, languageId));
            app.MapGet("/Topics/{categoryId}", (long categoryId) => exchange.ListOf(exchange.Topics, categoryId));
            app.MapGet("/Audiences/{categoryId}", (long categoryId) => exchange.ListOf(exchange.Audiences, categoryId));

            app.MapPost("/Search", (JsonElement body) =>
            {
                var search = new SearchPostBody(Ids(body, "TopicsFilter"), Ids(body, "AudiencesFilter"),
                    body.TryGetProperty("SearchTerms", out var terms) && terms.ValueKind == JsonValueKind.String ? terms.GetString() : "",
                    body.GetProperty("UserIdentifier").GetString());
                return exchange.Search(search);
            });

            app.MapGet("/Download/{quizId}/{userId}", (long quizId, string userId) =>
            {
                Quiz quiz = exchange.Find(quizId);
                if (quiz == null) return Results.NotFound();
                return Results.Json(new QuizDownloadResponse(quiz.SerializedGame, quiz.UpVoters.Contains(userId), quiz.DownVoters.Contains(userId), quiz.Flags.ContainsKey(userId)));
            });

            app.MapPost("/Upload", (UploadPostBody upload) =>
            {
                string problem = exchange.Problem(upload);
                if (problem != null) return Results.BadRequest(new { Message = problem });
                if (!exchange.Upload(upload)) return Results.Conflict();
                return Results.Ok();
            });

            app.MapPost("/Remove", (DeletePostBody remove) =>
            {
                Quiz quiz = exchange.Quizzes.FirstOrDefault(q => q.Identifier == remove.GameIdentifier);
                if (quiz == null) return Results.NotFound();
                if (quiz.Uploader != remove.UserIdentifier) return Results.StatusCode(StatusCodes.Status403Forbidden);
                exchange.Quizzes.Remove(quiz);
                return Results.Ok();
            });

            app.MapPost("/IncrementDownloads", (FlagVotePostBody request) => exchange.Change(request.QuizId, quiz => quiz.Downloads++));
            app.MapPost("/UpVote", (FlagVotePostBody request) => exchange.Change(request.QuizId, quiz => Toggle(quiz.UpVoters, request.UserIdentifier)));
            app.MapPost("/DownVote", (FlagVotePostBody request) => exchange.Change(request.QuizId, quiz => Toggle(quiz.DownVoters, request.UserIdentifier)));
            app.MapPost("/Flag", (FlagVotePostBody request) => exchange.Change(request.QuizId, quiz =>
            {
                if (string.IsNullOrEmpty(request.FlagReason)) quiz.Flags.Remove(request.UserIdentifier);
                else quiz.Flags[request.UserIdentifier] = request.FlagReason;
            }));

            return app;
        }

        static long[] Ids(JsonElement body, string name)
        {
            return body.TryGetProperty(name, out var ids) && ids.ValueKind == JsonValueKind.Array ? ids.EnumerateArray().Select(id => id.GetInt64()).ToArray() : new long[0];
        }

        static void Toggle(HashSet<string> voters, string user)
        {
            if (!voters.Remove(user)) voters.Add(user);
        }
    }

    public class Quiz
    {
        public long Id, Language, Category, Downloads;
        public string Identifier, Uploader, Title, Description, Tags, Author, SerializedGame;
        public long[] Topics, Audiences;
        public HashSet<string> UpVoters = new HashSet<string>(), DownVoters = new HashSet<string>();
        public Dictionary<string, string> Flags = new Dictionary<string, string>();

        public eQuizMetadata Metadata()
        {
            return new eQuizMetadata { Id = Id, Title = Title, Description = Description, Author = Author, Tags = Tags, UpVotes = UpVoters.Count, DownVotes = DownVoters.Count, Downloads = Downloads };
        }
    }

    /// <summary>
    /// The exchange's lists and quizzes. A list entry is (id, parent id, name): categories belong to
    /// a language, topics and audiences to a category.
    /// </summary>
    public class Exchange
    {
        public Dictionary<long, string> Languages = new Dictionary<long, string> { { 1, "English" }, { 2, "Deutsch" } };
        public List<(long Id, long Parent, string Name)> Categories = new List<(long, long, string)>
        {
            (10, 1, "General Knowledge"), (11, 1, "Science"), (12, 1, "History"), (20, 2, "Allgemeinwissen")
        };
        public List<(long Id, long Parent, string Name)> Topics = new List<(long, long, string)>
        {
            (100, 10, "Trivia"), (101, 10, "Geography"), (102, 11, "Space"), (103, 12, "Ancient History"), (104, 20, "Quiz")
        };
        public List<(long Id, long Parent, string Name)> Audiences = new List<(long, long, string)>
        {
            (200, 10, "Adults"), (201, 10, "Children"), (202, 11, "Students"), (203, 12, "Adults"), (204, 20, "Kinder")
        };
        public List<Quiz> Quizzes = new List<Quiz>();
        long _nextId = 1000;

        public Exchange()
        {
            Quizzes.Add(new Quiz
            {
                Id = _nextId++, Language = 1, Category = 10, Identifier = "6f1c2a4e-1d2b-4c3a-9e8f-7a6b5c4d3e2f", Uploader = "exchange",
                Title = "World Capitals", Description = "Capital cities from every continent", Tags = "capitals,cities", Author = "Quiz Exchange",
                Topics = new long[] { 101 }, Audiences = new long[] { 200 }, Downloads = 12, SerializedGame = SampleGame()
            });
        }

        public Dictionary<long, string> ListOf(List<(long Id, long Parent, string Name)> list, long parent)
        {
            return list.Where(e => e.Parent == parent).ToDictionary(e => e.Id, e => e.Name);
        }

        public Quiz Find(long quizId)
        {
            return Quizzes.FirstOrDefault(q => q.Id == quizId);
        }

        public IResult Change(long quizId, Action<Quiz> change)
        {
            Quiz quiz = Find(quizId);
            if (quiz == null) return Results.NotFound();
            change(quiz);
            return Results.Ok();
        }

        /// <summary>
        /// Quizzes sharing a topic and an audience with the filters (an empty filter takes all) whose
        /// title, description, tags or author hold every word searched for.
        /// </summary>
        public List<eQuizMetadata> Search(SearchPostBody search)
        {
            string[] words = (search.SearchTerms ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return Quizzes
                .Where(q => search.TopicsFilter.Length == 0 || q.Topics.Intersect(search.TopicsFilter).Any())
                .Where(q => search.AudiencesFilter.Length == 0 || q.Audiences.Intersect(search.AudiencesFilter).Any())
                .Where(q => words.All(w => (q.Title + " " + q.Description + " " + q.Tags + " " + q.Author).Contains(w, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(q => q.Downloads)
                .Select(q => q.Metadata())
                .ToList();
        }

        /// <summary>
        /// Why an upload can't be taken, or null when it can.
        /// </summary>
        public string Problem(UploadPostBody upload)
        {
            if (string.IsNullOrWhiteSpace(upload.GameName)) return "The quiz has no name.";
            if (string.IsNullOrWhiteSpace(upload.Identifier)) return "The quiz has no identifier.";
            if (!Categories.Any(c => c.Id == upload.Category && c.Parent == upload.Language)) return "Unknown category.";
            if ((upload.SelectedTopics?.Length ?? 0) + (upload.NewTopics?.Length ?? 0) == 0) return "Choose at least one topic.";
            if ((upload.SelectedAudiences?.Length ?? 0) + (upload.NewAudiences?.Length ?? 0) == 0) return "Choose at least one audience.";
            try
            {
                if (XDocument.Parse(upload.SerializedGame ?? "").Root.Name.LocalName != "game") return "The quiz is not a game.";
            }
            catch (System.Xml.XmlException)
            {
                return "The quiz is not a game.";
            }
            return null;
        }

        /// <summary>
        /// Takes the quiz unless its identifier is already uploaded; new topics and audiences join
        /// the category's lists.
        /// </summary>
        public bool Upload(UploadPostBody upload)
        {
            if (Quizzes.Any(q => q.Identifier == upload.Identifier)) return false;
            Quizzes.Add(new Quiz
            {
                Id = _nextId++, Language = upload.Language, Category = upload.Category, Identifier = upload.Identifier, Uploader = upload.UserIdentifier,
                Title = upload.GameName, Description = upload.Description, Tags = upload.Tags, Author = upload.Author, SerializedGame = upload.SerializedGame,
                Topics = (upload.SelectedTopics ?? new long[0]).Concat(Add(Topics, upload.Category, upload.NewTopics)).ToArray(),
                Audiences = (upload.SelectedAudiences ?? new long[0]).Concat(Add(Audiences, upload.Category, upload.NewAudiences)).ToArray()
            });
            return true;
        }

        IEnumerable<long> Add(List<(long Id, long Parent, string Name)> list, long category, string[] names)
        {
            var ids = new List<long>();
            foreach (string name in names ?? new string[0])
            {
                var existing = list.FirstOrDefault(e => e.Parent == category && e.Name == name);
                if (existing.Name == null)
                {
                    existing = (_nextId++, category, name);
                    list.Add(existing);
                }
                ids.Add(existing.Id);
            }
            return ids;
        }

        static string SampleGame()
        {
            XNamespace ns = "http://valbevel.velroza.example/serialization/game";
            string[] titles = { "Europe", "Asia", "Africa" };
            string[,] capitals =
            {
                { "France", "Paris" }, { "Spain", "Madrid" }, { "Italy", "Rome" }, { "Poland", "Warsaw" }, { "Norway", "Oslo" },
                { "Japan", "Tokyo" }, { "China", "Beijing" }, { "Thailand", "Bangkok" }, { "Nepal", "Kathmandu" }, { "Mongolia", "Ulaanbaatar" },
                { "Egypt", "Cairo" }, { "Kenya", "Nairobi" }, { "Ghana", "Accra" }, { "Morocco", "Rabat" }, { "Senegal", "Dakar" }
            };
            var board = new XElement(ns + "gameBoard");
            for (int c = 0; c < titles.Length; c++)
            {
                var questions = new XElement(ns + "questions");
                for (int q = 0; q < 5; q++)
                    questions.Add(new XElement(ns + "question", new XAttribute("points", (q + 1) * 100),
                        new XElement(ns + "text", "What is the capital of " + capitals[c * 5 + q, 0] + "?"),
                        new XElement(ns + "answer", capitals[c * 5 + q, 1])));
                board.Add(new XElement(ns + "category", new XElement(ns + "name", titles[c]), questions));
            }
            return new XDocument(new XElement(ns + "game",
                new XElement(ns + "name", "World Capitals"),
                new XElement(ns + "identifier", "6f1c2a4e-1d2b-4c3a-9e8f-7a6b5c4d3e2f"),
                new XElement(ns + "creator", ""),
                new XElement(ns + "uploadDate", "2024-01-01T00:00:00.0000000Z"),
                board)).ToString();
        }
    }
}
