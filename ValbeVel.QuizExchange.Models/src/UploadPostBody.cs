/*
 * Upload request data: a quiz's language, category, text metadata and serialized game string, plus
 * topics and audiences given two ways, existing ones as numeric ids and new ones as name strings.
 */
namespace ValbeVel.QuizExchange.Models
{
    public class UploadPostBody
    {
        public long Language { get; set; }
        public long Category { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Tags { get; set; }
        public string Author { get; set; }
        public string UserIdentifier { get; set; }

        /// <summary>
        /// Existing entries are referred to by long ids here, while NewTopics and NewAudiences
        /// below carry plain names.
        /// </summary>
        public long[] SelectedTopics { get; set; }
        public long[] SelectedAudiences { get; set; }
        public string[] NewTopics { get; set; }
        public string[] NewAudiences { get; set; }

        public string GameName { get; set; }
        public string Identifier { get; set; }
        public string SerializedGame { get; set; }
    }
}
