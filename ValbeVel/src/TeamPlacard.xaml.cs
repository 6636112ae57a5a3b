/*
 * Shows a team's name and score on a placard. Setting Score also writes the score label, and each
 * size change refits both label fonts through aPresentation.RefreshFontSize. Selected and
 * ResetBackground swap the colour scheme and then refit. AddPoints animates the score in steps of
 * 7 every 10 ms.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TeamPlacard : ContentView
	{
		public string TeamName { set { this.TeamNameLabel.Text = value; } }

		private int _score;
		public int Score
		{
			private get { return _score; }
			set
			{
				_score = value;
				this.ScoreLabel.Text = value.ToString();
			}
		}

		public int TeamNumber
		{
			get; set;
		}



		public TeamPlacard()
		{
			InitializeComponent();

			this.ScoreLabel.FontSize = 140;
			this.TeamNameLabel.FontSize = 140;


			this.SizeChanged += TeamPlacard_SizeChanged;
			// Goes through the setter so the label shows "0" from the start.
			this.Score = 0;
		}

		void TeamPlacard_SizeChanged(object sender, EventArgs e)
		{
			aPresentation.RefreshFontSize(this.TeamNameLabel);
			aPresentation.RefreshFontSize(this.ScoreLabel);
		}



		public void Selected()
		{
			this.Placard.BackgroundColor = Color.Yellow;
			this.Placard.BorderColor = Color.White;
			this.ScoreLabel.TextColor = Color.Black;
			this.TeamNameLabel.TextColor = Color.Black;

			this.TeamPlacard_SizeChanged(null, null);
		}

		public void ResetBackground()
		{
			this.Placard.BackgroundColor = Color.Black;
			this.Placard.BorderColor = Color.FromHex("#555");
			this.ScoreLabel.TextColor = Color.Yellow;
			this.TeamNameLabel.TextColor = Color.White;

			this.TeamPlacard_SizeChanged(null, null);
		}



		// While points are still counting up, more points are added to where they end; the last count to finish shows the total.
		private int _finalScore;
		private int _counting;

		public async void AddPoints(int PointsToAdd)
		{
			// If another count is running, the new points add onto that count's pending total;
			// otherwise they add onto the shown score. Example: Score 10, AddPoints(20) shows 17,
			// 24, 31, then sets 30.
			_finalScore = (_counting++ > 0 ? _finalScore : this.Score) + PointsToAdd;
			int scoreLength = this.Score.ToString().Length;
			int step = 7;
			int incrementer = PointsToAdd < 0 ? step * -1 : step;
			PointsToAdd = Math.Abs(PointsToAdd);

			while (PointsToAdd > 0)
			{
				if (PointsToAdd > 0)
				{
					this.Score += incrementer;
				}

				PointsToAdd -= step;

				// The font is refitted whenever the digit count differs from the count when this
				// call started.
				if (this.Score.ToString().Length != scoreLength)
				{
					aPresentation.RefreshFontSize(this.ScoreLabel);
				}
				await Task.Delay(10);
			}

			// Only the last count to finish sets the total, replacing any overshoot.
			if (--_counting == 0)
				this.Score = _finalScore;
		}

	}
}
