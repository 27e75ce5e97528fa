/*
 * The check box of a shopping list row: it shows the item's Done (bound two-way through Checked)
 * and leaves the tap to the row around it, whose command ticks the item and saves it.
 */
namespace bridavel
{
    public class ListCheckBox : CheckBox
    {
        public ListCheckBox()
        {
            GestureRecognizers.Clear();
            InputTransparent = true;
        }
    }
}
