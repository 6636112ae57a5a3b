/*
 * A quiz-board tile that holds a question (plain text or an "image:"-prefixed base64 picture), its
 * answer and a point value, and switches between showing the question, the answer with
 * correct/incorrect buttons, and the points. Taps are routed by the QuestionState held in State: a
 * closed tile raises Selected, and an open one reveals its answer only once a team is chosen,
 * otherwise raising NoTeamSelected. Pinching the tile below 0.91 scale raises Forfeited once per
 * gesture. The Question, Answer and Points setters each recolour the tile, painting it red while
 * the question or answer is empty. State must be assigned before any tap arrives, since Tapped and
 * ShowAnswer read it.
 */
using System;

using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Octane.Xamarin.Forms.VideoPlayer;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionView : ContentView
    {
        /// <summary>
        /// Not read by this class; Copy carries both indices over to the duplicate tile.
        /// </summary>
        public int CategoryIndex { get; set; }
        public int QuestionIndex { get; set; }

        //Events
        public delegate void QuestionForfeitedEvent(QuestionView question);
        /// <summary>
        /// Raised through Forfeit, either by a caller or by a deep enough pinch on the tile.
        /// </summary>
        public event QuestionForfeitedEvent Forfeited;

        public delegate void NoTeamSelectedEvent();
        public event NoTeamSelectedEvent NoTeamSelected;


        public delegate void QuestionOpenedEvent(QuestionView question);
        public event QuestionOpenedEvent Selected;

        public delegate void CorrectEvent(QuestionView question);
        public event CorrectEvent Correct;

        public delegate void IncorrectEvent(QuestionView question);
        public event IncorrectEvent Incorrect;

        /// <summary>
        /// Stored for callers; nothing in this class reads or writes it.
        /// </summary>
        public Rectangle OriginalLocation { get; set; }


        /// <summary>
        /// Set by the Question setter; it decides whether the Question getter returns the stored
        /// image string and whether ShowQuestion shows the image or the label.
        /// </summary>
        private bool _imageQuestion = false;

        private Color INCOMPLETE_QUESTION_COLOUR = Color.Red;
        private Color _backgroundColour = Color.Beige;


        /// <summary>
        /// Stores the colour, then applies it through SetColours, which may paint red instead, and
        /// then asks each label to rerun its sizing.
        /// </summary>
        public Color BackgroundColor
        {
            get => _backgroundColour; 
            set 
            {
                _backgroundColour = value;
                SetColours(value);
                // The size-changed handler is called directly with null arguments just to rerun
                // its layout after a colour change.
                QuestionLabel.PaddedLabel_SizeChanged(null, null);
                AnswerLabel.PaddedLabel_SizeChanged(null, null);
                PointsLabel.PaddedLabel_SizeChanged(null, null);
            }
        }
        public Color TextColor {

            get => QuestionLabel.TextColor;
            set 
            {
                QuestionLabel.TextColor = value;
                AnswerLabel.TextColor = value;
                PointsLabel.TextColor = value; 

                QuestionLabel.PaddedLabel_SizeChanged(null, null);
                AnswerLabel.PaddedLabel_SizeChanged(null, null);
                PointsLabel.PaddedLabel_SizeChanged(null, null);

            }


        }
        private string _base64Image = "";
        /// <summary>
        /// For an image question the getter returns the whole "image:" string rather than the empty
        /// label text, so Copy can feed it back through the setter and rebuild the picture.
        /// </summary>
        public string Question { protected get {

                if (_imageQuestion)
                {
                    return _base64Image;
                }
                else
                {
                    return QuestionLabel.Text;
                }

            }
            
            set 
            {
                if (value.StartsWith("image:"))
                {
                    _base64Image = value;
                    // Substring(6) drops the six-character "image:" prefix, so "image:XYZ" passes
                    // "XYZ" to the decoder.
                    QuestionImage.Source = aPresentation.ImageFromBase64(value.Substring(6));
                    QuestionLabel.Text = "";
                    _imageQuestion = true;
                }
                else
                {
                    QuestionLabel.Text = value;
                    QuestionLabel.PaddedLabel_SizeChanged(null, null);
                    QuestionImage.Source = null;
                    _imageQuestion = false;
                }

                // SetColours tests Question and Answer, so it runs only after the new value is in
                // place.
                SetColours(BackgroundColor);

            }
        }

        public string Answer { protected get => AnswerLabel.Text; set
            {
                AnswerLabel.Text = value;
                AnswerLabel.PaddedLabel_SizeChanged(null, null);

                SetColours(BackgroundColor);
            } }

        private int _points = 0;
        public int Points { 
            get => _points; 
            set 
            {
                

                // While either text is empty the value is not stored: setting 200 with an empty
                // Answer shows "..." and _points keeps its old value, so Points must be set after
                // Question and Answer.
                if (string.IsNullOrEmpty(Question) || string.IsNullOrEmpty(Answer))
                {
                    PointsLabel.Text = "...";
                }
                else
                {
                    _points = value;
                    // The n0 format adds group separators and no decimals, so 1500 shows as
                    // "1,500" in a culture that groups with commas.
                    PointsLabel.Text = $"{value:n0}";
                    PointsLabel.PaddedLabel_SizeChanged(null, null);
                }

                SetColours(BackgroundColor);

            }
        }

        public aState State { get; set; }




        /// <summary>
        /// Pinch and tap recognisers cover the whole tile, while the correct and incorrect images
        /// get their own tap handlers.
        /// </summary>
        public QuestionView()
        {
            InitializeComponent();

            PinchGestureRecognizer QuestionPinchRecogniser = new PinchGestureRecognizer();
            QuestionPinchRecogniser.PinchUpdated += QuestionPinchRecogniser_PinchUpdated;
            this.GestureRecognizers.Add(QuestionPinchRecogniser);

            TapGestureRecognizer QuestionTapRecogniser = new TapGestureRecognizer();
            QuestionTapRecogniser.Tapped += Tapped;
            this.GestureRecognizers.Add(QuestionTapRecogniser);

            TapGestureRecognizer CorrectTapGesture = new TapGestureRecognizer();
            CorrectTapGesture.Tapped += Correct_Tapped;
            CorrectImage.GestureRecognizers.Add(CorrectTapGesture);

            TapGestureRecognizer IncorrectTapGesture = new TapGestureRecognizer();
            IncorrectTapGesture.Tapped += Incorrect_Tapped;
            IncorrectImage.GestureRecognizers.Add(IncorrectTapGesture);



        }

        /// <summary>
        /// Same wiring as the default constructor; the flag only turns off autosizing on the
        /// question and answer labels, and the points label keeps its setting.
        /// </summary>
        public QuestionView(bool DontAutoResizeText)
        {
            InitializeComponent();

            PinchGestureRecognizer QuestionPinchRecogniser = new PinchGestureRecognizer();
            QuestionPinchRecogniser.PinchUpdated += QuestionPinchRecogniser_PinchUpdated;
            this.GestureRecognizers.Add(QuestionPinchRecogniser);

            TapGestureRecognizer QuestionTapRecogniser = new TapGestureRecognizer();
            QuestionTapRecogniser.Tapped += Tapped;
            this.GestureRecognizers.Add(QuestionTapRecogniser);

            TapGestureRecognizer CorrectTapGesture = new TapGestureRecognizer();
            CorrectTapGesture.Tapped += Correct_Tapped;
            CorrectImage.GestureRecognizers.Add(CorrectTapGesture);

            TapGestureRecognizer IncorrectTapGesture = new TapGestureRecognizer();
            IncorrectTapGesture.Tapped += Incorrect_Tapped;
            IncorrectImage.GestureRecognizers.Add(IncorrectTapGesture);

            QuestionLabel.AutosizeText = !DontAutoResizeText;
            AnswerLabel.AutosizeText = !DontAutoResizeText;

        }

        /// <summary>
        /// The correct and incorrect images end up hidden and parked below their rest position,
        /// ready for ShowAnswer to slide them in.
        /// </summary>
        public async void ShowQuestion()
        {
            if (_imageQuestion)
            {
                QuestionImage.IsVisible = true;
                QuestionLabel.IsVisible = false;
            }
            else
            {
                QuestionLabel.IsVisible = true;
                QuestionImage.IsVisible = false;

                QuestionLabel.ResizeText();
            }



            PointsLabel.IsVisible = false;
            AnswerLabel.IsVisible = false;
            CorrectImage.IsVisible = false;
            IncorrectImage.IsVisible = false;

            // Shifting each image down by its own height puts it out of view, and ShowAnswer
            // animates it back to zero.
            CorrectImage.TranslationY = CorrectImage.Height;
            IncorrectImage.TranslationY = IncorrectImage.Height;
        }
        public async void ShowAnswer()
        {
            // Once the state is ShowingAnswer, Tapped matches no case, so further taps on the tile
            // do nothing.
            State.QuestionState = aState.QuestionStates.ShowingAnswer;

            // For a text question this also empties what the Question getter returns.
            QuestionLabel.Text = "";
            PointsLabel.IsVisible = false;
            QuestionLabel.IsVisible = false;
            QuestionImage.IsVisible = false;
            AnswerLabel.IsVisible = true;
            AnswerLabel.PaddedLabel_SizeChanged(null, null);
            CorrectImage.IsVisible = true;
            IncorrectImage.IsVisible = true;

            // The answer shows for 800 ms before the buttons slide up; the first slide is not
            // awaited, so both 250 ms animations run together and the method ends with the second.
            await Task.Delay(800);

            CorrectImage.TranslateTo(0, 0, 250, Easing.CubicInOut);
            await IncorrectImage.TranslateTo(0, 0, 250, Easing.CubicInOut);
        }

        /// <summary>
        /// Only the points label stays visible; the question text is cleared here as in ShowAnswer.
        /// </summary>
        public void ShowPoints()
        {
            QuestionLabel.Text = "";
            PointsLabel.IsVisible = true;
            QuestionLabel.IsVisible = false;
            QuestionImage.IsVisible = false;
            AnswerLabel.IsVisible = false;
            PointsLabel.PaddedLabel_SizeChanged(null, null);
            CorrectImage.IsVisible = false;
            IncorrectImage.IsVisible = false;
        }

        /// <summary>
        /// Clears the texts and image and hides them, but leaves the image flag, the stored image
        /// string, the points value and the points label as they are.
        /// </summary>
        public void Reset()
        {
            QuestionLabel.Text = "";
            AnswerLabel.Text = "";
            QuestionImage.Source = null;
            QuestionImage.IsVisible = false;
            QuestionLabel.IsVisible = false;
            AnswerLabel.IsVisible = false;
            CorrectImage.IsVisible = false;
            IncorrectImage.IsVisible = false;
        }

        /// <summary>
        /// Passes this tile to subscribers so they can tell which question was judged.
        /// </summary>
        private void Correct_Tapped(object sender, EventArgs e)
        {
            Correct?.Invoke(this);
        }
        private void Incorrect_Tapped(object sender, EventArgs e)
        {
            Incorrect?.Invoke(this);
        }
        public void Forfeit()
        {
            Forfeited?.Invoke(this);
        }

        /// <summary>
        /// Lowest pinch scale seen in the current gesture: 1 when a pinch starts or is cancelled,
        /// NaN after it forfeits.
        /// </summary>
        private double smallestPinch = 1; 
        private void QuestionPinchRecogniser_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            // Trace with scales 0.95, 0.90, 0.88: the first two updates lower smallestPinch to
            // 0.90, and the third finds 0.90 below 0.91, forfeits and sets NaN. The check runs
            // before the update, so the forfeit fires one update after the scale drops below 0.91.
            switch (e.Status)
            {
                //Pinch started or cancelled, reset to 1
                case GestureStatus.Started:
                case GestureStatus.Canceled: 
                    smallestPinch = 1; 
                    break;

                case GestureStatus.Running : 
                case GestureStatus.Completed : 

                if (smallestPinch < 0.91)
                    {
                        Forfeit();
                        smallestPinch = double.NaN; // NaN passes neither test, so one pinch forfeits once
                    }

                    if (e.Scale < smallestPinch)
                    {
                        smallestPinch = e.Scale; //Remember the smallest scale 
                    }
                    break;
            }

        }

        /// <summary>
        /// Public so other code can raise the same tap handling the tile's own recogniser triggers.
        /// </summary>
        public void Tapped(object sender, EventArgs e)
        {
            switch (State.QuestionState)
            {

                case aState.QuestionStates.Closed:
                    Selected?.Invoke(this);
                    break;  

                case aState.QuestionStates.ShowingQuestion:
                    // A negative CurrentTeam means no team is chosen, so the answer stays hidden
                    // and subscribers are told instead.
                    if (State.CurrentTeam >= 0)
                    {
                        ShowAnswer();
                    }
                    else
                    {
                        NoTeamSelected?.Invoke();
                    }
                    break;

            }
        }

        /// <summary>
        /// The incomplete branch paints only the border and points label red and leaves the other
        /// parts' colours untouched; a complete question gives every part the given colour.
        /// </summary>
        private void SetColours(Color colour)
        {
            if (string.IsNullOrEmpty(Question) || string.IsNullOrEmpty(Answer))
            {
                //The question is incomplete, so emphasize this - red, oh no!
                PointsLabel.BackgroundColor = INCOMPLETE_QUESTION_COLOUR;
                Border.BackgroundColor = INCOMPLETE_QUESTION_COLOUR;
            }
            else
            {
                Border.BackgroundColor = colour;
                QuestionLabel.BackgroundColor = colour;
                QuestionImage.BackgroundColor = colour;
                AnswerLabel.BackgroundColor = colour;
                PointsLabel.BackgroundColor = colour;

            }


        }


        /// <summary>
        /// Colours come first, then Question and Answer before Points, because the Points setter
        /// drops its value while either is empty; an image question copies through its full
        /// "image:" string.
        /// </summary>
        public void Copy(QuestionView questionToCopy)
        {
            this.BackgroundColor = questionToCopy.BackgroundColor;
            this.TextColor = questionToCopy.TextColor;

            this.Question = questionToCopy.Question;
            this.Answer = questionToCopy.Answer;
            this.Points = questionToCopy.Points;


            this.State = questionToCopy.State;

            this.CategoryIndex = questionToCopy.CategoryIndex;
            this.QuestionIndex = questionToCopy.QuestionIndex;


        }


    }
}
