/*
 * Holds the application identifier, redirect address and permission scopes that the Office 365
 * sign-in code passes to MSAL.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        public const string ReplyUri = "http://localhost";
        public static string[] GraphScopes = new string[] { "ews.AccessAsUser.All", "Mail.Read", "Calendars.Read", "User.Read" };
    }
}
