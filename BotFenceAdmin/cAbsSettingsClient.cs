/*
 * Keeps a client-side copy of the settings record that the service stores, so the admin tool can
 * edit it as plain fields and lists. The constructor stores the service proxy and fills in
 * defaults. LoadSettings asks the service for a cAbsSettings record and copies each value into the
 * fields. SaveSettings builds a fresh record from the fields and sends it back. Both directions
 * convert between the local List and Seldenix.cIPrange types and the arrays and
 * BotFenceService.cIPrange type of the service record, and any exception is written through
 * FormMain.log instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BotFenceAdmin.BotFenceService;
using Seldenix;

namespace BotFenceAdmin
    {
    /// <summary>
    /// ID, Code, Init, Activationcode, LicensedUntil and Warned_about_5_days_left come from the
    /// base class and travel in the same record as the settings declared here.
    /// </summary>
    public class cAbsSettingsClient : Settings_with_Licensing
        {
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
        public bool DailyLogfiles;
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

        /// <summary>
        /// Both are set to the time of construction and keep that value until LoadSettings copies
        /// in the stored times.
        /// </summary>
        public DateTime Last_daily_email;
        public DateTime Last_weekly_email;

        /// <summary>
        /// The constructor creates both lists empty, and every completed LoadSettings replaces them
        /// with new lists, so SaveSettings can take their counts. Code that still holds a reference
        /// to an old list does not see what a later load brings in.
        /// </summary>
        public List<Seldenix.cIPrange> NeverBlock_IPranges;
        public List<string> NeverBlock_Accounts;

        public bool NotifyOnLicenseExpired;
        public string LicenseNotificationEmail;

        /// <summary>
        /// The same proxy serves every load and save; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private IWCFServiceAbs WCFservice;

        /// <summary>
        /// These defaults stay in place until a load succeeds. If LoadSettings throws partway, the
        /// fields it had not reached keep these values, and a later SaveSettings would send them.
        /// </summary>
        public cAbsSettingsClient(IWCFServiceAbs useWCFservice)
            {
            WCFservice = useWCFservice;

            Admin_Email = "";
            Email_each_listing = true;
            Email_daily = true;
            Email_weekly = false;
            attack_trigger_1h = 10;
            attack_trigger_24h = 25;
            botnet_trigger_1h = 3;
            botnet_trigger_24h = 5;

            hours_blocked = 24;
            hours_blocked_repeats = 1200;

            DailyLogfiles = true;
            MaxLogfileLines = 10000;
            DeleteLogfilesAfterNrDays = 3;

            Monitor_Windows = true;
            Monitor_SQLServer = true;
            Monitor_Exchange = true;
            Exchange_Logfolder = "";
            Monitor_FTP = true;
            FTP_Foldername = @"C:\inetpub\logs\LogFiles";
            Monitor_Filezilla = false;
            Filezilla_Filename = "";

            Last_daily_email = DateTime.Now;
            Last_weekly_email = DateTime.Now;

            NeverBlock_IPranges = new List<Seldenix.cIPrange>();
            NeverBlock_Accounts = new List<string>();

            NotifyOnLicenseExpired = true;
            LicenseNotificationEmail = "";
            }


        /// <summary>
        /// Saves all settings through the service
        /// </summary>
        public override void SaveSettings()
            {
            try
                {
                // A new record is built on every save and filled from every field, so the service
                // receives the whole configuration each time, not only the values that changed.
                cAbsSettings cfg = new cAbsSettings();
                // The licensing values inherited from the base class are copied into the same
                // record as the settings.
                cfg.ID = this.ID;
                cfg.Code = this.Code;
                cfg.Init = this.Init;
                cfg.Activationcode = this.Activationcode;
                cfg.LicensedUntil = this.LicensedUntil;
                cfg.Warned_about_5_days_left = this.Warned_about_5_days_left;

                cfg.Admin_Email = Admin_Email;
                cfg.Email_each_listing = Email_each_listing;
                cfg.Email_daily = Email_daily;
                cfg.Email_weekly = Email_weekly;
                cfg.attack_trigger_1h = attack_trigger_1h;
                cfg.attack_trigger_24h = attack_trigger_24h;
                cfg.botnet_trigger_1h = botnet_trigger_1h;
                cfg.botnet_trigger_24h = botnet_trigger_24h;

                cfg.hours_blocked = hours_blocked;
                cfg.hours_blocked_repeats = hours_blocked_repeats;

                cfg.DailyLogfiles = DailyLogfiles;
                cfg.MaxLogfileLines = MaxLogfileLines;
                cfg.DeleteLogfilesAfterNrDays = DeleteLogfilesAfterNrDays;

                cfg.Monitor_Windows = Monitor_Windows;
                cfg.Monitor_SQLServer = Monitor_SQLServer;
                cfg.Monitor_Exchange = Monitor_Exchange;
                cfg.Exchange_Logfolder = Exchange_Logfolder;
                cfg.Monitor_FTP = Monitor_FTP;
                cfg.FTP_Foldername = FTP_Foldername;
                cfg.Monitor_Filezilla = Monitor_Filezilla;
                cfg.Filezilla_Filename = Filezilla_Filename;

                cfg.Last_daily_email = Last_daily_email;
                cfg.Last_weekly_email = Last_weekly_email;


                // The record holds arrays, so each list is copied into an array of the same
                // length. An empty list gives an empty array, not null.
                cfg.NeverBlock_Accounts = new string[NeverBlock_Accounts.Count()];
                for(int i = 0; i < NeverBlock_Accounts.Count; i++)
                    cfg.NeverBlock_Accounts[i] = NeverBlock_Accounts[i];

                // Each range is rebuilt as the service's own cIPrange, with only startIP and endIP
                // copied, because the local Seldenix objects are a different type from the one the
                // record holds.
                cfg.NeverBlock_IPranges = new BotFenceService.cIPrange[NeverBlock_IPranges.Count()];
                for(int i = 0; i < NeverBlock_IPranges.Count; i++)
                    {
                    cfg.NeverBlock_IPranges[i] = new BotFenceService.cIPrange();
                    cfg.NeverBlock_IPranges[i].startIP = NeverBlock_IPranges[i].startIP;
                    cfg.NeverBlock_IPranges[i].endIP = NeverBlock_IPranges[i].endIP;
                    }

                cfg.NotifyOnLicenseExpired = NotifyOnLicenseExpired;
                cfg.LicenseNotificationEmail = LicenseNotificationEmail;

                // One call sends the whole record. An exception from building the record or from
                // this call goes to the catch below, and nothing is sent if the failure came
                // earlier.
                WCFservice.SaveConfig(cfg);
                }
            catch(Exception ex)
                {
                // The error is only logged and not rethrown, so the caller cannot tell from
                // SaveSettings whether the save took place.
                FormMain.log("Error in SaveSettings: " + ex.ToString());
                }
            }


        /// <summary>
        /// The ignore_cache argument is not read here, so every call goes to the service for the
        /// record.
        /// </summary>
        public override void LoadSettings(bool ignore_cache)
            {
            try
                {
                // If this call throws, no field changes. If a later copy step throws, the fields
                // assigned before it hold the new values and the rest keep the old ones.
                cAbsSettings cfg = WCFservice.LoadConfig();
                ID = cfg.ID;
                Code = cfg.Code;
                Init = cfg.Init;
                Activationcode = cfg.Activationcode;
                LicensedUntil = cfg.LicensedUntil;
                Warned_about_5_days_left = cfg.Warned_about_5_days_left;

                Admin_Email = cfg.Admin_Email;
                Email_each_listing = cfg.Email_each_listing;
                Email_daily = cfg.Email_daily;
                Email_weekly = cfg.Email_weekly;
                attack_trigger_1h = cfg.attack_trigger_1h;
                attack_trigger_24h = cfg.attack_trigger_24h;
                botnet_trigger_1h = cfg.botnet_trigger_1h;
                botnet_trigger_24h = cfg.botnet_trigger_24h;

                hours_blocked = cfg.hours_blocked;
                hours_blocked_repeats = cfg.hours_blocked_repeats;

                DailyLogfiles = cfg.DailyLogfiles;
                MaxLogfileLines = cfg.MaxLogfileLines;
                DeleteLogfilesAfterNrDays = cfg.DeleteLogfilesAfterNrDays;

                Monitor_Windows = cfg.Monitor_Windows;
                Monitor_SQLServer = cfg.Monitor_SQLServer;
                Monitor_Exchange = cfg.Monitor_Exchange;
                Exchange_Logfolder = cfg.Exchange_Logfolder;
                Monitor_FTP = cfg.Monitor_FTP;
                FTP_Foldername = cfg.FTP_Foldername;
                Monitor_Filezilla = cfg.Monitor_Filezilla;
                Filezilla_Filename = cfg.Filezilla_Filename;

                Last_daily_email = cfg.Last_daily_email;
                Last_weekly_email = cfg.Last_weekly_email;


                // A null array from the service becomes an empty list, so neither list is null
                // after a completed load. For example, a record without accounts leaves
                // NeverBlock_Accounts with Count 0.
                NeverBlock_Accounts = new List<string>();
                if(cfg.NeverBlock_Accounts != null)
                    {
                    for(int i = 0; i < cfg.NeverBlock_Accounts.Count(); i++)
                        NeverBlock_Accounts.Add(cfg.NeverBlock_Accounts[i]);
                    }

                NeverBlock_IPranges = new List<Seldenix.cIPrange>();
                if(cfg.NeverBlock_IPranges != null)
                    {
                    for(int i = 0; i < cfg.NeverBlock_IPranges.Count(); i++)
                        {
                        // Converts back from the service's cIPrange to the local Seldenix.cIPrange
                        // so the rest of the tool never holds service types.
                        Seldenix.cIPrange x = new Seldenix.cIPrange();
                        x.startIP = cfg.NeverBlock_IPranges[i].startIP;
                        x.endIP = cfg.NeverBlock_IPranges[i].endIP;
                        NeverBlock_IPranges.Add(x);
                        }
                    }

                NotifyOnLicenseExpired = cfg.NotifyOnLicenseExpired;
                LicenseNotificationEmail = cfg.LicenseNotificationEmail;
                }
            catch(Exception ex)
                {
                // As in SaveSettings, the failure is only logged, and the object keeps whatever
                // mix of old and new values it had reached.
                FormMain.log("Error in LoadSettings: " + ex.ToString());
                }
            }
        }
    }
