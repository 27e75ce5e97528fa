/*
 * Read-only app and device details, screen dimensions as doubles, plus actions opening a native
 * review, Facebook and Instagram. The version code is exposed both as a string and as an int.
 */
namespace bridavel
{
    public interface IInfoService
    {
        string PackageName { get; }

        string AppVersionName { get; }

        string AppVersionCode { get; }

        double DeviceScreenWidth { get; }

        double DeviceScreenHeight { get; }
        bool checkSystemVersionIOS103 { get; }
        int AppVersionCodeNumber { get; }

        void showNativeReview();
        void OpenFaceBook();
        void OpenInstagram();
    }
}
