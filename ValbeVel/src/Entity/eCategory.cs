/*
 * Holds one board column of five questions, answers and point values, with a flag per slot saying
 * whether it can still be played. SetQuestion fills a slot and marks it playable only when both
 * texts are non-empty. CloseQuestion clears that flag during play, and NoQuestionsAvailable
 * reports when the column is used up.
 */
namespace ValbeVel.Entity
{
    // Contains all the relevant data about a single category
    public class eCategory
    {
        public int CategoryIndex { get; set; }

        private string[] _questions = new string[QUESTIONS_PER_CATEGORY];
        public string[] Questions
        {
            get { return _questions; }
            set { _questions = value; }
        }

        private string[] _answers = new string[QUESTIONS_PER_CATEGORY];
        public string[] Answers
        {
            get { return _answers; }
            set { _answers = value; }
        }

        private int[] _points = new int[QUESTIONS_PER_CATEGORY];
        public int[] Points
        {
            get { return _points; }
            set { _points = value; }
        }
        public string Title { get; set; }

        /// <summary>
        /// Per-slot playable flags start false and are set only by SetQuestion, so assigning
        /// Questions or Answers directly never opens a slot.
        /// </summary>
        public bool[] _questionsAvailable = new bool[QUESTIONS_PER_CATEGORY];

        public const int QUESTIONS_PER_CATEGORY = 5;

        public eCategory()
        {
            Initialise();
        }

        public eCategory(string Title, int CategoryIndex)
        {
            // Initialise runs first because it blanks Title, which would otherwise overwrite the
            // title passed in.
            Initialise();
            this.Title = Title;
            this.CategoryIndex = CategoryIndex;
        }

        /// <summary>
        /// Resets every slot to empty text, to the points from aState.DEFAULT_POINTS by position,
        /// and to not playable; Title becomes empty but CategoryIndex is kept.
        /// </summary>
        public void Initialise()
        {
            Title = "";
            Questions = new string[QUESTIONS_PER_CATEGORY];
            Answers = new string[QUESTIONS_PER_CATEGORY];
            Points = new int[QUESTIONS_PER_CATEGORY];
            _questionsAvailable = new bool[QUESTIONS_PER_CATEGORY];

            for (int i = 0; i < QUESTIONS_PER_CATEGORY; i++)
            {
                Questions[i] = "";
                Answers[i] = "";
                Points[i] = aState.DEFAULT_POINTS[i];
            }
        }

        public void SetQuestion(int QuestionIndex, string Question, string Answer, int Points)
        {
            if (QuestionIndex < 0 || QuestionIndex >= QUESTIONS_PER_CATEGORY) throw new System.IndexOutOfRangeException("QuestionIndex must be between 0 and " + QUESTIONS_PER_CATEGORY);
            _questions[QuestionIndex] = Question;
            _answers[QuestionIndex] = Answer;
            _points[QuestionIndex] = Points;
            // Example: SetQuestion(2, "Q", "", 300) stores the slot but leaves it unplayable
            // because the answer is empty.
            _questionsAvailable[QuestionIndex] = !string.IsNullOrEmpty(Question) && !string.IsNullOrEmpty(Answer);
        }

        public void SetQuestion(int QuestionIndex, string Question, string Answer)
        {
            // Points follow the slot position, so index 2 gets 300.
            if (QuestionIndex < 0 || QuestionIndex >= QUESTIONS_PER_CATEGORY) throw new System.IndexOutOfRangeException("QuestionIndex must be between 0 and " + QUESTIONS_PER_CATEGORY);
            SetQuestion(QuestionIndex, Question, Answer, aState.DEFAULT_POINTS[QuestionIndex]);
        }

        public void CloseQuestion(int QuestionIndex)
        {
            if (QuestionIndex < 0 || QuestionIndex >= QUESTIONS_PER_CATEGORY) throw new System.IndexOutOfRangeException("QuestionIndex must be between 0 and " + QUESTIONS_PER_CATEGORY);
            _questionsAvailable[QuestionIndex] = false;
        }

        public bool NoQuestionsAvailable()
        {
            bool NoQuestionsAvailable = false;
            // Stops at the first playable slot: for flags false, true, … it breaks at index 1 and
            // the method returns false, while all flags false returns true.
            for (int i = 0; i < _questions.Length; i++)
            {
                NoQuestionsAvailable = NoQuestionsAvailable || _questionsAvailable[i];
                if (NoQuestionsAvailable) break;
            }

            return !NoQuestionsAvailable;
        }
    }
}
