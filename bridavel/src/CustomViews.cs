/*
 * Declares three Xamarin.Forms subclasses of Frame, Label and ScrollView that add no members, so
 * each behaves exactly like its base.
 */
using Xamarin.Forms;

namespace bridavel
{
    #region FRAME
    public class MaterialFrame : Frame
    {
        /// <summary>
        /// The empty constructor adds no setup, leaving base Frame defaults.
        /// </summary>
        public MaterialFrame()
        {

        }
    }
    #endregion

    #region LABEL
    public class AwesomeLabel : Label
    {
        public AwesomeLabel()
        {

        }
    }
    #endregion

    #region SCROLLVIEW
    public class FixedScrollView : ScrollView
    {
        public FixedScrollView()
        {

        }
    }
    #endregion
}
