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
            string objName = this.LongName;
            string thisName = obj.LongName;

            return objName.CompareTo(thisName);
        }
    }
}
