/*
 * Response data for a quiz download: the quiz as a serialized string plus three independent flags
 * showing the user's up-vote, down-vote and flag state.
 */
namespace ValbeVel.QuizExchange.Models
{
    public class QuizDownloadResponse
    {
        public string SerializedQuiz { get; set; }
        public bool UpVoted { get; set; }
        public bool DownVoted { get; set; }
        public bool Flagged { get; set; }

        /// <summary>
        /// Leaves SerializedQuiz null and all three flags false until set.
        /// </summary>
        public QuizDownloadResponse()
        {
        }

        /// <summary>
        /// Copies each argument to its property in the same order.
        /// </summary>
        public QuizDownloadResponse(string newSerializedQuiz, bool newUpVoted, bool newDownVoted, bool newFlagged)
        {
            SerializedQuiz = newSerializedQuiz;
            UpVoted = newUpVoted;
            DownVoted = newDownVoted;
            Flagged = newFlagged;
        }
    }
}
