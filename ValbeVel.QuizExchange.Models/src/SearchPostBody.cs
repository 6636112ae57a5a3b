/*
 * Search request data: topic and audience filters as numeric id arrays, free-text terms and the
 * caller's user identifier, all set through one constructor.
 */
namespace ValbeVel.QuizExchange.Models
{
    public class SearchPostBody
    {
        public long[] TopicsFilter { get; set; }
        public long[] AudiencesFilter { get; set; }
        public string SearchTerms { get; set; }
        public string UserIdentifier { get; set; }

        public SearchPostBody(
            long[] topics,
            long[] audiences,
            string searchText,
            string UserIdentifier
            )
        {
            TopicsFilter = topics;
            AudiencesFilter = audiences;
            SearchTerms = searchText;
            // The parameter shares the property's name, so this. is needed; without it the
            // parameter assigns itself and the property stays null.
            this.UserIdentifier = UserIdentifier;
        }
    }
}
