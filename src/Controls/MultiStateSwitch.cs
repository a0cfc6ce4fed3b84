/*
 * Segmented selector built from a grid of tappable labels, one per string in Items, spread over
 * Rows rows. Setting Items rebuilds the grid; a tap goes through Switch_Clicked, which sets
 * SelectedIndex, whose change callback repaints colors via SetSwitchIndex and raises
 * SelectedIndexChanged. The Buttons list keeps an extra label at index 0 that is never added to
 * the grid, so item k sits at index k+1 and SelectedIndex 0 means no item is selected. Rows must
 * be set before Items, since the layout is computed only when Items changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace POEMate
{
	public class MultiStateSwitch : ContentView
	{
		public MultiStateSwitch()
		{
			tapGestureRecognizer.Tapped += Switch_Clicked;
			// With one-unit spacing and padding, the grid's grey background shows through the gaps
			// as divider lines between the labels.
			grid.RowSpacing = 1;
			grid.ColumnSpacing = 1;
			grid.Padding = new Thickness(0, 1, 0, 1);
			grid.BackgroundColor = Color.FromHex("#95999C");
			Buttons.Add(new LabelX());
			Content = grid;
		}

		public static readonly BindableProperty RowsProperty =
			BindableProperty.Create(nameof(Rows), typeof(int), typeof(MultiStateSwitch), 1, BindingMode.OneWay);

		public int Rows
		{
			get { return (int)GetValue(RowsProperty); }
			set
			{
				if (Rows == value) return;
				SetValue(RowsProperty, value);
				// Columns is derived from Rows, so listeners are told it changed as well.
				OnPropertyChanged(nameof(Columns));
				OnPropertyChanged(nameof(Rows));
			}
		}

		private int ButtonsCount = 0;
		public int Columns
		{
			// Rounded up so every item fits: 5 items over 2 rows gives ceil(2.5) = 3 columns,
			// filled as 3 labels in the first row and 2 in the second.
			get { return (int)Math.Ceiling((decimal)ButtonsCount / Rows); }
		}

		public static readonly BindableProperty ItemsProperty =
			BindableProperty.Create(nameof(Items), typeof(List<string>), typeof(MultiStateSwitch), new List<string>(), BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) =>
			{
				var control = (MultiStateSwitch)bindable;
				var items = (List<string>)newvalue;
				control.grid.Children.Clear();
				control.Buttons.Clear();
				// Re-adds the index-0 placeholder after clearing, keeping item positions offset by
				// one.
				control.Buttons.Add(new LabelX());
				var FullListIndex = 0;
				control.ButtonsCount = items.Count;
				for (int j = 0; j < control.Rows; j++)
				{
					var ColumnIndex = 0;
					// Fills each row with up to Columns labels and stops once every item is
					// placed; all labels share one tap recognizer, so Switch_Clicked identifies
					// the tapped label by its sender.
					while (FullListIndex < items.Count && ColumnIndex < control.Columns)
					{
						var button = new LabelX()
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							GestureRecognizers = { control.tapGestureRecognizer },
							FontSize = 13,
							TextColor = DeselectedTextColor,
							BackgroundColor = DeselectedBackgroundColor,
							FontFamilyX = StaticDimensions.ListFontName,
							Text = items[FullListIndex++]
						};
						control.Buttons.Add(button);
						control.grid.Children.Add(button, ColumnIndex++, j);
					}
				}
			});
		public List<string> Items
		{
			get { return (List<string>)GetValue(ItemsProperty); }
			set
			{
				if (Object.Equals(Items, value)) return;
				SetValue(ItemsProperty, value);
				OnPropertyChanged(nameof(Items));
			}
		}

		public static readonly BindableProperty StyleProperty =
			BindableProperty.Create(nameof(Style), typeof(Style), typeof(MultiStateSwitch), new Style(typeof(Label)), BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
			{
				var control = (MultiStateSwitch)bindable;

				for (int i = 0; i < control.Buttons.Count; i++)
				{
					// The label at SelectedIndex keeps its current style.
					if (i != control.SelectedIndex) control.Buttons[i].Style = (Style)newvalue;
				}
			});
		public Style Style
		{
			get { return (Style)GetValue(StyleProperty); }
			set
			{
				if (Object.Equals(Style, value)) return;
				SetValue(StyleProperty, value);
				OnPropertyChanged(nameof(Style));
			}
		}

		public static readonly BindableProperty SelectedButtonStyleProperty =
			BindableProperty.Create(nameof(SelectedButtonStyle), typeof(Style), typeof(MultiStateSwitch), new Style(typeof(Label)), BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
			{
				var control = (MultiStateSwitch)bindable;
			});
		public Style SelectedButtonStyle
		{
			get { return (Style)GetValue(SelectedButtonStyleProperty); }
			set
			{
				if (Object.Equals(SelectedButtonStyle, value)) return;
				SetValue(SelectedButtonStyleProperty, value);
				OnPropertyChanged(nameof(SelectedButtonStyle));
			}
		}

		private static Color DeselectedTextColor = Color.FromHex("919496");
		private static Color DeselectedBackgroundColor = Color.FromHex("232D34");
		private static Color SelectedTextColor = Color.FromHex("EAEAEA");
		private static Color SelectedBackgroundColor = Color.FromHex("20786A");
		public event EventHandler<int> SelectedIndexChanged;
		public static readonly BindableProperty SelectedIndexProperty =
			BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(MultiStateSwitch), 0, BindingMode.TwoWay,
									propertyChanged: (bindable, oldvalue, newvalue) =>
									{
										var control = (MultiStateSwitch)bindable;
										control.SetSwitchIndex((int)newvalue);
										// Raised after repainting, so handlers run with the colors
										// already updated.
										control.SelectedIndexChanged?.Invoke(bindable, (int)newvalue);
									});
		public int SelectedIndex
		{
			get { return (int)GetValue(SelectedIndexProperty); }
			set
			{
				if (SelectedIndex == value) return;
				SetValue(SelectedIndexProperty, value);
				OnPropertyChanged(nameof(SelectedIndex));
			}
		}
		/// <summary>
		/// Paints every label except index with the deselected colors and that one with the
		/// selected colors; index must lie within Buttons, which holds one more entry than Items.
		/// </summary>
		public void SetSwitchIndex(int index)
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				if (i != index)
				{
					Buttons[i].TextColor = DeselectedTextColor;
					Buttons[i].BackgroundColor = DeselectedBackgroundColor;
				}
			}
			Buttons[index].TextColor = SelectedTextColor;
			Buttons[index].BackgroundColor = SelectedBackgroundColor;
		}

		private List<LabelX> Buttons = new List<LabelX>();
		private Grid grid = new Grid();
		private TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

		private void Switch_Clicked(Object sender, EventArgs e)
		{
			LabelX button = (LabelX)sender;
			for (int i = 0; i < Buttons.Count; i++)
			{
				if (Buttons[i] == button)
				{
					// Tapping the selected label again clears the selection by returning to index
					// 0.
					if (i == SelectedIndex) SelectedIndex = 0;
					else SelectedIndex = i;
					return;
				}
			}
			// A sender not found in Buttons also resets the selection to 0.
			SelectedIndex = 0;
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			base.LayoutChildren(x, y, width, height);
		}
	}
}
