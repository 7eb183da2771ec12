/*
 * Six notification icon names, Bell to Star.
 */
namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Bell,
        Clock,
        Event,
        Heart,
        Message,        
        Star
    }
}
