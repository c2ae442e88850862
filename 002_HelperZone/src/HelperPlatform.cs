/*
 * Platform constants: PLATFORM_CURRENT starts as the Android value, and other helpers compare it
 * with PLATFORM_IOS.
 */
namespace HelperZone
{
    public sealed class HelperPlatform
    {
        public static int ANDROID_MINIMUM_SDK = 21;

        public static string PLATFORM_IOS = "ios";
        public static string PLATFORM_ANDROID = "android";
        public static string PLATFORM_CURRENT = PLATFORM_ANDROID;
    }
}
