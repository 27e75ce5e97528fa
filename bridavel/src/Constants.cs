/*
 * Holds colour codes as hex digit strings with no leading '#', shared as compile-time constants;
 * nothing here converts them into colours.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class Constants
    {
		/// <summary>
		/// Six-digit values give red, green and blue as three pairs of hex digits.
		/// </summary>
		public const string LightGreenButtonReleased = "00BFA5";
		public const string LightGreenButtonPressed = "004D40";
		public const string LightGreyButtonReleased = "455A64";
		public const string LightGreyButtonPressed = "263238";

		public const string OrangeButtonPressed = "FFA726";
		public const string LightAmberReleased = "FF6F00";
		public const string LightAmberPressed = "FFA000";

		public const string SEGMENT_TINT_COLOR = "009688";

		public const string blueColor = "1565C0";
		public const string redColor = "C62828";
		public const string greenColor = "558B2F";
		/// <summary>
		/// These repeat blueColor, redColor and greenColor with two extra leading digits, making
		/// eight digits instead of six.
		/// </summary>
		public const string blueColorAlpha = "881565C0";
		public const string redColorAlpha = "88C62828";
		public const string greenColorAlpha = "88558B2F";

		/// <summary>
		/// greyBackground holds the same digits as whiteColor, and blueButtonPressed the same as
		/// blueColor, so changing one leaves the other unchanged.
		/// </summary>
		public const string greyBackground = "FFFFFF";
		public const string TITLE_BAR_GREEN = "39757F";
		public const string SELECTED_LIGHT_BLUE = "90CAF9";
		public const string orangeColor = "FF3D00";
		public const string whiteColor = "FFFFFF";
		public const string PaleBlue = "BBDEFB";
		public const string brightGreenColor = "43A047";
		public const string blueButtonReleased = "039BE5";
		public const string blueButtonPressed = "1565C0";
	}
}
