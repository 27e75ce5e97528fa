using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using extendedControls = bridavel.Effects;

namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecipeGridLargeView : StackLayout
    {
        public RecipeGridLargeView()
        {
            InitializeComponent();
        }
    }
}
