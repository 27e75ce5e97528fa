//Mono/Xamarin iOS forms "Next" and "Done" keyboard button behavior

using System;
using Xamarin.Forms;

namespace bridavel
{
	public class ExtendedEntry : Entry
	{
		public ExtendedEntry()
		{
			// This binds to the hiding Completed below, not Entry's, so InvokeCompleted must be
			// called for Goto to run.
			this.Completed += Goto;
		}

		public ExtendedEntry Next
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

        public void GetFocus()
        {
            this.Focus();
        }

        /// <summary>
        /// Moves focus to Next; when Next is null, nothing happens.
        /// </summary>
        void Goto(object sender, EventArgs e)
		{
			if (sender != null && ((ExtendedEntry)sender).Next != null)
				((ExtendedEntry)sender).Next.Focus();
		}
	}
}
