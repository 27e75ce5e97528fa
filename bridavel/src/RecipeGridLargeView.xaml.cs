/*
 * Code-behind for a StackLayout whose contents come from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecipeGridLargeView : StackLayout
    {
        public RecipeGridLargeView()
        {
            // Builds the XAML-declared children, which exist only after this call.
            InitializeComponent();
        }
    }
}
