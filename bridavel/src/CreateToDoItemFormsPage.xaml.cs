using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using bridavel.Extras;
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateToDoItemFormsPage : PopupPage
    {
        /// <summary>
        /// Created once per page, so every save from this page reuses this same instance.
        /// </summary>
        readonly TodoItem model;
        bool pressedCancel;

        public CreateToDoItemFormsPage()
        {
            InitializeComponent();

            pressedCancel = false;
            model = new TodoItem
            {
                todoListId = DocId
            };

            entryDetails.ReturnType = ReturnType.Done;

            entryDetails.Completed += async (sender, e) =>
            {
                // Waits briefly so that a cancel tap arriving with the Completed event can set
                // pressedCancel before the checks below.
                await Task.Delay(200);
                if (pressedCancel)
                    return;

                // An empty entry neither saves nor closes the dialog; the add button has no such
                // check.
                if (entryDetails.Text.Length < 1)
                    return;

                model.UserId = CookSettings.UserId;
                model.Name = entryDetails.Text;
                TodoItemManager.DefaultManager.SaveTaskAsync(model);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            };
        }

        public int DocId { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            model.todoListId = DocId;
            // Clears the text each time the popup is shown and focuses the entry so typing can
            // start at once.
            entryDetails.Text = "";
            entryDetails.Focus();
        }

        public async void OnButtonCreateClicked(object sender, EventArgs args)
        {
            model.UserId = CookSettings.UserId;
            model.Name = entryDetails.Text;
            TodoItemManager.DefaultManager.SaveTaskAsync(model);

            // Only this path refreshes the shopping tab; the return-key path does not.
            App.myShoppingTab.refreshList();

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
        }

        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            pressedCancel = true;
            entryDetails.IsEnabled = false;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
