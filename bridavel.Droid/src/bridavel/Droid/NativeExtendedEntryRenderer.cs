/*
 * Android renderer for ExtendedEntry that shows a clear_x_fat icon in the right drawable slot
 * while the box has text, and empties the box when that icon is tapped. It maps the entry's
 * ReturnType onto the keyboard action key and its label. On that key it hides the keyboard and
 * unfocuses the entry, except for Next, and then raises Completed. Text changes, focus changes and
 * touches all go through manageClearButton or removeClearButton, which rewrite only the right
 * compound drawable. OnElementChanged must run first, because it sets thisEntryText and imgX,
 * which every handler uses.
 */
using System;

using bridavel;
using bridavel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;

[assembly: ExportRenderer(typeof(ExtendedEntry), typeof(NativeExtendedEntryRenderer))]
namespace bridavel.Droid
{
    public class NativeExtendedEntryRenderer : EntryRenderer, global::Android.Views.View.IOnTouchListener
    {
        const string viewMode = "editing";
        const string viewSide = "right";

        Drawable imgX;
        EditText thisEntryText;
        public string defaultValue;
        private ExtendedEntry base_entry;
        Context myContext;

        public NativeExtendedEntryRenderer(Context context) : base(context)
        {
            myContext = context;
            defaultValue = "";
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The cast requires the renderer to be attached only to ExtendedEntry elements; any
            // other Entry type throws InvalidCastException here.
            base_entry = (ExtendedEntry)Element;
            imgX = global::Android.Support.V4.Content.ContextCompat.GetDrawable(myContext, Resource.Drawable.clear_x_fat);

            // Kept in a field so the touch, focus and clear-button helpers can reach the native
            // EditText.
            thisEntryText = Control;
            Control.SetSelection(Control.Text.Length);

            if (Control != null && base_entry != null)
            {
                // Tints the underline background black; SrcAtop keeps the drawable's shape and
                // replaces only its colour.
                Control.Background.SetColorFilter(Android.Graphics.Color.Black, PorterDuff.Mode.SrcAtop);

                /// Manage the onFocusChange
                Control.FocusChange += OnFocusChange;

                /// Manage the adition of returnType as isDone, isNext, isSearch, isSend or isGo.
                SetReturnType(base_entry);

                /// Add a custom listener when a keyboard button is pressed.
                Control.EditorAction += (object sender, TextView.EditorActionEventArgs args) =>
                {
                    // Next leaves the keyboard open so focus can move on; every other action hides
                    // the keyboard and unfocuses, and any failure there is swallowed.
                    if (base_entry.ReturnType != ReturnType.Next)
                    {
                        try
                        {
                            ((InputMethodManager)myContext.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(thisEntryText.WindowToken, 0);
                            base_entry.Unfocus();
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                    // Completed is raised for every action key, Next included.
                    base_entry.InvokeCompleted();
                };

                /// Check for any text change on entry
                Control.TextChanged += OnTextChanged;
                Control.SetOnTouchListener(this);
            }

            // Sets the initial icon state from the text already present.
            manageClearButton();
        }

        public bool OnTouch(global::Android.Views.View v, MotionEvent e)
        {
            // Index 2 is the right-hand drawable; while no icon is shown, touches pass through
            // unchanged.
            if (thisEntryText.GetCompoundDrawables()[2] == null)
                return false;

            // Acts only when the finger lifts, so pressing on the icon alone does not clear the
            // text.
            if (e.Action != MotionEventActions.Up)
                return false;


            // The hit area starts one icon width inside the right padding. Example: width 600,
            // padding 20 and icon 48 clear the text for any x above 532.
            if (e.GetX() > thisEntryText.Width - thisEntryText.PaddingRight - imgX.IntrinsicWidth)
            {
                // Assigning Text raises TextChanged, which already calls manageClearButton, so the
                // next call repeats that update.
                thisEntryText.Text = string.Empty;
                manageClearButton();
            }

            // Returns false so the EditText still handles the touch itself, for example placing
            // the cursor or taking focus.
            return false;
        }

        void OnTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            manageClearButton();
        }

        void OnFocusChange(object sender, FocusChangeEventArgs focusChangeEventArgs)
        {
            if (focusChangeEventArgs.HasFocus)
            {
                manageClearButton();
                // Moves the cursor to the end of the text whenever focus arrives.
                thisEntryText.SetSelection(thisEntryText.Text.Length);
            }
            else
            {
                // The icon is hidden while the box is unfocused, even if text remains.
                removeClearButton();
            }
        }

        void manageClearButton()
        {

            /// If there is no text, the button will be hidden.
            if (thisEntryText.Text.Equals(""))
            {
                removeClearButton();
                return;
            }

            addClearButton();
        }

        void addClearButton()
        {
            Drawable[] drawables;
            // Reads all four drawables (left, top, right, bottom) so that only the right slot is
            // replaced.
            drawables = thisEntryText.GetCompoundDrawables();
            thisEntryText.SetCompoundDrawablesWithIntrinsicBounds(drawables[0], drawables[1], imgX, drawables[3]);
        }

        void removeClearButton()
        {
            Drawable[] drawables;
            drawables = thisEntryText.GetCompoundDrawables();
            // Null in the right slot removes the icon; the other three slots are put back
            // unchanged.
            thisEntryText.SetCompoundDrawablesWithIntrinsicBounds(drawables[0], drawables[1], null, drawables[3]);
        }

        void SetReturnType(ExtendedEntry entry)
        {
            // Any ReturnType not listed here falls through to the Done key.
            switch (entry.ReturnType)
            {
                case ReturnType.Go:
                    Control.ImeOptions = ImeAction.Go;
                    Control.SetImeActionLabel("Go", ImeAction.Go);
                    break;
                case ReturnType.Next:
                    Control.ImeOptions = ImeAction.Next;
                    Control.SetImeActionLabel("Next", ImeAction.Next);
                    break;
                case ReturnType.Send:
                    Control.ImeOptions = ImeAction.Send;
                    Control.SetImeActionLabel("Send", ImeAction.Send);
                    break;
                case ReturnType.Search:
                    Control.ImeOptions = ImeAction.Search;
                    Control.SetImeActionLabel("Search", ImeAction.Search);
                    break;
                default:
                    Control.ImeOptions = ImeAction.Done;
                    Control.SetImeActionLabel("Done", ImeAction.Done);
                    break;
            }
        }
    }

}
