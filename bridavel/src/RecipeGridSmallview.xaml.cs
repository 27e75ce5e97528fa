/*
 * Code-behind for a StackLayout whose contents come from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable InconsistentNaming

namespace bridavel
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RecipeGridSmallview : StackLayout
	{
		public RecipeGridSmallview()
		{
			// Builds the XAML-declared children; named elements are unset before this call.
			InitializeComponent();
		}
	}
}
