using System;

namespace Seldenix
    {
    /// <summary>
    /// Base of a program's settings that carries the licence fields. Plain public fields and a
    /// parameterless constructor, so that the settings travel over WCF as they are.
    /// </summary>
    public abstract class Settings_with_Licensing
        {
        public string ID;
        public string Code;
        public string Init;
        public string Activationcode;
        public string LicensedUntil;
        public bool Warned_about_5_days_left;
        public bool Warned_about_license_expired;

        protected Settings_with_Licensing()
            {
            Settings_with_Licensing_Init();
            }

        /// <summary>
        /// Clears the licence fields and gives the installation a new ID.
        /// </summary>
        public void Settings_with_Licensing_Init()
            {
            ID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Code = "";
            Init = "";
            Activationcode = "";
            LicensedUntil = "";
            Warned_about_5_days_left = false;
            Warned_about_license_expired = false;
            }

        public abstract void SaveSettings();
        public abstract void LoadSettings(bool ignore_cache);
        }
    }
