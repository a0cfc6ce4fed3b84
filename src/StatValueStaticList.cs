/*
 * Draws a list of AttributeSum entries directly on an NGraphics canvas. Each row shows the
 * formatted value centered in a right column and the trimmed text word-wrapped in the left column,
 * with separator lines between rows. Positions are computed in dp and converted with
 * StaticDimensions.PX when drawing. Draw sets HeightRequest from the drawn content, and
 * OnSizeRequest invalidates, so each measure pass redraws and the height follows Source.
 */
using System;
using Xamarin.Forms;
using NControl.Abstractions;
using System.Collections.Generic;
using NGraphics;

using UIColor = Xamarin.Forms.Color;
using FontModel = NGraphics.Font;
using PointF = NGraphics.Point;

namespace POEMate
{
	class StatValueStaticList:NControlView
	{
		public static BindableProperty SourceProperty =
	BindableProperty.Create<StatValueStaticList, List<AttributeSum>>(p => p.Source, new List<AttributeSum>(), BindingMode.OneWay, null, SourceChanged);
		protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
		{
			this.Invalidate();
			return base.OnSizeRequest(widthConstraint, heightConstraint);
		}
		NGraphics.Color backgroundcolor = new NGraphics.Color("#232D34");
		NGraphics.Color separatorcolor = new NGraphics.Color("#333D44");
		NGraphics.Color textcolor = new NGraphics.Color("#919496");
		NGraphics.Color valuecolor = new NGraphics.Color("#E2E3E4");

		public double ValueW = StaticDimensions.BaseSquare;
		public double MargineW = StaticDimensions.LeftListTextMargine;
		public double LineWidth = StaticDimensions.PX(1);
		public double LineSpacing = 2;

		public double RowSpacingUp = 5;
		public double RowSpacingDown = 15;

		IMeasureTextHeight measurer = DependencyService.Get<IMeasureTextHeight>();

		FontModel font = new FontModel(StaticDimensions.ListFontName, StaticDimensions.PX(StaticDimensions.ListFontSize));
		public StatValueStaticList()
		{
			this.BackgroundColor = UIColor.FromHex("232D34");
			WidthRequest = StaticDimensions.MasterWidth;
			HeightRequest = 1;
			Platforms.Current.LoadCustomFont(StaticDimensions.ListFontName);
		}

		static void SourceChanged(BindableObject bindable, List<AttributeSum> oldValue, List<AttributeSum> newValue) {
			((StatValueStaticList)bindable).Invalidate();
		}

		public List<AttributeSum> Source
		{
			get { return (List<AttributeSum>)GetValue(SourceProperty); }
			set
			{
				// Lists compare by reference, so assigning the same list instance again returns
				// early and never reaches SourceChanged.
				if (object.Equals(Source, value))
					return;
				SetValue(SourceProperty, value);
				OnPropertyChanged();
			}
		}

		public override void Draw(ICanvas canvas, Rect rect)
		{
			base.Draw(canvas, rect);
			canvas.DrawPath(new PathOp[] { new MoveTo(0, 0), new LineTo(rect.Width, 0), new LineTo(rect.Width, rect.Height), new LineTo(0, rect.Height), new ClosePath() }, null, new SolidBrush(backgroundcolor));
			double width = StaticDimensions.DP(rect.Width);
			double textwidth = width - ValueW - MargineW * 2;
			double lineheight = StaticDimensions.ListFontSize + LineSpacing;
			var separator = new Pen(separatorcolor, LineWidth);
			var textbrush = new SolidBrush(textcolor);
			var valuebrush = new SolidBrush(valuecolor);
			double y = 0;
			foreach (AttributeSum stat in Source)
			{
				// y is 0 only before the first row, so a separator is drawn above every row except
				// the first.
				if (y > 0)
					canvas.DrawPath(new PathOp[] { new MoveTo(0, StaticDimensions.PX(y)), new LineTo(rect.Width, StaticDimensions.PX(y)) }, separator);
				y += RowSpacingUp;
				// The "0.##" format drops trailing zeros: 12.5 shows as 12.5, 3.0 as 3 and 1.236
				// as 1.24.
				canvas.DrawText(string.Format("{0:0.##}", stat.Value), new Rect(StaticDimensions.PX(width - ValueW), StaticDimensions.PX(y), StaticDimensions.PX(ValueW), StaticDimensions.PX(lineheight)), font, NGraphics.TextAlignment.Center, null, valuebrush);
				string rest = stat.Text.Trim();
				while (rest.Length > 0)
				{
					// The estimate scales the character count by column width over the full
					// measured width; 80 characters measuring 400 px in a 200 px column give 40.
					string line = GetSubstringToDraw(canvas, rest, textwidth, (int)(rest.Length * StaticDimensions.PX(textwidth) / canvas.MeasureText(rest, font).Width));
					if (line.Length == 0) // a single word wider than the column
						line = rest.Split(' ')[0];
					canvas.DrawText(line, new Rect(StaticDimensions.PX(MargineW), StaticDimensions.PX(y), StaticDimensions.PX(textwidth), StaticDimensions.PX(lineheight)), font, NGraphics.TextAlignment.Left, null, textbrush);
					// Trimming removes the space at the break, so the next line starts at a word.
					rest = rest.Substring(line.Length).Trim();
					y += lineheight;
				}
				// LineSpacing was added after the last text line, so subtracting it leaves exactly
				// RowSpacingDown below the text.
				y += RowSpacingDown - LineSpacing;
			}
			// With an empty Source, y stays 0 and the height falls back to 1.
			HeightRequest = Math.Max(1, y);
		}

		public string GetSubstringToDraw(ICanvas canvas, string text, double wlimit, int approximation)
		{
			string[] words = text.Split(' ');
			string textprev = "";
			string textnext = "";
			foreach (string word in words)
			{
				textprev = textnext + " ";
				textnext = textprev + word;
				// Words are added until the candidate exceeds the estimated length, and textprev
				// then holds the text without the last word.
				if (textnext.Length > approximation) break;
			}
			textprev = textprev.Trim();
			textnext = textnext.Trim();
			// The longer candidate is used only if it is non-empty and measures within the limit.
			// Otherwise textprev is returned, and it is empty when the first word alone passes the
			// estimate, which leaves the caller's fallback to take that word.
			if (canvas.MeasureText(textnext, font).Width <= StaticDimensions.PX(wlimit)&&textnext.Length>0)
				return textnext;
			else
				return textprev;
		}
	}
}
