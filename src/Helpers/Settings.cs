/*
 * Stores each setting in Preferences under a key equal to its property name, and reads back a
 * fixed default until the setting is first set.
 */
using Microsoft.Maui.Storage;

namespace SymeRia.Helpers
{
    // The app's settings, kept in Preferences so that they last from one start to the next.
    public static class Settings
    {
        /// <summary>
        /// The keys come from nameof, so renaming a property changes its key, and values stored
        /// earlier are no longer read.
        /// </summary>
        public static string PhoneNumber
        {
            get { return Preferences.Default.Get(nameof(PhoneNumber), string.Empty); }
            set { Preferences.Default.Set(nameof(PhoneNumber), value); }
        }

        /// <summary>
        /// A fresh install reads false here until the value is set.
        /// </summary>
        public static bool IsPopupReviewShowed
        {
            get { return Preferences.Default.Get(nameof(IsPopupReviewShowed), false); }
            set { Preferences.Default.Set(nameof(IsPopupReviewShowed), value); }
        }

        /// <summary>
        /// RedirectPage and RedirectParams, like the two push fields below, read as an empty string
        /// until they are set.
        /// </summary>
        public static string RedirectPage
        {
            get { return Preferences.Default.Get(nameof(RedirectPage), string.Empty); }
            set { Preferences.Default.Set(nameof(RedirectPage), value); }
        }

        public static string RedirectParams
        {
            get { return Preferences.Default.Get(nameof(RedirectParams), string.Empty); }
            set { Preferences.Default.Set(nameof(RedirectParams), value); }
        }

        public static string PushNotifTitle
        {
            get { return Preferences.Default.Get(nameof(PushNotifTitle), string.Empty); }
            set { Preferences.Default.Set(nameof(PushNotifTitle), value); }
        }

        public static string PushNotifBody
        {
            get { return Preferences.Default.Get(nameof(PushNotifBody), string.Empty); }
            set { Preferences.Default.Set(nameof(PushNotifBody), value); }
        }

        public static bool SettingThemeSwitch
        {
            get { return Preferences.Default.Get(nameof(SettingThemeSwitch), false); }
            set { Preferences.Default.Set(nameof(SettingThemeSwitch), value); }
        }

        /// <summary>
        /// The only setting that defaults to true: chat push notifications are on until they are
        /// turned off.
        /// </summary>
        public static bool SettingChatPushNotificationSwitch
        {
            get { return Preferences.Default.Get(nameof(SettingChatPushNotificationSwitch), true); }
            set { Preferences.Default.Set(nameof(SettingChatPushNotificationSwitch), value); }
        }
    }
}
