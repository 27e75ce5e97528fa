/*
 * Declares an Android Entry subclass that adds nothing yet and only runs the base Entry
 * constructor.
 */
using Xamarin.Forms;
using Android.Content;
using Android.Views.InputMethods;
using Android.Views;
using Android.Graphics;

namespace bridavel
{
    public class MyTagEntry : Entry
    {
        public MyTagEntry()
        {
        }
    }
}
