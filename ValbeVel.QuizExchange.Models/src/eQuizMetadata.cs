/*
 * Settable data holder for one quiz listing on the exchange, with its identifying and descriptive
 * text and its running counts of votes and downloads.
 */
namespace ValbeVel.QuizExchange.Models
{
    public class eQuizMetadata
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Tags { get; set; }
        public long UpVotes { get; set; }
        public long DownVotes { get; set; }
        public long Downloads { get; set; }
    }
}
