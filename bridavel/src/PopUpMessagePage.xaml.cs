/*
 * Shows a text message in a popup page; callers set message, and the label is refreshed from it
 * each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;

namespace bridavel
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpMessagePage : Rg.Plugins.Popup.Pages.PopupPage
	{
		public string message { get; set; }
		public PopUpMessagePage()
		{
			InitializeComponent();
			MessageLabel.Text = message;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// This assignment is needed because an object initializer sets message only after the
			// constructor has run, so the assignment in the constructor still sees it unset.
			MessageLabel.Text = message;
		}
		protected override bool OnBackButtonPressed()
		{
			return base.OnBackButtonPressed();
		}
		protected override bool OnBackgroundClicked()
		{
			return base.OnBackgroundClicked();
		}
	}
}
