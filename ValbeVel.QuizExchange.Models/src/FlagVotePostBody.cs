/*
 * Request data for flagging a quiz, chosen by numeric id, with a free-text reason.
 */
namespace ValbeVel.QuizExchange.Models
{
    public class FlagVotePostBody
    {
        public long QuizId { get; set; }
        public string UserIdentifier { get; set; }

        public string FlagReason { get; set; }
    }
}
