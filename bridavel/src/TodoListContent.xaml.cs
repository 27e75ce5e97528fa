/*
 * StackLayout whose children come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TodoListContent : StackLayout
    {
       
        public TodoListContent()
        {
            // Without this call the XAML-declared children are never created.
            InitializeComponent();
        }
    }
}
