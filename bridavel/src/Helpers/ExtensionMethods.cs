using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace bridavel.Helpers
{
    /// <summary>
    /// ObservableCollection<T> does not have Sort method.
    /// http://msdn.microsoft.com/en-us/library/bb352470.aspx is referring to IList that is not implemented in ObservableCollection.
    /// 
    /// This extension method extends the ObservableCollection<T> with Sort, using generic comparison.
    /// Sorting could be done by many properties of T and these can be packed into the Func<T> object.
    /// 
    /// </summary>
    /// <example>Usage: 
    /// var sortOC = new ObservableCollection<string>(oc.OrderBy(a => a))
    /// oc = sortOC;
    /// </example>

    public static class ExtensionMethods // Must be in a non generic static class
    {
        
        public static void Sort<T>(this ObservableCollection<T> collection, System.Comparison<T> comparison)
        {
            var sortableList = new System.Collections.Generic.List<T>(collection);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++)
            {
                int index = i;
                while (!EqualityComparer<T>.Default.Equals(collection[index], sortableList[i]))
                {
                    index++;
                }
                collection.Move(index, i);
            }
        } // Sort
    }
}
