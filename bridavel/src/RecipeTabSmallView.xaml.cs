/*
 * Grid-based view whose children come from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    public partial class RecipeTabSmallView : Grid
    {
        public RecipeTabSmallView()
        {
            // Must run first; it creates the XAML-declared children.
            InitializeComponent();
        }
    }
}
