using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace bridavel
{
    /// <summary>
    /// Shopping list row selector: every row, item or recipe divider, is a TodoListContent.
    /// </summary>
    public class TodoListContentSelector : FlowTemplateSelector
    {
        readonly DataTemplate _contentTemplate = new DataTemplate(typeof(TodoListContent));

        protected override DataTemplate OnSelectTemplate(object item, int columnIndex, BindableObject container)
        {
            return _contentTemplate;
        }
    }
}
