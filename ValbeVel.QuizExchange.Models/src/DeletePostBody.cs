/*
 * Request data for a delete, naming a game and the user by string identifiers.
 */
namespace ValbeVel.QuizExchange.Models
{
    public class DeletePostBody
    {
        public string GameIdentifier { get; set; }
        public string UserIdentifier { get; set; }
    }
}
