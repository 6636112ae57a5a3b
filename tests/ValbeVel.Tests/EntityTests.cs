/*
 * Unit tests for the game and team-group entities: XML round trips through Serialize and
 * Deserialise, rejection of malformed text, which question slots count as playable, and the
 * game-over and change-tracking rules. SampleGame builds the shared fixture, a filled category
 * with one custom point value next to an empty category, so that the round-trip and game-over
 * tests see both a playable and an unplayable category.
 */
using System;
using ValbeVel.Entity;
using Xunit;

namespace ValbeVel.Tests
{
    public class EntityTests
    {
        /// <summary>
        /// Slot 3 is set twice; the second call keeps its text and changes only its points, to 750.
        /// </summary>
        static eGame SampleGame()
        {
            var game = new eGame { Name = "Quiz Night", OriginalCreator = "creator-stamp", UploadDate = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
            var category = game.AddCategory();
            category.Title = "Rivers";
            for (int i = 0; i < eCategory.QUESTIONS_PER_CATEGORY; i++)
                category.SetQuestion(i, "Question " + i, "Answer " + i);
            category.SetQuestion(3, "Question 3", "Answer 3", 750);
            game.AddCategory().Title = "Empty";
            return game;
        }

        [Fact]
        public void GameSerialisesAndParsesBack()
        {
            var game = SampleGame();

            var loaded = eGame.Deserialise(game.Serialize());

            Assert.Equal("Quiz Night", loaded.Name);
            Assert.Equal(game.Identifier, loaded.Identifier);
            Assert.Equal("creator-stamp", loaded.OriginalCreator);
            // Only the instant has to survive: the parsed date is converted back to UTC before
            // comparing, so a local-time result still passes.
            Assert.Equal(game.UploadDate, loaded.UploadDate.ToUniversalTime());
            Assert.Equal(new[] { "Rivers", "Empty" }, loaded.Categories.ConvertAll(c => c.Title));
            Assert.Equal(new[] { 0, 1 }, loaded.Categories.ConvertAll(c => c.CategoryIndex));
            Assert.Equal(game.Categories[0].Questions, loaded.Categories[0].Questions);
            Assert.Equal(game.Categories[0].Answers, loaded.Categories[0].Answers);
            // Slots set without points keep a default of 100 times their position plus one, so
            // only slot 3 differs: 100, 200, 300, 750, 500.
            Assert.Equal(new[] { 100, 200, 300, 750, 500 }, loaded.Categories[0].Points);
            Assert.All(loaded.Categories[0]._questionsAvailable, Assert.True);
            // A category with no questions has no playable slot.
            Assert.All(loaded.Categories[1]._questionsAvailable, Assert.False);
            // Building a game by hand sets ChangesMade, but a freshly parsed game starts with it
            // false.
            Assert.False(loaded.ChangesMade);
        }

        [Theory]
        [InlineData("not xml at all")]
        [InlineData("<game xmlns=\"http://valbevel.velroza.example/serialization/game\"><name>No identifier</name></game>")]
        [InlineData("<game><name>Wrong namespace</name></game>")]
        public void MalformedGameIsRejected(string text)
        {
            // Each malformed case (not XML, no identifier, or another namespace) surfaces as a
            // plain Exception whose message starts the same way.
            var e = Assert.Throws<Exception>(() => eGame.Deserialise(text));
            Assert.StartsWith("Failed parsing.", e.Message);
        }

        [Fact]
        public void TeamGroupSerialisesAndParsesBack()
        {
            var group = new eTeamGroup { GroupName = "Year 5" };
            group.Teams.AddRange(new[] { "Owls", "Foxes", "Owls" });

            var loaded = eTeamGroup.Deserialise(group.Serialize());

            Assert.Equal("Year 5", loaded.GroupName);
            // Duplicate team names survive, in their order.
            Assert.Equal(new[] { "Owls", "Foxes", "Owls" }, loaded.Teams);
        }

        [Theory]
        [InlineData("<class")]
        [InlineData("<class xmlns=\"http://valbevel.velroza.example/serialization/class\"><name>No teams</name></class>")]
        public void MalformedTeamGroupIsRejected(string text)
        {
            var e = Assert.Throws<Exception>(() => eTeamGroup.Deserialise(text));
            Assert.StartsWith("Failed parsing class.", e.Message);
        }

        [Fact]
        public void SlotIsPlayableOnlyWithQuestionAndAnswer()
        {
            var category = new eCategory("Birds", 0);

            category.SetQuestion(0, "Q", "A");
            category.SetQuestion(1, "Q", "");
            category.SetQuestion(2, "", "A", 700);

            // A slot is playable only when both question and answer are non-empty; slot 2 has an
            // answer but no question, and slots 3 and 4 were never set.
            Assert.Equal(new[] { true, false, false, false, false }, category._questionsAvailable);
            // Points are stored even for an unplayable slot, as slot 2's 700 shows.
            Assert.Equal(new[] { 100, 200, 700, 400, 500 }, category.Points);
            // Indexes outside 0 to 4 throw rather than being clamped, both when setting and when
            // closing.
            Assert.Throws<IndexOutOfRangeException>(() => category.SetQuestion(5, "Q", "A"));
            Assert.Throws<IndexOutOfRangeException>(() => category.CloseQuestion(-1));
        }

        [Fact]
        public void GameIsOverWhenEveryPlayableSlotIsClosed()
        {
            var game = SampleGame();
            var rivers = game.Categories[0];

            for (int i = 0; i < eCategory.QUESTIONS_PER_CATEGORY - 1; i++)
                rivers.CloseQuestion(i);
            // With four of the five Rivers slots closed, the category is still open, and the Empty
            // category never holds the game open.
            Assert.False(rivers.NoQuestionsAvailable());
            Assert.False(game.IsGameOver());

            rivers.CloseQuestion(eCategory.QUESTIONS_PER_CATEGORY - 1);
            Assert.True(rivers.NoQuestionsAvailable());
            Assert.True(game.IsGameOver());
            // A game without categories counts as over from the start.
            Assert.True(new eGame().IsGameOver());
        }

        [Fact]
        public void EditingCategoriesMarksChanges()
        {
            var game = new eGame();
            Assert.False(game.ChangesMade);

            var first = game.AddCategory();
            var second = game.AddCategory();
            Assert.Equal("Category 1", first.Title);
            Assert.Equal(1, second.CategoryIndex);
            Assert.True(game.ChangesMade);

            // Clearing the flag first shows that the delete on its own sets it again.
            game.ChangesMade = false;
            game.DeleteCategory(first);
            Assert.Same(second, Assert.Single(game.Categories));
            Assert.True(game.ChangesMade);
        }
    }
}
