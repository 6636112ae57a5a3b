/*
 * Models a game board as a named list of categories with an identity Guid, a creator and an upload
 * timestamp, and converts it to and from namespaced XML text. Serialize writes the name,
 * identifier, creator and round-trip date, then a gameBoard with each category's five questions
 * and their points. Deserialise reads the same shape back, renumbering categories in document
 * order and re-opening every question that has both text and answer. AddCategory and
 * DeleteCategory set ChangesMade, while constructing and loading leave it false, so the flag marks
 * only edits made since the object was created.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using ValbeVel.Translation;
namespace ValbeVel.Entity
{
    // Represents a game like "Who wants to be a millionaire", Jeopardy etc... Holds the name of the game with a
    // collection of the Categories that this game is made up of.
    public class eGame
    {
        // Unique Identifier for the game, versions only needed to identify to update the purchased game, rather than lead to a new game.
        // Hence versions have no effect on the game stored locally on the device
        public Guid Identifier { get; set; }
        public string Name { get; set; }

        // Categories of this game.
        public List<eCategory> Categories { get; set; }

        public string OriginalCreator { get; set; }

        // Flag being set when games are shared to require a resave before sharing it again.
        public bool ChangesMade { get; set; }

        public DateTime UploadDate { get; set; }

        public eGame()
        {
            Initialise();
        }

        /// <summary>
        /// Every new instance gets a fresh Guid, which Deserialise overwrites with the stored one
        /// so a loaded game keeps its identity; UploadDate stays at DateTime.MinValue until it is
        /// set or loaded.
        /// </summary>
        private void Initialise()
        {
            Identifier = Guid.NewGuid();
            Categories = new List<eCategory>();
            ChangesMade = false;
            UploadDate = DateTime.MinValue;
        }

        /// <summary>
        /// Only add a category, don't save any changes made
        /// Changes are only saved in the navigation back, not with the button on the screen.
        /// Otherwise the user can change his mind and end up with two copies where one has some
        /// error in it.
        /// </summary>
        /// <returns>The new Category to populate</returns>
        public eCategory AddCategory()
        {
            // The new category's index is the list count at the time of adding, so with three
            // categories it gets 3; indexes are not renumbered after DeleteCategory.
            eCategory category = new eCategory(Strings.EditGame_DefaultCategoryTitle, Categories.Count);
            Categories.Add(category);
            ChangesMade = true;
            return category;
        }

        public void DeleteCategory(eCategory categoryToDelete)
        {
            // Removal is by reference; List.Remove ignores a category that is not in the list, yet
            // ChangesMade is still set.
            Categories.Remove(categoryToDelete);
            ChangesMade = true;
        }

        public bool IsGameOver()
        {
            // Starts true, so a game with no categories counts as over; the loop stops at the
            // first category that still has a playable question.
            bool GameOver = true;
            foreach (var category in Categories)
            {
                GameOver = GameOver && category.NoQuestionsAvailable();
                if (!GameOver) break;
            }
            return GameOver;
        }

        /// <summary>
        /// Converts the object to a standard known xml format
        /// </summary>
        public string Serialize()
        {
            try
            {
                XNamespace ns = "http://valbevel.velroza.example/serialization/game";
                XDocument GameDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
                // Dates are written in the round-trip "o" format so that DateTime.Parse in
                // Deserialise can read them back; MinValue is written as well when the game was
                // never uploaded.
                XElement gameElement = new XElement(ns + "game",
                                        new XElement(ns + "name", Name),
                                        new XElement(ns + "identifier", Identifier),
                                        new XElement(ns + "creator", OriginalCreator),
                                        new XElement(ns + "uploadDate", UploadDate.ToString("o"))
                                        );
                GameDoc.Add(gameElement);

                XElement gameBoardElement = new XElement(ns + "gameBoard");
                gameElement.Add(gameBoardElement);
                // Loop through categories to add as elements to the game board.
                foreach (eCategory cat in Categories)
                {
                    XElement categoryElement = new XElement(ns + "category",
                                                    new XElement(ns + "name", cat.Title)
                                                    );
                    XElement questionsElement = new XElement(ns + "questions");
                    // Every slot is written, including empty ones, so the file holds as many
                    // question elements as the category arrays have entries.
                    for (int q = 0; q < cat.Questions.Length; q++)
                    {
                        // Points go into an attribute created without the game namespace, while
                        // text and answer are namespaced child elements.
                        XElement questionElement = new XElement(ns + "question",
                                                        new XAttribute("points", cat.Points[q].ToString()),
                                                        new XElement(ns + "text", cat.Questions[q]),
                                                        new XElement(ns + "answer", cat.Answers[q])
                                                    );
                        questionsElement.Add(questionElement);
                    }
                    categoryElement.Add(questionsElement);
                    gameBoardElement.Add(categoryElement);
                }

                return GameDoc.ToString();
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception with a prefixed message, and the
                // inner exception keeps the original.
                throw new Exception("Failed serialising game: " + e.Message, e);
            }
        }

        public static eGame Deserialise(string GameFile)
        {
            // The constructor runs first, so categories start empty and ChangesMade is false; the
            // Guid it creates is replaced below.
            eGame newGame = new eGame();
            try
            {
                XDocument GameDoc = XDocument.Parse(GameFile);
                // A missing name, identifier, creator or uploadDate element gives a null reference
                // here, which the catch reports as a parse failure; an unreadable Guid or date
                // fails the same way.
                newGame.Name = GameDoc.Element(XName.Get("game", "http://valbevel.velroza.example/serialization/game")).Element(XName.Get("name", "http://valbevel.velroza.example/serialization/game")).Value;
                newGame.Identifier = System.Guid.Parse(GameDoc.Element(XName.Get("game", "http://valbevel.velroza.example/serialization/game")).Element(XName.Get("identifier", "http://valbevel.velroza.example/serialization/game")).Value);
                newGame.OriginalCreator = GameDoc.Element(XName.Get("game", "http://valbevel.velroza.example/serialization/game")).Element(XName.Get("creator", "http://valbevel.velroza.example/serialization/game")).Value;
                newGame.UploadDate = DateTime.Parse(GameDoc.Element(XName.Get("game", "http://valbevel.velroza.example/serialization/game")).Element(XName.Get("uploadDate", "http://valbevel.velroza.example/serialization/game")).Value);
                int CategoryIndex = 0;
                foreach (XElement cat in GameDoc.Element(XName.Get("game", "http://valbevel.velroza.example/serialization/game")).Element(XName.Get("gameBoard", "http://valbevel.velroza.example/serialization/game")).Elements(XName.Get("category", "http://valbevel.velroza.example/serialization/game")))
                {
                    // Category indexes come from document order, starting at 0.
                    eCategory newCategory = new eCategory(cat.Element(XName.Get("name", "http://valbevel.velroza.example/serialization/game")).Value, CategoryIndex);

                    int questionIndex = 0;
                    foreach (XElement item in cat.Elements(XName.Get("questions", "http://valbevel.velroza.example/serialization/game")).Elements(XName.Get("question", "http://valbevel.velroza.example/serialization/game")))
                    {
                        // Question elements past the fifth are skipped but still counted; a
                        // category with fewer than five leaves the remaining slots empty and
                        // unplayable from Initialise.
                        if (questionIndex < eCategory.QUESTIONS_PER_CATEGORY) // Only parse the correct amount of questions, ignore everything else
                        {
                            // Points are read from the points attribute, which Serialize writes
                            // without a namespace; without one, the position-based defaults apply,
                            // so the fourth question gets 400.
                            if (item.HasAttributes && item.Attributes("points").Count() > 0)
                            {
                                newCategory.SetQuestion(questionIndex,
                                                item.Element(XName.Get("text", "http://valbevel.velroza.example/serialization/game")).Value,
                                                item.Element(XName.Get("answer", "http://valbevel.velroza.example/serialization/game")).Value,
                                                int.Parse(item.Attribute("points").Value));
                            }
                            else
                            {
                                newCategory.SetQuestion(questionIndex,
                                                item.Element(XName.Get("text", "http://valbevel.velroza.example/serialization/game")).Value,
                                                item.Element(XName.Get("answer", "http://valbevel.velroza.example/serialization/game")).Value);
                            }
                        }
                        questionIndex++;
                    }
                    newGame.Categories.Add(newCategory);
                    CategoryIndex++;
                }

                return newGame;
            }
            catch (Exception e)
            {
                // Errors are wrapped as in Serialize, so callers see one exception type for
                // malformed text.
                throw new Exception("Failed parsing. " + e.Message, e);
            }
        }
    }
}
