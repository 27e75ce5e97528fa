/*
 * Shows a popup where the user picks recipe tags as a filter, and reports the choice back through
 * MessagingCenter. Create builds the page and then runs Initialize. Initialize first marks the
 * tags passed in as enabled in the tag list and sets the recipe count label, then builds a
 * checkbox grid whose boxes start from those flags. Each checkbox change rebuilds currentTags from
 * the boxes and refreshes the count, using gridModel for a filtered count or App.numRecipesTotal
 * when nothing is checked. Apply sends currentTags under the message "Hi" and closes all popups,
 * asking for confirmation first when the count is zero.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using bridavel.Recipes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickFilter : PopupPage
	{
		/// <summary>
		/// Holds one checkbox per workingList entry in the same order, because makeGrid walks
		/// workingList. UpdateListAndCounts relies on this to pair index i of both lists.
		/// </summary>
		private readonly List<CheckBox> allCheckBox;
		/// <summary>
		/// The selected tag values. Replaced with a new array on each checkbox change and sent on
		/// Apply.
		/// </summary>
		private string[] currentTags { get; set; }
		private readonly RecipeGridViewModel gridModel;
		private readonly List<NewMasterTag> workingList;

		public PickFilter(string[] tags)
		{
			InitializeComponent();
			currentTags = tags;
			allCheckBox = new List<CheckBox>();
			gridModel = new RecipeGridViewModel();
			workingList = FrontPageDataSource.GetTagList(false, false);

		}

		/// <summary>
		/// Use this rather than the constructor alone, which leaves the count label unset and adds
		/// no grid or Apply button.
		/// </summary>
		public static async Task<PickFilter> Create(string[] tags)
		{
			var myClass = new PickFilter(tags);

			await myClass.Initialize();
			return myClass;
		}


		private async Task Initialize()
		{
			// Must run before makeGrid, since makeCheckBox reads each tag's tagEnabled flag, set
			// here, to choose the box's starting state.
			setInitalListAndCounts();
			makeGrid();

			await Task.Delay(1);

		}

		private void makeGrid()
		{
			Grid grid = new Grid
			{
				RowSpacing = 3,
				ColumnSpacing = 1
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

			int count = 0;
			int rows = 0;
			foreach (var item in workingList)
			{
				grid.Children.Add(makeCheckBox(item), count, rows);
				count++;
				grid.Children.Add(makeLabel(item), count, rows);
				count++;
				// Each tag uses two columns, checkbox then label, so a row holds two tags. With
				// five tags, rows 0 and 1 hold two each and row 2 holds one.
				if (count == 4)
				{
					count = 0;
					rows++;
				}
			}
			ExtendedIconButton btn_ok = new ExtendedIconButton
			{
				TextColor = Color.White,
				FontSize = 16,
				ExtraText = "  Apply Filter",
				ExtraIcon = "fas-filter",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.FromHex("EF6C00")

			};

			EventHandler handler = (sender, e) =>
			{
				OnButtonApplyClicked(sender, e);
			};
			btn_ok.Clicked += handler;


			mainGrid.Children.Add(btn_ok);

			mainGrid.Children.Add(grid);

		}

		private CheckBox makeCheckBox(NewMasterTag item)
		{
			CheckBox check = new CheckBox
			{
				WidthRequest = 40,
				BackgroundColor = Color.White,
				HeightRequest = 40,
				Checked = item.tagEnabled,
			};

			allCheckBox.Add(check);

			PropertyChangedEventHandler handler = (sender, e) =>
			{
				// Only a change to the Checked property triggers a recount. Other property changes
				// on the box are ignored.
				if (e.PropertyName.Equals("Checked"))
				{
					UpdateListAndCounts();
				}
			};
			check.PropertyChanged += handler;

			return check;
		}



		private Label makeLabel(NewMasterTag item)
		{
			Label lbl = new Label
			{
				Text = item.DisplayName,
				TextColor = Color.Black,
				FontSize = 16,
				VerticalTextAlignment = TextAlignment.Center,
			};

			return lbl;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

		}

		private void setInitalListAndCounts()
		{
			// A null or empty tag array means no filter, so the label shows the total count and no
			// tag is marked enabled.
			if (currentTags == null || currentTags.Length == 0)
			{
				int totalcount = App.numRecipesTotal();
				totalRecipes.Text = "All recipes selected : " + totalcount;
				return;
			}
			else
			{
				gridModel.getList(currentTags, false);
			}
			totalRecipes.Text = "Total Filtered Recipes : " + gridModel.list.Count;

			foreach (string s in currentTags)
			{
				foreach (var item in workingList)
				{
					// Matching is exact string equality against each tag's Tags value, so a tag
					// string with no match enables nothing.
					if (item.Tags.Equals(s))
					{
						item.tagEnabled = true;
					}
				}
			}

		}

		private int UpdateListAndCounts()
		{
			bool hasAnySelectedTags = false;
			List<string> selectedTags = new List<string>();
			int count = 0;
			foreach (var item in workingList)
			{

				if (allCheckBox[count].Checked)
				{
					selectedTags.Add(item.Tags);
					hasAnySelectedTags = true;
				}
				count++;
			}

			string[] current = selectedTags.ToArray();
			// currentTags is replaced even when nothing is checked, so Apply then sends an empty
			// array.
			currentTags = current;
			// With nothing checked, the returned count is the total recipe count, so Apply's zero
			// warning then depends on the total rather than on a filtered list.
			if (!hasAnySelectedTags)
			{
				int totalcount = App.numRecipesTotal();
				totalRecipes.Text = "All recipes selected : " + totalcount;
				return totalcount;
			}

			gridModel.getList(current, false);
			totalRecipes.Text = "Total Filtered Recipes : " + gridModel.list.Count;
			return gridModel.list.Count;

		}

		public async void OnButtonCreateClicked(object sender, EventArgs args)
		{
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
		}

		public async void OnButtonApplyClicked(object sender, EventArgs args)
		{
			// Recomputes from the checkboxes before sending, so currentTags matches the boxes at
			// the moment of the click.
			if(UpdateListAndCounts()==0)
			{
				// DisplayAlert returns true for Ok. On Cancel, nothing is sent and the popup stays
				// open with the current selection.
				bool answer = await DisplayAlert("Are You Sure?", "The filter combination you have selected comes to zero recipes", "Ok", "Cancel");
				if(answer)
				{
					MessagingCenter.Send<PickFilter, string[]>(this, "Hi", currentTags);
					await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
				}
			}
			else
			{
				MessagingCenter.Send<PickFilter, string[]>(this, "Hi", currentTags);
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
			}
		}

		public async void OnButtonCancelClicked(object sender, EventArgs args)
		{
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
		}

		// ### Overrided methods which can prevent closing a popup page ###

		// Invoked when a hardware back button is pressed
		protected override bool OnBackButtonPressed()
		{
			// Return true if you don't want to close this popup page when a back button is pressed
			return false;
		}

		// Invoked when background is clicked
		protected override bool OnBackgroundClicked()
		{
			// Return false if you don't want to close this popup page when a background of the popup page is clicked
			return false;
		}
	}
}
