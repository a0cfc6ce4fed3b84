/*
 * Lays out children as rows of label and value pairs: even indexes are labels in a left column,
 * and odd indexes are values in a right column of width ValueW. Row heights come from the
 * IMeasureTextHeight service, and the total height is pushed into HeightRequest. Adding or
 * removing children and child measure changes do not invalidate the layout.
 */
using Xamarin.Forms;

namespace POEMate
{
	class SelfLayoutGrid : Layout<View>
	{
		public double ValueW = StaticDimensions.BaseSquare;
		public double MargineW = StaticDimensions.LeftListTextMargine;
		IMeasureTextHeight measurer = DependencyService.Get<IMeasureTextHeight>();
		public SelfLayoutGrid()
		{
		}

		protected override bool ShouldInvalidateOnChildAdded(View child)
		{
			return false;
		}

		protected override bool ShouldInvalidateOnChildRemoved(View child)
		{
			return false;
		}

		protected override void OnChildMeasureInvalidated()
		{

		}

		public void LayoutAllChildern(double width)
		{
			double value_pos = width - 1 - ValueW;
			double current_height = 0;

			// Children must come in pairs; the loop reads Children[i+1] and casts both views to
			// LabelX.
			for (int i = 0; i < Children.Count; i += 2)
			{
				var w1 = value_pos;
				var w2 = ValueW;
				// A value reading "0" hides the value column. For example, width 300 and ValueW 50
				// give a label width of 249, or 300 with a zero-width value.
				if(((LabelX)Children[i+1]).Text=="0")
				{
					w1 += w2 + 1;
					w2 = 0;
				}
				double row_height = measurer.GetHeight(((Label)Children[i]).Text, w1-((LabelX)Children[i]).LeftMargine*2);
				Rectangle label_box = new Rectangle(0, current_height, w1, row_height);
				Rectangle value_box = new Rectangle(w1+1, current_height, w2, row_height);
				Children[i].Layout(label_box);
				Children[i+1].Layout(value_box);
				current_height += row_height + 1;
			}

			// Rows are separated by 1 unit, so the trailing gap is dropped from the height.
			if (Height != current_height-1)
				HeightRequest = current_height-1;
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			LayoutAllChildern(width);
		}
	}

}
