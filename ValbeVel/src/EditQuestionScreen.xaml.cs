/*
 * Runs a Xamarin.Forms page for editing one question of a game: its text or picked image, its
 * answer and its points. The state constructor finds the category whose CategoryIndex matches the
 * QuestionView and reads that slot's values, and Initialise wires the tap handlers and fills the
 * boxes. Text handlers mirror the boxes into _questionText and _answerText, treating the
 * placeholder strings as empty, and enable Save only when both are non-empty and the points parse.
 * Save writes to the category and the QuestionView, raises QuestionEdited, then pops the page.
 */
using System;
using System.IO;
using ValbeVel.Translation;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Label = Xamarin.Forms.Label;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditQuestionScreen : ContentPage
    {
        /// <summary>
        /// Raised by Save with the updated QuestionView, before the page is popped.
        /// </summary>
        public delegate void QuestionEditedEvent(QuestionView question);
        public event QuestionEditedEvent QuestionEdited;

        /// <summary>
        /// Game state whose categories are searched and written on Save.
        /// </summary>
        public aState State { get; set; }
        
        /// <summary>
        /// Matched against each category's CategoryIndex value, not used as a list position.
        /// </summary>
        public int CategoryIndex { get; set; }
        public int QuestionIndex { get; set; }
        
        private int _points;
        /// <summary>
        /// Current question content: plain text, or "image:" followed by base64 image data, or
        /// empty when only the placeholder is shown.
        /// </summary>
        private string _questionText = "";
        private string _answerText = "";
        
        private QuestionView _questionView;
        
        /// <summary>
        /// QuestionIndex is still 0 here, so the points come from the first DEFAULT_POINTS entry
        /// and State stays unset.
        /// </summary>
        public EditQuestionScreen()
        {
            InitializeComponent ();
            Initialise(
                Strings.EditGame_QuestionPlaceholder,
                Strings.EditGame_AnswerPlaceholder,
                aState.DEFAULT_POINTS[QuestionIndex]
            );
        }

        public EditQuestionScreen(aState State, QuestionView questionView)
        {
            InitializeComponent ();
            
            this.State = State;

            CategoryIndex = questionView.CategoryIndex;
            QuestionIndex = questionView.QuestionIndex;

            _questionView = questionView;
            
            // Requires a category with a matching CategoryIndex; if none matches, selectedCategory
            // stays null and the indexing below throws.
            Entity.eCategory selectedCategory = null;
            
            foreach(Entity.eCategory category in State.Game.Categories)
                if (category.CategoryIndex == CategoryIndex)
                {
                    selectedCategory = category;
                    break;
                }

            string Question = selectedCategory.Questions[QuestionIndex];
            string Answer = selectedCategory.Answers[QuestionIndex];

            // Empty stored values are shown as placeholders so the boxes are never blank.
            if(string.IsNullOrEmpty(Question)) Question = Strings.EditGame_QuestionPlaceholder;
            if(string.IsNullOrEmpty(Answer)) Answer = Strings.EditGame_AnswerPlaceholder;
            
            Initialise(
                Question,
                Answer,
                selectedCategory.Points[QuestionIndex]
            );
        }

        /// <summary>
        /// Shared by both constructors: hides the navigation bar, attaches tap recognizers to the
        /// cancel, save, use-image and image views, then shows either the image or the text box.
        /// </summary>
        private void Initialise(string Question, string Answer, int Points)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            
            TapGestureRecognizer CancelTapRecogniser = new TapGestureRecognizer();
            CancelTapRecogniser.Tapped += CancelTapRecognizer_Tapped;

            CancelButton.GestureRecognizers.Add(CancelTapRecogniser);
            
            TapGestureRecognizer SaveTapRecogniser = new TapGestureRecognizer();
            SaveTapRecogniser.Tapped += SaveTapRecognizer_Tapped;
			
            SaveButton.GestureRecognizers.Add(SaveTapRecogniser);
            
            TapGestureRecognizer UseImageTapRecogniser = new TapGestureRecognizer();
            UseImageTapRecogniser.Tapped += UseImageTapRecognizer_Tapped;
			
            UseImageButton.GestureRecognizers.Add(UseImageTapRecogniser);
            
            TapGestureRecognizer ImageTapRecogniser = new TapGestureRecognizer();
            ImageTapRecogniser.Tapped += ImageTapRecognizer_Tapped;
			
            QuestionImage.GestureRecognizers.Add(ImageTapRecogniser);

            _questionText = Question;
            _answerText = Answer;
            _points = Points;
            
            // The six-character "image:" prefix marks an image question; Substring(6) leaves only
            // the base64 payload for decoding.
            if (Question.StartsWith("image:"))
            {
                QuestionImage.IsVisible = true;
                QuestionImage.Source = aPresentation.ImageFromBase64(Question.Substring(6));
            }
            else
            {
                QuestionBox.Text = Question;
                
                QuestionBox.IsVisible = true;
            }
            
            AnswerBox.Text = Answer;
            
            PointsBox.Text = Points.ToString();
        }

        private async void UseImageTapRecognizer_Tapped(object sender, EventArgs e)
        {
            // The media plugin is initialised before checking whether photo picking is supported.
            await CrossMedia.Current.Initialize();
            
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                bool result = await DisplayAlert(
                    Strings.Errors_NoImageLibraryPermission_Title,
                    Strings.Errors_NoImageLibraryPermission_Description,
                    Strings.Common_Settings, Strings.Common_Cancel
                );

                // Only a Settings answer opens the app-settings URI; cancelling just returns.
                if (result)
                    Device.OpenUri(new Uri("app-settings:"));
                
                return;                
            }

            // The picked photo is scaled to the page layout's current width and saved at 70
            // percent quality.
            MediaFile file = await CrossMedia.Current.PickPhotoAsync(
                new PickMediaOptions()
                {
                    MaxWidthHeight = (int) layout.Width,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    CompressionQuality = 70
                });
            
            // A null file means no photo was picked, so the current question is left unchanged.
            if (file == null) return;

            // The base64 copy is what gets saved; the image source below opens a second stream for
            // display.
            _questionText = "image:" + aPresentation.ImageToBase64(file.GetStream());
            
            // The file is disposed right after its display stream is obtained, inside the deferred
            // stream factory.
            QuestionImage.Source = ImageSource.FromStream(() =>
            {
                Stream stream = file.GetStream();
                file.Dispose();
                return stream;
            });
            
            QuestionImage.IsVisible = true;
            QuestionBox.IsVisible = false;
        }

        /// <summary>
        /// Tapping the image discards it and returns to an empty text question showing the
        /// placeholder.
        /// </summary>
        private void ImageTapRecognizer_Tapped(object sender, EventArgs e)
        {
            QuestionBox.Text = Strings.EditGame_QuestionPlaceholder;
            _questionText = "";
            
            QuestionImage.IsVisible = false;
            QuestionBox.IsVisible = true;
        }

        private async void SaveTapRecognizer_Tapped(object sender, EventArgs e)
        {
            // Leading and trailing whitespace is removed before saving.
            _questionText = _questionText.Trim();
            while (_questionText.StartsWith("\n") || _questionText.StartsWith(Environment.NewLine)) 
                _questionText = _questionText.Substring(1);
            
            _answerText = _answerText.Trim();
            while (_answerText.StartsWith("\n") || _answerText.StartsWith(Environment.NewLine)) 
                _answerText = _answerText.Substring(1);
            
            Entity.eCategory selectedCategory = null;
            
            foreach(Entity.eCategory category in State.Game.Categories)
                if (category.CategoryIndex == CategoryIndex)
                {
                    selectedCategory = category;
                    break;
                }
			
            // Points are read from PointsBox rather than _points; UpdateButtonAvailability enables
            // Save only when this text parses as an integer.
            selectedCategory.SetQuestion(QuestionIndex, _questionText, _answerText, Int32.Parse(PointsBox.Text));
			
            // Marks the game as modified.
            State.Game.ChangesMade = true;

            _questionView.Question = _questionText;
            _questionView.Answer = _answerText;
            _questionView.Points = Int32.Parse(PointsBox.Text);
            
            if(QuestionEdited != null) QuestionEdited(_questionView);

            // Listeners have already been notified when the page leaves.
            await Navigation.PopAsync(true);
        }

        private async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync(true);
        }

        /// <summary>
        /// On bad input TryParse sets _points to 0, so "abc" becomes "0" while "12" stays "12".
        /// </summary>
        private void PointsBox_Completed(object sender, EventArgs e)
        {
            Int32.TryParse(PointsBox.Text, out _points);
            PointsBox.Text = _points.ToString();
        }

        private void QuestionBox_Focused(object sender, FocusEventArgs e)
        {
            // Clearing the placeholder is queued on the main thread rather than done inside the
            // focus event.
            if (QuestionBox.Text == Strings.EditGame_QuestionPlaceholder)
                Device.BeginInvokeOnMainThread(() => QuestionBox.Text = "");
        }
        
        /// <summary>
        /// Double newlines are removed outright, so "a\n\nb" becomes "ab"; an emptied box gets the
        /// placeholder back and leaves _questionText empty.
        /// </summary>
        private void QuestionBox_Completed(object sender, EventArgs e)
        {
            if (QuestionBox.Text != Strings.EditGame_QuestionPlaceholder)
                _questionText = QuestionBox.Text.Replace("\n\n", "");
            else _questionText = "";

            if(QuestionBox.Text.Length == 0)
                QuestionBox.Text = Strings.EditGame_QuestionPlaceholder;
        }

        private void AnswerBox_Focused(object sender, FocusEventArgs e)
        {
            if (AnswerBox.Text == Strings.EditGame_AnswerPlaceholder)
                AnswerBox.Text = "";
        }
        
        /// <summary>
        /// As for the question, but single newlines also become spaces: with a "\n" newline, "a\nb"
        /// is stored as "a b".
        /// </summary>
        private void AnswerBox_Completed(object sender, EventArgs e)
        {
            if (AnswerBox.Text != Strings.EditGame_AnswerPlaceholder)
            {
                _answerText = AnswerBox.Text.Replace("\n\n", "");
                _answerText = _answerText.Replace(Environment.NewLine, " ");
            }
            else _answerText = "";
                
            if(AnswerBox.Text.Length == 0)
                AnswerBox.Text = Strings.EditGame_AnswerPlaceholder;
        }

        /// <summary>
        /// Unlike AnswerBox_Completed, keeps single newlines; they are only turned into spaces when
        /// editing completes.
        /// </summary>
        private void AnswerBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (AnswerBox.Text != Strings.EditGame_AnswerPlaceholder)
                _answerText = AnswerBox.Text.Replace("\n\n", "");
            else _answerText = "";
            
            UpdateButtonAvailability();
        }
        
        private void QuestionBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (QuestionBox.Text != Strings.EditGame_QuestionPlaceholder)
                _questionText = QuestionBox.Text.Replace("\n\n", "");
            else _questionText = "";
            
            UpdateButtonAvailability();
        }

        private void PointsBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonAvailability();
        }

        /// <summary>
        /// Save is enabled only when question and answer are non-empty and PointsBox parses as an
        /// integer, and its text colour follows that state.
        /// </summary>
        private void UpdateButtonAvailability()
        {
            Int32 points = 0;
            
            SaveButton.IsEnabled = (
                   !string.IsNullOrEmpty(_questionText)
                && !string.IsNullOrEmpty(_answerText)
                && Int32.TryParse(PointsBox.Text, out points)
                
            );

            SaveButton.TextColor = SaveButton.IsEnabled ? aPresentation.BUTTON_ENABLED : aPresentation.BUTTON_DISABLED;
        }
    }
}
