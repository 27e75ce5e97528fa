/*
 * Hide, show and transparent navigation bar controls for the device's system bars.
 */
namespace bridavel
{
    public interface IStatusBar
    {
        void HideStatusBar();
        void ShowStatusBar();

        void TransparentNavBar();
    }
}
