/*
 * Draws a four-tab title header for a recipe carousel. Each grid column holds a title label with a
 * transparent tap box over it, and tapping a box sets Position. Setting Position, by tap or by
 * binding, runs Init before the new value is stored. Init greys every title, turns the chosen one
 * black and animates the BoxView passed to the constructor under that title. lastPos remembers the
 * last placement, so a label size change or drawIndicator can redo it once the labels have real
 * bounds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace bridavel
{
	public class RecipeCarouselIndicators : Grid
	{
		private readonly StackLayout _indicators;
		/// <summary>
		/// TwoWay, so a tap that sets Position is pushed back to any bound source. The callback is
		/// propertyChanging, so Init gets the new value before it is stored.
		/// </summary>
		public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(int), typeof(RecipeCarouselIndicators), 0, BindingMode.TwoWay, propertyChanging: PositionChanging);
		/// <summary>
		/// Replacing ItemsSource resets the highlight to the first title through ItemsChanged, but
		/// Position keeps its old value.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(RecipeCarouselIndicators), Enumerable.Empty<object>(), propertyChanged: ItemsChanged);
		public static readonly BindableProperty SelectedIndicatorProperty = BindableProperty.Create("SelectedIndicator", typeof(string), typeof(RecipeCarouselIndicators), "");
		public static readonly BindableProperty UnselectedIndicatorProperty = BindableProperty.Create("UnselectedIndicator", typeof(string), typeof(RecipeCarouselIndicators), "");
		public static readonly BindableProperty IndicatorWidthProperty = BindableProperty.Create("IndicatorWidth", typeof(double), typeof(RecipeCarouselIndicators), 0.0);
		public static readonly BindableProperty IndicatorHeightProperty = BindableProperty.Create("IndicatorHeight", typeof(double), typeof(RecipeCarouselIndicators), 0.0);
		/// <summary>
		/// Last position given to Init, reused whenever the indicator must be placed again without
		/// a new Position.
		/// </summary>
		private int lastPos;

		private readonly string[] titles;
		private readonly Label introLabel;
		private readonly Label obtetixntsLabel;
		private readonly Label methodLabel;
		private readonly Label tipsLabel;
		private readonly BoxView positionIndicator;
		public enum State { Selected = 0, Unselected = 1 };

		/// <summary>
		/// passedTitles needs at least four entries, since BuildLabel reads indexes 0 to 3. The
		/// indicator is only moved here, never added, so the caller must place it in a layout of
		/// its own.
		/// </summary>
		public RecipeCarouselIndicators(string[] passedTitles, BoxView indicator)
		{
			_indicators = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
			this.HorizontalOptions = LayoutOptions.CenterAndExpand;
			// One row 25 high and four equal star columns, so each title gets a quarter of the
			// width.
			this.RowDefinitions.Add(new RowDefinition{ Height = 25 });
			this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
			this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
			this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
			this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
			titles = passedTitles;
			introLabel = BuildLabel(State.Selected, 0);
			obtetixntsLabel = BuildLabel(State.Unselected, 1);
			methodLabel = BuildLabel(State.Unselected, 2);
			tipsLabel = BuildLabel(State.Unselected, 3);
			this.Children.Add(introLabel, 0, 0);
			this.Children.Add(obtetixntsLabel, 1, 0);
			this.Children.Add(methodLabel, 2, 0);
			this.Children.Add(tipsLabel, 3, 0);
			// The transparent boxes are added after the labels in the same cells, so they sit on
			// top and catch taps across the whole cell rather than only on the text.
			BoxView intro = new BoxView { Color = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
			intro.GestureRecognizers.Add(new TapGestureRecognizer{ Command = new Command(() => { Position = 0;})});
			this.Children.Add(intro, 0, 0);
			BoxView obtetixnts = new BoxView { Color = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
			obtetixnts.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Position = 1; }) });
			this.Children.Add(obtetixnts, 1, 0);
			BoxView method = new BoxView { Color = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
			method.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Position = 2; }) });
			this.Children.Add(method, 2, 0);
			BoxView tips = new BoxView { Color = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
			tips.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Position = 3; }) });
			this.Children.Add(tips, 3, 0);
			positionIndicator = indicator;
			// This runs before layout, so label X and Width may not be real yet; the fallbacks in
			// Init and the SizeChanged redraw cover that case.
			Init(0);
			// Only the second label is watched, and any change in its size redraws at lastPos.
			obtetixntsLabel.SizeChanged += TitleLabel_SizeChanged;
		}

		public string SelectedIndicator
		{
			get { return (string)GetValue(SelectedIndicatorProperty); }
			set { SetValue(SelectedIndicatorProperty, value); }
		}

		public string UnselectedIndicator
		{
			get { return (string)GetValue(UnselectedIndicatorProperty); }
			set { SetValue(UnselectedIndicatorProperty, value); }
		}

		public double IndicatorWidth
		{
			get { return (double)GetValue(IndicatorWidthProperty); }
			set { SetValue(IndicatorWidthProperty, value); }
		}

		public double IndicatorHeight
		{
			get { return (double)GetValue(IndicatorHeightProperty); }
			set { SetValue(IndicatorHeightProperty, value); }
		}


		public int Position
		{
			get { return (int)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		void TitleLabel_SizeChanged(object sender, System.EventArgs e)
		{
			Init(lastPos);
		}

		private void Clear()
		{
			_indicators.Children.Clear();
		}

		/// <summary>
		/// Any position other than 0, 1 or 2, negatives included, selects the fourth title.
		/// </summary>
		private void Init(int position)
		{
			introLabel.TextColor = Color.Gray;
			obtetixntsLabel.TextColor = Color.Gray;
			methodLabel.TextColor = Color.Gray;
			tipsLabel.TextColor = Color.Gray;
			lastPos = position;
			double xcoord;
			double width;
			if (position == 0)
			{
				introLabel.TextColor = Color.Black;
				xcoord = introLabel.X;
				width = introLabel.Width + 10;
			}
			else if (position == 1)
			{
				obtetixntsLabel.TextColor = Color.Black;
				xcoord = obtetixntsLabel.X;
				width = obtetixntsLabel.Width + 10;
			}
			else if (position == 2)
			{
				methodLabel.TextColor = Color.Black;
				xcoord = methodLabel.X;
				width = methodLabel.Width + 10;
			}
			else
			{
				tipsLabel.TextColor = Color.Black;
				xcoord = tipsLabel.X;
				width = tipsLabel.Width + 10;
			}
			// Guards for a label without usable bounds: a width under 5 becomes 20, and an X under
			// 6 becomes 6, so the bar starts at 1. Example: a label at X 100.7 with Width 60 gives
			// a 300 ms move to x 95, width 70, height 8, because the int casts drop the fractions.
			if (width < 5)
				width = 20;
			if (xcoord - 5 < 1)
				xcoord = 6;
			Rectangle target = new Rectangle((int)xcoord - 5, 0, (int)width, 8);
			positionIndicator.LayoutTo(target, 300);
		}

		/// <summary>
		/// Lets callers redo the placement at lastPos without changing Position.
		/// </summary>
		public void drawIndicator()
		{
			Init(lastPos);
		}

		/// <summary>
		/// Font size drops from 18 to 14 when the main page is narrower than a per-platform limit:
		/// 330 on iOS, 400 on Android and 660 elsewhere. Application.Current.MainPage must already
		/// exist when the labels are built.
		/// </summary>
		private Label BuildLabel(State state, int position)
		{
			string fontfamily = "Roboto-Light";
			int xwide = 660;
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					fontfamily = "Roboto-Light";
					xwide = 330;
					break;
				case Device.Android:
					fontfamily = "Roboto-Light.ttf#Roboto-Light";
					xwide = 400;
					break;
			}
			// ClassId keeps the starting state name, and Init never updates it.
			Label nLabel = new Label { ClassId = state.ToString(), Text = titles[position], FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center };
			nLabel.FontFamily = fontfamily;
			if (Application.Current.MainPage.Width < xwide)
				nLabel.FontSize = 14;
			switch (state)
			{
				case State.Selected:
					nLabel.TextColor = Color.Black;
					break;
				case State.Unselected:
					nLabel.TextColor = Color.Gray;
					break;
				// Only reachable for an integer cast to State outside its two defined values.
				default:
					throw new System.Exception("Invalid state selected");
			}
			return nLabel;
		}

		private static void PositionChanging(BindableObject bindable, object oldValue, object newValue)
		{
			var bindableIndicator = bindable as RecipeCarouselIndicators;
			// Casts the bindable and hands the incoming value to Init, so the bar moves to the new
			// position.
			bindableIndicator.Init(System.Convert.ToInt32(newValue));
		}

		private static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var bindableIndicator = bindable as RecipeCarouselIndicators;
			// Empties _indicators, then puts the highlight back on the first title.
			bindableIndicator.Clear();
			bindableIndicator.Init(0);
		}
	}
}
