/*
 * Edits the name of one shopping-list item in a popup. OnAppearing loads the item for DocId and
 * puts its name in the entry. Update or the entry's Done key runs saveItem, which stores the
 * edited item under the current user, refreshes the shopping tab and closes all popups. Cancel
 * sets pressedCancel so that any pending save exits early.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class EditToDoItemsFormsPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private TodoItem model;
        public string DocId { get; set; }

        /// <summary>
        /// Once set to true it is never reset, so this page instance can no longer save.
        /// </summary>
        private bool pressedCancel;

        public EditToDoItemsFormsPage()
        {
            InitializeComponent();

            this.pressedCancel = false;
        }

        protected override void OnAppearing()
        {
            // DocId must be assigned before the popup appears, and getItem must return an item
            // because model.Name is read below.
            model = TodoItemManager.DefaultManager.getItem(DocId);
            BindingContext = model;

            base.OnAppearing();

            entryDetails.ReturnType = ReturnType.Done;
            entryDetails.Completed += async (s, e) => await saveItem(s, e);
            entryDetails.Text = model.Name;

            entryDetails.Focus();
        }

        private async Task saveItem(object sender, EventArgs args)
        {
            // This is a workaround to an odd focus issue in UWP
            await Task.Delay(200);

            // The delay gives a Cancel click time to set the flag, and then the save is dropped.
            if (this.pressedCancel)
                return;

            model.UserId = Extras.CookSettings.UserId;
            model.Name = entryDetails.Text;

            TodoItemManager.DefaultManager.SaveTaskAsync(model);
            App.myShoppingTab.refreshList();

            // PopAllAsync closes every open popup, not only this one.
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnButtonClicked(object sender, EventArgs args)
        {
            await saveItem(sender, args);
        }

        public async void OnButtonNavigateClicked(object sender, EventArgs args)
        {
            // This is set before closing, so a saveItem call that is still waiting sees it after
            // its delay.
            this.pressedCancel = true;
            entryDetails.IsEnabled = false;
            await PopupNavigation.Instance.PopAllAsync();
        }

        // Method for animation child in PopupPage
        // Invoced after custom animation end
        protected override async Task OnAppearingAnimationEndAsync()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // Return false if you don't want to close this popup page when a back button is pressed
            return false;
        }

        // Invoced when background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
