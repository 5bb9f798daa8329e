namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Values of Device.RuntimePlatform for the platforms the framework supports.
    /// </summary>
    public static class PlatformType
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
    }
}
