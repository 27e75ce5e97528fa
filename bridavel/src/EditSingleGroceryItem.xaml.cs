/*
 * Edits one shopping-list item chosen by DocId. OnAppearing loads it into the shared model and
 * fills the form. Both the Done key and the Update button run saveItem, which stops if Cancel set
 * pressedCancel, parses the amount, writes it to model, saves, refreshes and closes. DocId must be
 * set before the page appears.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using bridavel.Extras;
using Acr.UserDialogs;

namespace bridavel
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditSingleGroceryItem : PopupPage
	{
		/// <summary>
		/// Stays null until OnAppearing loads it, and saveItem relies on that load.
		/// </summary>
		TodoItem model = null;
		private bool pressedCancel;

		public EditSingleGroceryItem()
		{
			InitializeComponent();
			this.pressedCancel = false;
		}
		public String DocId
		{
			get;
			set;
		}
		protected override void OnAppearing()
		{
			model = TodoItemManager.DefaultManager.getItem(DocId);
			servingType.Text = model.ServingType;
			entryDetails.Text = model.obtetixntAmount.ToString();
			obtetixntName.Text = model.obtetixntName;
			this.BindingContext = model;
			base.OnAppearing();
			entryDetails.ReturnType = ReturnType.Done;
			entryDetails.Completed += async (s, e) => { await saveItem(s, e); };
			entryDetails.Focus();
		}
		private async Task saveItem(object sender, EventArgs args)
		{
			// The pause gives a Cancel tap that arrives in the meantime time to set pressedCancel,
			// so the check below skips the save.
			await Task.Delay(200);
			if (this.pressedCancel) return;
			Double amount;
			if(!Double.TryParse(entryDetails.Text, out amount)) {
				var error = "The value entered is not a valid number.";
				await this.DisplayAlert(AppResources.Error_Message,error,AppResources.OK);
				return;
			}
			model.UserId = CookSettings.UserId;
			model.obtetixntAmount = amount;
			// Only a positive amount appears in the text, so zero or a negative amount leaves just
			// the obtetixnt name.
			if (model.obtetixntAmount > 0)
			{
				// "{0:0.#}" drops a trailing zero, so 2 gives "2 tbsp sugar" and 1.5 gives "1.5
				// tbsp sugar".
				model.Name = String.Format("{0:0.#} ", model.obtetixntAmount) + servingType.Text + " " + obtetixntName.Text;
			}
			else
			{
				model.Name = obtetixntName.Text;
			}
			TodoItemManager.DefaultManager.SaveTaskAsync(model);
			App.myShoppingTab.refreshList();
			await PopupNavigation.Instance.PopAllAsync(true);
		}

		public async void OnButtonClicked(object sender, EventArgs args)
		{
			await saveItem(sender, args);
		}
		public async void OnButtonNavigateClicked(object sender, EventArgs args)
		{
			this.pressedCancel = true;
			// Disabling the entry stops further edits while the popup closes.
			entryDetails.IsEnabled = false;
			await PopupNavigation.Instance.PopAllAsync(true);
		}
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
        protected override async Task OnAppearingAnimationEndAsync()
        {
        }
    }
}
