namespace bridavel
{
    using System;
    using System.Collections.ObjectModel;

    public class ShoppingListModel : ObservableCollection<TodoItem>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }

        public int CompareTo(ShoppingListModel obj)
        {
            string thisName = this.LongName;
            string objName = obj.LongName;

            // Uses culture-sensitive string comparison; a null LongName on this list, or a null
            // obj, throws.
            return thisName.CompareTo(objName);
        }
    }
}
