//Mono/Xamarin iOS forms "Next" and "Done" keyboard button behavior

using System;
using Xamarin.Forms;

namespace bridavel
{
    public class DoneEntry : Entry
    {
        public DoneEntry()
        {
            // Inside this class the name resolves to the hiding event declared below, not Entry's
            // own Completed, so Goto runs only when InvokeCompleted raises it.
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
