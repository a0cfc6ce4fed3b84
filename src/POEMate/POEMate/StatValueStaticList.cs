using System;
using Xamarin.Forms;
using NControl.Abstractions;
using System.Collections.Generic;
using NGraphics;

using UIColor = Xamarin.Forms.Color;
using UIFont = Xamarin.Forms.NControl.Abstractions.NFont;
using FontModel = NGraphics.Font;
using PointF = NGraphics.Point;
using Xamarin.Forms.NControl.Abstractions;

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
				if (object.Equals(Source, value))
					return;
				SetValue(SourceProperty, value);
				OnPropertyChanged();
			}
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
				if (textnext.Length > approximation) break;
			}
			textprev = textprev.Trim();
			textnext = textnext.Trim();
			if (canvas.MeasureText(textnext, font).Width <= StaticDimensions.PX(wlimit)&&textnext.Length>0)
				return textnext;
			else
				return textprev;
		}
	}
}
