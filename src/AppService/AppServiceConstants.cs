namespace Quavilor.SecondScreen.AppService
{
    public static class AppServiceConstants
    {
        /// <summary>The app service the UI app offers to this program.</summary>
        public const string AppServiceName = "com.quavilor.secondscreen.desktop";
        public const string PackageFamilyName = "QUAVILORELECTRONICSCoLtd.QuavilorSecondScreen_wyx1vj98g3asy";

        /// <summary>Names this app to the Nearby Devices app.</summary>
        public const string AppId = "com.quavilor.secondscreen";
    }
}
