/*
 * Builds one column of a quiz board: a title cell in row 0 and one row per question slot, each
 * with a dark placeholder box and, where the question is still available or the board is being
 * edited, a tappable QuestionView on top of it. In play mode a tapped question is raised above
 * everything and animated out to cover TopmostParent, then removed from the grid. In edit mode
 * taps open an EditQuestionScreen instead, and the title becomes an editable textbox with a
 * swipe-to-reveal delete button. Results go out through events rather than being applied here.
 */
using Octane.Xamarin.Forms.VideoPlayer;
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    public partial class Category : ContentView
    {

        #region Definitions

        /// <summary>
        /// Holds a PaddedLabel in play mode or a PaddedTextbox in edit mode, so code needing
        /// textbox members must check or cast the runtime type.
        /// </summary>
        View _titleLabel;
        Label _deleteButton;
        ValbeVel.Entity.eCategory _categorySpecification;
        aState _state;
        /// <summary>
        /// Holds the most recently opened edit screen; it is replaced on every tap in edit mode.
        /// </summary>
        EditQuestionScreen editor;


        public delegate void QuestionOpenedEvent(QuestionView question);
        public event QuestionOpenedEvent QuestionOpened;

        public delegate void CategoryTitleEditedEvent(Category category);
        public event CategoryTitleEditedEvent CategoryTitleEdited;

        public delegate void QuestionEditedEvent(QuestionView question);
        public event QuestionEditedEvent QuestionEdited;


        public delegate void ShimmerTeamsEvent();
        public event ShimmerTeamsEvent ShimmerTeams;

        /// <summary>
        /// Must be assigned before a question is tapped in play mode, because DisplayQuestion stops
        /// its parent walk here and takes the expanded size from this element's width and height.
        /// </summary>
        public VisualElement TopmostParent { get; set; }

        public delegate void CategoryDeletedEvent(ValbeVel.Entity.eCategory category);
        public event CategoryDeletedEvent CategoryDeleted;
        #endregion

        Color BACKGROUND_COLOR = Color.Blue, TEXT_COLOR = Color.White;

        public Category(Entity.eCategory CategorySpecification, aState state)
        {
            InitializeComponent();
            _state = state;
            _categorySpecification = CategorySpecification;

            // The mode is read only here, so switching EditMode later does not rebuild the title
            // or question views.
            if (_state.EditMode == false)
            {
                _titleLabel = new PaddedLabel()
                {
                    Text = CategorySpecification.Title,
                    BackgroundColor = BACKGROUND_COLOR,
                    TextColor = TEXT_COLOR,
                    Multiline = true,
                    Margin = new Thickness(0, 0, 0, 4)
                };

            }
            else
            {
                _titleLabel = new PaddedTextbox()
                {
                    Text = CategorySpecification.Title,
                    BackgroundColor = BACKGROUND_COLOR,
                    TextColor = TEXT_COLOR,
                    Margin = new Thickness(0, 0, 0, 4),
                    FontSize = 10
                };
                ((PaddedTextbox)_titleLabel).Focused += TitleLabel_Focussed;
                ((PaddedTextbox)_titleLabel).Completed += TitleLabel_Completed;
                // Runs before any edit so a title still equal to the default placeholder shows red
                // at once.
                UpdateTitleColour((PaddedTextbox)_titleLabel);
                AddDeleteButton();
            }


            // Row 0 belongs to the title, which is why question slot i is placed in row i + 1.
            CategoryGrid.Children.Add(_titleLabel, 0, 0);

            for (var i = 0; i < Entity.eCategory.QUESTIONS_PER_CATEGORY; i++)
            {
                // Each slot gets the same star weight, so the question rows share the height left
                // after the title equally.
                CategoryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });


                // Added before the question so the QuestionView in the same cell draws above it;
                // when a question is later removed, this box stays and marks the slot as used.
                var b = new BoxView
                {
                    BackgroundColor = Color.FromHex("#0f0f33")
                };
                CategoryGrid.Children.Add(b, 0, i + 1);

                // An unavailable slot gets only its placeholder box in play mode, while edit mode
                // always shows all slots so any question can be changed.
                if (CategorySpecification._questionsAvailable[i] || _state.EditMode == true)
                {
                    var question = new QuestionView(true)
                    {
                        Question = CategorySpecification.Questions[i],
                        Answer = CategorySpecification.Answers[i],
                        Points = CategorySpecification.Points[i],
                        QuestionIndex = i,
                        BackgroundColor = BACKGROUND_COLOR,
                        TextColor = TEXT_COLOR,
                        State = state,
                        CategoryIndex = CategorySpecification.CategoryIndex
                    };

                    // These handlers run for every question in the column, whatever the mode.
                    question.Selected += QuestionLabel_Selected;
                    question.NoTeamSelected += QuestionLabel_NoTeamSelected;
                    CategoryGrid.Children.Add(question, 0, i + 1);

                }


            }
        }

        /// <summary>
        /// The delete button sits hidden in the same grid cell as the title, and visibility swaps
        /// between the two.
        /// </summary>
        private void AddDeleteButton()
        {

            _deleteButton = new Label()
            {
                BackgroundColor = Color.Red,
                Text = Translation.Strings.Common_Delete,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += DeleteButton_Clicked;
            _deleteButton.GestureRecognizers.Add(tapGestureRecognizer);

            CategoryGrid.Children.Add(_deleteButton, 0, 0);

            var swipeRecognizer = new SwipeGestureRecognizer();
            swipeRecognizer.Swiped += TitleSwipeRecognizer_Swiped;
            _titleLabel.GestureRecognizers.Add(swipeRecognizer);
            // One recognizer serves both views, so a swipe on either the title or the revealed
            // button goes to the same handler.
            _deleteButton.GestureRecognizers.Add(swipeRecognizer);
        }

        private async void TitleSwipeRecognizer_Swiped(SwipeDirections SwipeDirection)
        {
            switch (SwipeDirection)
            {
                // A left swipe reveals delete, and the one-second timer fires a simulated right
                // swipe to hide it again; returning false makes the timer run only once.
                case SwipeDirections.Left:
                    _deleteButton.IsVisible = true;
                    _titleLabel.IsVisible = false;
                    Device.StartTimer(new System.TimeSpan(0, 0, 1), () =>
                    {
                        TitleSwipeRecognizer_Swiped(SwipeDirections.Right);
                        return false;
                    });
                    break;
                case SwipeDirections.Right:
                    _deleteButton.IsVisible = false;
                    _titleLabel.IsVisible = true;
                    break;
            }
        }

        /// <summary>
        /// Only reports the category entity; removing the column is up to subscribers, and nothing
        /// happens when none is attached.
        /// </summary>
        private void DeleteButton_Clicked(object sender, System.EventArgs e)
        {
            if (this.CategoryDeleted != null)
            {
                this.CategoryDeleted(_categorySpecification);
            }
        }

        /// <summary>
        /// Newlines are stripped and an empty result falls back to the default title, so for
        /// example "Sports\n" becomes "Sports" and an empty box becomes the default text.
        /// </summary>
        private void TitleLabel_Completed(PaddedTextbox TextBox)
        {
            TextBox.Text = TextBox.Text.Replace("\n", "");

            if (TextBox.Text.Length == 0)
            {
                TextBox.Text = Translation.Strings.EditGame_DefaultCategoryTitle;
            }
            // The entity title is updated before the event is raised, so subscribers already see
            // the new title.
            _categorySpecification.Title = TextBox.Text;

            if (this.CategoryTitleEdited != null)
            {
                this.CategoryTitleEdited(this);
            }

            UpdateTitleColour(TextBox);
        }

        /// <summary>
        /// Clears the default placeholder on focus so typing starts from empty; Completed puts it
        /// back if the box is left empty.
        /// </summary>
        private void TitleLabel_Focussed(PaddedTextbox TextBox)
        {
            if (TextBox.Text == Translation.Strings.EditGame_DefaultCategoryTitle)
            {
                TextBox.Text = "";
            }
        }


        /// <summary>
        /// In play mode the question expands in place; in edit mode an editor page is pushed, and
        /// its edits are relayed through this control's QuestionEdited event.
        /// </summary>
        private void QuestionLabel_Selected(QuestionView question)
        {

            if (_state.EditMode == false)
            {
                DisplayQuestion(question);
                return;
            }
            editor = new EditQuestionScreen(_state, question);
            editor.QuestionEdited += Editor_QuestionEdited;
            Navigation.PushAsync(editor);

        }

        private void Editor_QuestionEdited(QuestionView question)
        {
            if (QuestionEdited != null)
            {
                this.QuestionEdited(question);
            }
        }

        private void QuestionLabel_NoTeamSelected()
        {
            if (ShimmerTeams != null)
            {
                ShimmerTeams();
            }
        }

        /// <summary>
        /// Red flags a title still at the default text; any other title, or a read-only label, uses
        /// the normal background.
        /// </summary>
        private void UpdateTitleColour(PaddedTextbox txtBox)
        {
            if (_titleLabel.GetType() == typeof(PaddedTextbox))
            {
                if (txtBox.Text == Translation.Strings.EditGame_DefaultCategoryTitle)
                    ((PaddedTextbox)_titleLabel).BackgroundColor = Color.Red;
                else
                    ((PaddedTextbox)_titleLabel).BackgroundColor = BACKGROUND_COLOR;
            }
            else
                _titleLabel.BackgroundColor = BACKGROUND_COLOR;
        }


        /// <summary>
        /// Computes the question's offset from TopmostParent by summing ancestor positions, then
        /// animates it to cover that element.
        /// </summary>
        private async void DisplayQuestion(QuestionView QuestionLabel)
        {


            // Records where the question sat inside the grid before it is moved.
            QuestionLabel.OriginalLocation = new Rectangle(QuestionLabel.X, QuestionLabel.Y, QuestionLabel.Width, QuestionLabel.Height);

            uint SCROLL_SPEED = 500;

            double Yoffset = 0, Xoffset = QuestionLabel.X;
            VisualElement CurVis = (VisualElement)QuestionLabel.Parent;

            //Raise the Question to the top, that way it overlaps everything
            CategoryGrid.RaiseChild(QuestionLabel);

            // Each ancestor is also raised inside its own layout, so the expanding question is not
            // hidden by sibling views at any level.
            while (CurVis != null)
            {
                try
                {
                    CurVis = (VisualElement)CurVis.Parent;

                    if (CurVis.Parent is Layout)
                    {
                        ((Layout)CurVis.Parent).RaiseChild((View)CurVis);
                    }

                    // The check comes before the offsets are added, so TopmostParent's own
                    // position is left out and only positions inside it count.
                    if (CurVis == TopmostParent) break;

                    Yoffset += CurVis.Y;
                    Xoffset += CurVis.X;
                }
                catch
                {
                    CurVis = null;
                }
            }



            _state.QuestionState = aState.QuestionStates.Animating;
            // Negative offsets move the question's origin onto TopmostParent's origin; for
            // example, ancestor Y positions of 40 and 60 give Yoffset 100 and a target y of -100.
            await QuestionLabel.LayoutTo(new Rectangle((Xoffset) * -1, (Yoffset) * -1, TopmostParent.Width, TopmostParent.Height), SCROLL_SPEED, Easing.Linear);
            _state.QuestionState = aState.QuestionStates.ShowingQuestion;

            // Listeners run while the state is ShowingQuestion, and afterwards the view is taken
            // out of the grid, leaving the placeholder box in its row.
            if (this.QuestionOpened != null)
            {
                this.QuestionOpened(QuestionLabel);
            }

            //WE don't want to re-use child views apparently
            CategoryGrid.Children.Remove(QuestionLabel);

        }



    }
}
