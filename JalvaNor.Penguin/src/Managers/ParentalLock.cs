/*
 * Keeps the parental lock state as a code string in a setting: a non-empty value means locked.
 * Lock stores a new code, Unlock clears it after AccessGranted accepts the input, and ForceUnlock
 * clears it without any check. Each successful change saves the settings, raises OnAccessChanged
 * with the new state and sends an analytics event. Besides the stored code, a 4-digit time-based
 * master code is accepted.
 */
using System;
using System.Collections.Generic;
using OtpNet;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Managers
{
    public static class ParentalLock
    {
        /// <summary>
        /// The argument is the lock state after the change, true when locked.
        /// </summary>
        public delegate void AccessChanged(Boolean isLocked);

        private const int MASTER_CODE_SIZE = 4;
        // 7 days in seconds. The code is valid for up to 7 days.
        private const int MASTER_CODE_TIME_STEP = 7 * 24 * 3600;
        private const string MASTER_CODE_SECRET_KEY = "PLACEHOLDERSECRETKEY====";
        private static Totp totp;

        public static event AccessChanged OnAccessChanged;

        public static Boolean Lock(String c)
        {
            // An existing lock is never overwritten, so a new code needs an unlock first; an empty
            // code is refused because an empty setting reads as unlocked.
            if (IsLocked || String.IsNullOrEmpty(c))
            {
                return false;
            }
            
            SettingsManager.Instance.SetStringSetting("settings_settings_parental_lock", c); 
            SettingsManager.Instance.Save(); 
            OnAccessChanged?.Invoke(true);

            PenguinAnalytics.Custom("parental_lock", new Dictionary<string, object>()
            {
                { "type", "code" }
            });

            return true;
        }
        
        public static Boolean Unlock(String c)
        {
            // Because AccessGranted returns true when nothing is locked, this also succeeds and
            // raises the event when the lock was already off.
            if (AccessGranted(c))
            {
                SettingsManager.Instance.SetStringSetting("settings_settings_parental_lock", ""); 
                SettingsManager.Instance.Save(); 
                OnAccessChanged?.Invoke(false);

                PenguinAnalytics.Custom("parental_unlock", new Dictionary<string, object>()
                {
                    { "type", "code" }
                });

                return true;
            }
            return false;
        }

        public static Boolean ForceUnlock()
        {
            SettingsManager.Instance.SetStringSetting("settings_settings_parental_lock", ""); 
            SettingsManager.Instance.Save(); 
            OnAccessChanged?.Invoke(false);

            PenguinAnalytics.Custom("parental_unlock", new Dictionary<string, object>()
            {
                { "type", "forced" }
            });

            return true;
        }

        public static Boolean AccessGranted(String c)
        {
            // Passing null as the default means a missing setting and an empty one both count as
            // unlocked.
            var actualCode = SettingsManager.Instance.GetStringSetting("settings_settings_parental_lock", null);
            // allow code if ParentalLock isn't applied
            if (!IsLocked || (!String.IsNullOrEmpty(actualCode) && String.Equals(actualCode, c)))
            {
                return true;
            }
            // check if the master key is entered
            else
            {
                // Windows are whole multiples of 604800 seconds counted from the Unix epoch, so
                // checking the previous window as well keeps a master code accepted through the
                // whole of the following window.
                return String.Equals(MasterCode.ComputeTotp(), c)
                // check if the master key of a past timeframe is entered
                    || String.Equals(MasterCode.ComputeTotp(DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 0, MASTER_CODE_TIME_STEP))), c);
            }
        }

        public static Boolean IsLocked
        {
            get { return !String.IsNullOrEmpty(SettingsManager.Instance.GetStringSetting("settings_settings_parental_lock", null)); }
        }

        public static void Log() {
            
        }

        private static Totp MasterCode
        {
            get
            {
                if (totp == null)
                {
                    // Created on first use and then reused, with the 7-day step and 4-digit length
                    // given by the constants above.
                    totp = new Totp(Base32Encoding.ToBytes(MASTER_CODE_SECRET_KEY), MASTER_CODE_TIME_STEP, OtpHashMode.Sha1, MASTER_CODE_SIZE);
                }
                return totp;
            }
        }
    }
}
