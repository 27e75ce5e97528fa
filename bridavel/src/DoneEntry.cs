//Mono/Xamarin iOS forms "Next" and "Done" keyboard button behavior

using System;
using Xamarin.Forms;

namespace bridavel
{
    public class DoneEntry : Entry
    {
        public DoneEntry()
        {
            // Entry's own Completed (the keyboard's Next or Done) raises the hiding event declared below,
            // on which Goto moves the focus to Next.
            base.Completed += (sender, e) => InvokeCompleted();
            this.Completed += Goto;
        }

        public DoneEntry Next
        {
            get;
            set;
        }

        public new event EventHandler Completed;
        public void InvokeCompleted()
        {
            if (Completed != null)
                Completed(this, null);
        }

        /// <summary>
        /// InvokeCompleted passes this entry as sender; with no Next set, focus stays put.
        /// </summary>
        private void Goto(object sender, EventArgs e)
        {
            if (sender != null && ((DoneEntry)sender).Next != null)
                ((DoneEntry)sender).Next.Focus();
        }
    }
}
