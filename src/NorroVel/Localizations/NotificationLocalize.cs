/*
 * Plain struct holding a notification's localized title, body and key.
 */
namespace NorroVel.Localizations
{
    public struct NotificationLocalize
    {
        public string Title;
        public string Body;
        public string Key;
    }
}
