/*
 * Exposes two fixed string names as static properties; the second is the first with an "ex-"
 * prefix.
 */
namespace Zennovik.Core.Business
{
    public class CoreConstants
    {
        public static string APPGUARD_USER_MANAGEMENT => "appguard-user-management";
        public static string APPGUARD_USER_MANAGEMENT_EXCHANGE => "ex-appguard-user-management";
    }
}
