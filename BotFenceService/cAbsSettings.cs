/*
 * Holds the service configuration on top of Seldenix.Settings_with_Licensing and persists it as
 * XML in BotFence.cfg beside the executing assembly, mirroring the license ID into the current
 * user's registry under the machine name. Saving writes the settings plus a validation code
 * derived from the license strings. Loading reads them back, recomputes that code and compares it,
 * and the registry ID, with what was stored; on a mismatch the base licensing init runs and some
 * settings are reset. A static lock serializes file access, and a static timestamp limits
 * non-forced loads to one per five minutes. A load that gets past that limit ends by rewriting the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Base26Calculations;


namespace BotFenceService
{
  public class cAbsSettings : Seldenix.Settings_with_Licensing
  {
    /// <summary>
    /// Static, so the five-minute limit in LoadSettings is shared by every instance; it starts a
    /// year back so the first non-forced load is never skipped.
    /// </summary>
    private static DateTime TimeLastCFGRead = DateTime.Now.AddYears(-1);

    /// <summary>
    /// Public and static, so one lock guards BotFence.cfg for all instances and for any outside
    /// code that takes it.
    /// </summary>
    public static object BotFenceCFG_lock = new object();
    /// <summary>
    /// Written as profile/version; LoadSettings reads it back, but every value, including 1, runs
    /// through the same branch.
    /// </summary>
    const int Config_file_version = 1;

    public string Admin_Email;
    public bool Email_each_listing;
    public bool Email_daily;
    public bool Email_weekly;
    public int attack_trigger_1h;
    public int attack_trigger_24h;
    public int botnet_trigger_1h;
    public int botnet_trigger_24h;
    public int hours_blocked;
    public int hours_blocked_repeats;
    public int MaxLogfileLines;
    public int DeleteLogfilesAfterNrDays;

    public bool Monitor_Windows;
    public bool Monitor_SQLServer;
    public bool Monitor_Exchange;
    public string Exchange_Logfolder;
    public bool Monitor_FTP;
    public string FTP_Foldername;
    public bool Monitor_Filezilla;
    public string Filezilla_Filename;
    public DateTime Last_daily_email;
    public DateTime Last_weekly_email;
    public bool DailyLogfiles;

    public List<Seldenix.cIPrange> NeverBlock_IPranges;
    public List<string> NeverBlock_Accounts;
    public bool NotifyOnLicenseExpired;
    public string LicenseNotificationEmail;
    public string force_language;


    /// <summary>
    /// These defaults mostly match the fallbacks in LoadSettings; DeleteLogfilesAfterNrDays is 3
    /// here but falls back to 30 when the key is missing. DailyLogfiles is not set and stays false.
    /// </summary>
    public cAbsSettings()
      : base()
    {
      this.Admin_Email = "";
      this.Email_each_listing = true;
      this.Email_daily = true;
      this.Email_weekly = false;
      this.attack_trigger_1h = 10;
      this.attack_trigger_24h = 25;
      this.botnet_trigger_1h = 3;
      this.botnet_trigger_24h = 5;
      this.hours_blocked = 120;
      this.hours_blocked_repeats = 1200;
      this.MaxLogfileLines = 10000;
      this.DeleteLogfilesAfterNrDays = 3;
      this.Monitor_Windows = true;
      this.Monitor_SQLServer = true;
      this.Monitor_Exchange = true;
      this.Exchange_Logfolder = "";
      this.Monitor_FTP = true;
      this.FTP_Foldername = @"C:\inetpub\logs\LogFiles";
      this.Monitor_Filezilla = false;
      this.Filezilla_Filename = "";
      this.Last_daily_email = DateTime.Now;
      this.Last_weekly_email = DateTime.Now;
      this.NeverBlock_IPranges = new List<Seldenix.cIPrange>();
      this.NeverBlock_Accounts = new List<string>();
      this.NotifyOnLicenseExpired = true;
      this.LicenseNotificationEmail = "";
      this.force_language = "";

      // Resetting the shared timestamp means that after any instance is constructed, the next
      // LoadSettings(false) on any instance reads the file instead of returning early.
      cAbsSettings.TimeLastCFGRead = DateTime.Now.AddYears(-1);
    }


    /// <summary>
    /// Takes no lock itself; callers must hold BotFenceCFG_lock. SaveSettings takes it first, and
    /// LoadSettings calls this from inside its own lock.
    /// </summary>
    public void SaveSettings_without_lock()
    {
      GC.Collect();

      int n;

      string fname;
      // The file always sits in the directory of the executing assembly, not the working
      // directory.
      fname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BotFence.cfg";

      // This expression, including the conditional term below, must stay identical to the one in
      // LoadSettings; if they differ, every load fails validation and triggers the reset.
      var base26 = new Base26(this.ID) +
        new Base26(this.Code) +
        new Base26(this.Init) +
        new Base26(this.Activationcode) +
        new Base26(this.LicensedUntil);
      // The extra term is added only while Warned_about_5_days_left is false, so changing that
      // flag changes the stored validation code.
      if (this.Warned_about_5_days_left == false)
        base26 += new Base26("NOFIFE");

      // File.Delete does not throw when the file is absent, so the first save on a new install
      // goes through.
      File.Delete(fname);
      ccXML.ccXML_File xmlF = new ccXML.ccXML_File();

      xmlF.SetValue("profile", "version", Config_file_version);
      xmlF.SetValue("License", "ID", this.ID);
      xmlF.SetValue("License", "Code", this.Code);
      xmlF.SetValue("License", "Init", this.Init);
      xmlF.SetValue("License", "Activationcode", this.Activationcode);
      xmlF.SetValue("License", "LicensedUntil", this.LicensedUntil);
      xmlF.SetValue("License", "Warned_about_5_days_left", this.Warned_about_5_days_left);
      xmlF.SetValue("License", "Warned_about_license_expired", this.Warned_about_license_expired);
      xmlF.SetValue("config", "Admin_Email", this.Admin_Email);
      xmlF.SetValue("config", "Email_each_listing", this.Email_each_listing);
      xmlF.SetValue("config", "Email_daily", this.Email_daily);
      xmlF.SetValue("config", "Email_weekly", this.Email_weekly);
      xmlF.SetValue("config", "attack_trigger_1h", this.attack_trigger_1h);
      xmlF.SetValue("config", "attack_trigger_24h", this.attack_trigger_24h);
      xmlF.SetValue("config", "botnet_trigger_1h", this.botnet_trigger_1h);
      xmlF.SetValue("config", "botnet_trigger_24h", this.botnet_trigger_24h);
      xmlF.SetValue("config", "hours_blocked", this.hours_blocked);
      xmlF.SetValue("config", "hours_blocked_repeats", this.hours_blocked_repeats);
      xmlF.SetValue("profile", "MaxLogfileLines", this.MaxLogfileLines);
      xmlF.SetValue("profile", "DeleteLogfilesAfterNrDays", this.DeleteLogfilesAfterNrDays);
      xmlF.SetValue("profile", "DailyLogfiles", this.DailyLogfiles);

      xmlF.SetValue("profile", "Monitor_Windows", this.Monitor_Windows);
      xmlF.SetValue("profile", "Monitor_SQLServer", this.Monitor_SQLServer);
      xmlF.SetValue("profile", "Monitor_Exchange", this.Monitor_Exchange);
      xmlF.SetValue("profile", "Exchange_Logfolder", this.Exchange_Logfolder);
      xmlF.SetValue("profile", "Monitor_FTP", this.Monitor_FTP);
      xmlF.SetValue("profile", "FTP_Foldername", this.FTP_Foldername);
      xmlF.SetValue("profile", "Monitor_Filezilla", this.Monitor_Filezilla);
      xmlF.SetValue("profile", "Filezilla_Filename", this.Filezilla_Filename);
      xmlF.SetValue("profile", "Last_daily_email", this.Last_daily_email);
      xmlF.SetValue("profile", "Last_weekly_email", this.Last_weekly_email);
      xmlF.SetValue("profile", "force_language", this.force_language);

      // The ranges are written under the section name "NeverBlock_IPranges", which LoadSettings
      // passes back to Load_IPranges_from_XML.
      Seldenix.cIPrange.Save_IPranges_to_XML(xmlF, this.NeverBlock_IPranges, "NeverBlock_IPranges");

      // Accounts are stored as a count plus indexed keys. For example, two accounts give
      // nNeverBlock_Accounts = 2 in section Accounts, and Accountname0 and Accountname1 in section
      // NeverBlock_Accounts.
      xmlF.SetValue("Accounts", "nNeverBlock_Accounts", this.NeverBlock_Accounts.Count);
      for (n = 0; n < this.NeverBlock_Accounts.Count; n++)
      {
        xmlF.SetValue("NeverBlock_Accounts", "Accountname" + n.ToString(), this.NeverBlock_Accounts[n]);
      }
      xmlF.SetValue("profile", "NotifyOnLicenseExpired", this.NotifyOnLicenseExpired);
      xmlF.SetValue("profile", "LicenseNotificationEmail", this.LicenseNotificationEmail);

      string valcode;
      valcode = base26.ToString();
      // LoadSettings compares its recomputed code against this config/validationcode value.
      xmlF.SetValue("config", "validationcode", valcode);

      xmlF.Write_to_file(fname);

      // Stores the license ID under HKCU\Software\SeldenixIPABS in a value named after the
      // machine. Unlike the read in LoadSettings, this has no try/catch, so a registry error
      // reaches the caller after the file is already written.
      RegistryKey rk_sw = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
      RegistryKey rkSub = rk_sw.CreateSubKey("SeldenixIPABS");
      rkSub.SetValue(Environment.MachineName, this.ID);
      rkSub.Close();
    }

    /// <summary>
    /// Public entry point for saving, which takes the shared lock around the actual write.
    /// </summary>
    public override void SaveSettings()
    {
      lock (cAbsSettings.BotFenceCFG_lock)
      {
        this.SaveSettings_without_lock();
      }
    }

    /// <summary>
    /// With ignore_cache false, a call within five minutes of the last read returns without
    /// touching any field.
    /// </summary>
    public override void LoadSettings(bool ignore_cache)
    {
      /* Prevent it from over-using IO */
      if (!ignore_cache)
      {
        TimeSpan ts;
        // For example, a read three minutes ago gives TotalMinutes = 3, which is below 5, so the
        // method returns and the fields keep their current values.
        ts = DateTime.Now - cAbsSettings.TimeLastCFGRead;
        if (ts.TotalMinutes < 5.0)
          return;
      }
      // The timestamp is updated before the lock is taken and before the file is read, so a load
      // that later fails still delays further non-forced loads by five minutes.
      cAbsSettings.TimeLastCFGRead = DateTime.Now;

      lock (cAbsSettings.BotFenceCFG_lock)
      {
        string fname;
        fname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BotFence.cfg";
        ccXML.ccXML_File xmlF = new ccXML.ccXML_File();
        xmlF.Read_from_file(fname);
        int version;
        // A missing version key yields 1. Case 0 and default share one branch, so every version is
        // read the same way.
        version = xmlF.GetValue("profile", "version", 1);
        switch (version)
        {
          case 0:
          default:
            // Each GetValue falls back to its third argument when the key is absent. Most of these
            // fallbacks match the constructor's defaults.
            this.ID = xmlF.GetValue("License", "ID", "");
            this.Code = xmlF.GetValue("License", "Code", "");
            this.Init = xmlF.GetValue("License", "Init", "");
            this.Activationcode = xmlF.GetValue("License", "Activationcode", "");
            this.LicensedUntil = xmlF.GetValue("License", "LicensedUntil", "");
            this.Warned_about_5_days_left = xmlF.GetValue("License", "Warned_about_5_days_left", false);
            this.Warned_about_license_expired = xmlF.GetValue("License", "Warned_about_license_expired", false);
            this.Admin_Email = xmlF.GetValue("config", "Admin_Email", "");
            this.Email_each_listing = xmlF.GetValue("config", "Email_each_listing", true);
            this.Email_daily = xmlF.GetValue("config", "Email_daily", true);
            this.Email_weekly = xmlF.GetValue("config", "Email_weekly", false);
            this.attack_trigger_1h = xmlF.GetValue("config", "attack_trigger_1h", 10);
            this.attack_trigger_24h = xmlF.GetValue("config", "attack_trigger_24h", 25);
            this.botnet_trigger_1h = xmlF.GetValue("config", "botnet_trigger_1h", 3);
            this.botnet_trigger_24h = xmlF.GetValue("config", "botnet_trigger_24h", 5);
            this.hours_blocked = xmlF.GetValue("config", "hours_blocked", 120);
            this.hours_blocked_repeats = xmlF.GetValue("config", "hours_blocked_repeats", 1200);
            this.MaxLogfileLines = xmlF.GetValue("profile", "MaxLogfileLines", 10000);
            this.DeleteLogfilesAfterNrDays = xmlF.GetValue("profile", "DeleteLogfilesAfterNrDays", 30);
            this.DailyLogfiles = xmlF.GetValue("profile", "DailyLogfiles", false);
            this.Monitor_Windows = xmlF.GetValue("profile", "Monitor_Windows", true);
            this.Monitor_SQLServer = xmlF.GetValue("profile", "Monitor_SQLServer", true);
            this.Monitor_Exchange = xmlF.GetValue("profile", "Monitor_Exchange", true);
            this.Exchange_Logfolder = xmlF.GetValue("profile", "Exchange_Logfolder", "");
            this.Monitor_FTP = xmlF.GetValue("profile", "Monitor_FTP", true);
            this.FTP_Foldername = xmlF.GetValue("profile", "FTP_Foldername", @"C:\inetpub\logs\LogFiles");
            this.Monitor_Filezilla = xmlF.GetValue("profile", "Monitor_Filezilla", false);
            this.Filezilla_Filename = xmlF.GetValue("profile", "Filezilla_Filename", "");
            // When these keys are missing, the timestamps start one day and seven days back,
            // unlike the constructor, which uses the current time.
            this.Last_daily_email = xmlF.GetValue("profile", "Last_daily_email", DateTime.Now.AddDays(-1));
            this.Last_weekly_email = xmlF.GetValue("profile", "Last_weekly_email", DateTime.Now.AddDays(-7));
            this.force_language = xmlF.GetValue("profile", "force_language", "");
            // The IP range list is replaced by a new list, while the account list below is cleared
            // and refilled in place.
            this.NeverBlock_IPranges = Seldenix.cIPrange.Load_IPranges_from_XML(xmlF, "NeverBlock_IPranges");

            int n, max_n;
            // A missing count gives 0 and an empty list. A missing individual entry is added as an
            // empty string.
            max_n = xmlF.GetValue("Accounts", "nNeverBlock_Accounts", 0);
            this.NeverBlock_Accounts.Clear();
            for (n = 0; n < max_n; n++)
            {
              this.NeverBlock_Accounts.Add(xmlF.GetValue("NeverBlock_Accounts", "Accountname" + n.ToString(), ""));
            }
            this.NotifyOnLicenseExpired = xmlF.GetValue("profile", "NotifyOnLicenseExpired", true);
            this.LicenseNotificationEmail = xmlF.GetValue("profile", "LicenseNotificationEmail", "");

            string valcode;
            valcode = xmlF.GetValue("config", "validationcode", "");

            // The code is recomputed from the values just loaded, using the same expression as
            // SaveSettings_without_lock.
            var base26 = new Base26(this.ID) +
              new Base26(this.Code) +
              new Base26(this.Init) +
              new Base26(this.Activationcode) +
              new Base26(this.LicensedUntil);
            if (this.Warned_about_5_days_left == false)
              base26 += new Base26("NOFIFE");

            string check;
            check = base26.ToString();
            string machine_id = "";

            // Any registry exception leaves machine_id empty; for example, a missing Software key
            // makes rk_sw null, and the following call throws. GetValue returns "" when the value
            // is absent, and "as string" yields null when the stored value is not a string.
            try
            {
              RegistryKey rk_sw = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
              RegistryKey rkSub = rk_sw.CreateSubKey("SeldenixIPABS");
              machine_id = rkSub.GetValue(Environment.MachineName, "") as string; ;
              rkSub.Close();
            }
            catch (Exception)
            {
              machine_id = "";
            }

            // Either check failing triggers the reset. A file copied to another machine usually
            // fails the second check: that machine's registry has no value under its own name, so
            // machine_id is "" and differs from any non-empty ID.
            if ((check != valcode) || (this.ID != machine_id))
            {
              // The log line holds the computed code, the stored code, the file's ID and the
              // registry ID, in that order.
              AbsService.debuglog("error in validation: " + check + "/" + valcode + "/" + this.ID + "/" + machine_id);
              this.Settings_with_Licensing_Init();
              // After the base init, the ID from the registry is kept when one was found, so the
              // machine's identity survives the reset.
              if (machine_id != "")
                this.ID = machine_id;
              // Only these fields are reset. The rest keep their loaded values, and hours_blocked
              // becomes 24 rather than its usual default of 120.
              this.Admin_Email = "";
              this.Email_each_listing = true;
              this.Email_daily = true;
              this.Email_weekly = false;
              this.attack_trigger_1h = 10;
              this.hours_blocked = 24;
            }
            AbsService.debuglog("done loading.");
            // The file is rewritten on both paths, which regenerates the validation code and the
            // registry value from the current fields, so a reset is saved and the next load
            // passes. The variant without a lock is used because this lock is already held.
            this.SaveSettings_without_lock();
            break;
        }
      }
    }
  }
}
