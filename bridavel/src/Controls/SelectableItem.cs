/*
 * Wraps any object with a selection flag and raises PropertyChanged only when that flag actually
 * changes, so bound lists can track selection without replacing the wrapped item.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using bridavel.Annotations;

namespace bridavel.Controls
{
    public class SelectableItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public object Item { get; }

        public SelectableItem(object item)
        {
            Item = item;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Equal values return early, so setting true twice raises the event once.
                if (value == isSelected) return;

                isSelected = value;
                // CallerMemberName makes the compiler pass "IsSelected" as the property name.
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
