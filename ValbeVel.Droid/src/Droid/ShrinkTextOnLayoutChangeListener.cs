/*
 * Shrinks a TextView's font after each layout so its text fits the view. For a view allowed more
 * than one line, the text is first broken into lines with roughly equal word counts. A binary
 * search over pixel sizes then finds the largest size at which the longest line fits the view's
 * width and the wrapped text fits its height, and that size is applied.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using ValbeVel.Droid;
using Splat;
using Environment = System.Environment;
using String = Java.Lang.String;
using View = Android.Views.View;

namespace ValbeVel.Droid
{
    /// <summary>
    /// The OnLayoutChangeListener for Android (Labels only)
    /// </summary>
    internal class ShrinkTextOnLayoutChangeListener : Java.Lang.Object, View.IOnLayoutChangeListener
    {
        /// <summary>
        /// The search stops once the gap between the failing and fitting sizes is one pixel or
        /// less.
        /// </summary>
        private const float Threshold = 1f;

        private readonly TextView textView;
        private float mSpacingAdd = 0.0f;
        private float mSpacingMult = 1.0f;

        public ShrinkTextOnLayoutChangeListener(TextView textView)
        {
            this.textView = textView;
        }

        public void OnLayoutChange(View v, int left, int top, int right, int bottom,
            int oldLeft, int oldTop, int oldRight, int oldBottom)
        {
            // A zero width or height means the view has not been laid out yet; empty text has
            // nothing to size.
            if (textView.Width <= 0 || textView.Height <= 0 || textView.Text.Length == 0)
                return; // not laid out yet

            int Lines = 0; // A single-line label keeps its one line
            string LongestLine = "";
            string PrearrangedText = "";

            // Newlines become spaces, which discards existing breaks. A space is added after full
            // stops and after ideographic and full-width punctuation so these become break points;
            // the ideographic comma is replaced by a full-width comma.
            if (textView.MaxLines > 1)
            {
                //Insert spaces to allow splitting of words.
                var OrgWords = textView.Text.Replace(Environment.NewLine," ").Replace("。", "。 ").Replace("，", "， ").Replace("、", "， ").Replace(".", ". ").Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                //Work out how many lines we have
                Lines = (int)Math.Round((double)OrgWords.Length / 8, MidpointRounding.AwayFromZero) + 1;
                // Lines is words divided by 8, rounded half away from zero, plus one. For 20
                // words, 2.5 rounds to 3, giving 4 lines of 5 words; for 3 words, 0.375 rounds to
                // 0, giving 1 line of 3.
                int WordsPerLine = (int)Math.Round((double)OrgWords.Length / Lines, MidpointRounding.AwayFromZero);

                //Insert line breaks
                List<string> Text = new List<string>();
                int WordsInLine = 0;
                string Line = "";
                foreach (string Word in OrgWords)
                {
                    Line = Line + Word + " ";
                    WordsInLine++;
                    if (WordsInLine >= WordsPerLine)
                    {
                        // The trailing space is stripped from the stored line, while LongestLine
                        // keeps the untrimmed text for width measurement.
                        Text.Add(Line.Substring(0, Line.Length - 1));
                        if(Line.Length > LongestLine.Length)
                        {
                            LongestLine = Line;
                        }
                        Line = "";
                        WordsInLine = 0;
                    }
                }
                // Leftover words that do not fill a whole line form the last line.
                if(Line.Length > 0)
                {
                    Text.Add(Line.Substring(0, Line.Length - 1));
                    if (Line.Length > LongestLine.Length)
                    {
                        LongestLine = Line;
                    }
                }
                PrearrangedText = string.Join(Environment.NewLine, Text.ToArray());
            }
            else
            {
                LongestLine = textView.Text;
                PrearrangedText = textView.Text;
            }

            var TextPaint = textView.Paint;

            textView.SetLines(Lines + 1);

            // low holds the smallest size known not to fit, and high holds the largest known to
            // fit; they start at 150 and 1 pixels.
            float low = 150f;
            float high = 1f;
            Paint newPaint = new Paint(textView.Paint);
            float textsize = (low + high) / 2f;

            while (low - high > Threshold)
            {
                textsize = (low + high) / 2f;
                newPaint.TextSize = textsize;
                int Width = (int)Math.Round(newPaint.MeasureText(LongestLine));

                // A size fails when the longest line is at least as wide as the view, or when the
                // text wrapped at that measured width is at least as tall as the view.
                if (Width >= textView.Width || getTextHeight(PrearrangedText, TextPaint, Width, textsize) >= textView.Height) {
                    low = textsize;
                }else {
                    high = textsize;
                }
            }

            // high is the largest size found to fit, or 1 when every size tried failed.
            textView.SetTextSize(ComplexUnitType.Px, high);
        }

        /// <summary>
        /// Lays out the text at the given size and width with this listener's spacing and returns
        /// the layout's pixel height; the paint is copied so the view's own paint keeps its size.
        /// </summary>
        private int getTextHeight(string source, TextPaint paint, int width, float textSize) {
            TextPaint paintCopy = new TextPaint(paint);
            paintCopy.TextSize = textSize;
            StaticLayout layout = new StaticLayout(source, paintCopy, width, Layout.Alignment.AlignNormal, mSpacingMult, mSpacingAdd, true);
            return layout.Height;
        }
    }
}
