/*
 * Keeps two on/off flags, animation and notification, in the app's isolated storage settings. A
 * flag with no stored value reads as true, and each default method stores false only for an unset
 * flag.
 */
using System.IO.IsolatedStorage;

namespace Common
{
    public class SettingsUtil
    {
        #region Setting
        private const string ANIMATION_ENABLED = "ANIMATION_ENABLED";
        private const string NOTIFY_ENABLED = "NOTIFY_ENABLED";

        public static bool GetAnimationEnabled()
        {
            IsolatedStorageSettings iss = IsolatedStorageSettings.ApplicationSettings;
            object value;
            // A missing key reads as true, even though SetAnimationDefult would store false.
            if (!iss.TryGetValue(ANIMATION_ENABLED, out value))
            {
                value = true;
            }
            return (bool)value;
        }

        public static void SetAnimationEnabled(bool enabled)
        {
            IsolatedStorageSettings iss = IsolatedStorageSettings.ApplicationSettings;
            iss[ANIMATION_ENABLED] = enabled;
            // Save persists the change now rather than leaving it only in the in-memory
            // dictionary.
            iss.Save();
        }

        public static void SetAnimationDefult()
        {
            IsolatedStorageSettings iss = IsolatedStorageSettings.ApplicationSettings;
            // Writes false only when no value exists, so an earlier choice is kept.
            if (!iss.Contains(ANIMATION_ENABLED))
            {
                SetAnimationEnabled(false);
            }
        }

        public static bool GetNotifyEnabled()
        {
            IsolatedStorageSettings iss = IsolatedStorageSettings.ApplicationSettings;
            object value;
            // Same fallback: unset reads as true until SetNotifyDefult stores false.
            if (!iss.TryGetValue(NOTIFY_ENABLED, out value))
            {
                value = true;
            }
            return (bool)value;
        }

        public static void SetNotifyEnabled(bool enabled)
        {
            IsolatedStorageSettings iss = IsolatedStorageSettings.ApplicationSettings;
            iss[NOTIFY_ENABLED] = enabled;
            iss.Save();
        }

        public static void SetNotifyDefult()
        {
            IsolatedStorageSettings iss = IsolatedStorageSettings.ApplicationSettings;
            if (!iss.Contains(NOTIFY_ENABLED))
            {
                SetNotifyEnabled(false);
            }
        }
        #endregion
    }
}
