/*
 * Defines the client side of a WCF admin service: the interface declares the remote operations,
 * WCFServiceAbsClient forwards each call to the channel that ClientBase builds, and the classes
 * below give the shapes serialized across the wire. A caller gets a cAbsSettings from LoadConfig,
 * edits it and sends it back through SaveConfig, while getStatistics returns an IPA_Stats
 * snapshot. The contract Name, ConfigurationName and each DataContract Name and Namespace are the
 * keys the serializer and configuration match on, so changing any of them breaks the link with the
 * service.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace BotFenceAdmin.BotFenceService
    {
    /// <summary>
    /// The service reference of the service's admin contract: the client and the data types as they
    /// travel. Names and namespaces match the service's own types.
    /// </summary>
    [ServiceContract(Name = "IWCFServiceAbs", ConfigurationName = "BotFenceService.IWCFServiceAbs")]
    public interface IWCFServiceAbs
        {
        /// <summary>
        /// An OperationContract with no Name takes the method name as the operation name, so the
        /// exact casing, such as getVersion or Reconnect_to_log, is what the service must match.
        /// </summary>
        [OperationContract]
        cAbsSettings LoadConfig();

        [OperationContract]
        void SaveConfig(cAbsSettings config);

        [OperationContract]
        string getVersion();

        [OperationContract]
        string getNextLogLine();

        [OperationContract]
        void Reconnect_to_log();

        [OperationContract]
        IPA_Stats getStatistics();
        }

    /// <summary>
    /// Each member hands its arguments straight to Channel and returns its result unchanged. No
    /// constructor is declared here, so only the parameterless one exists, and it reads the
    /// endpoint configured for BotFenceService.IWCFServiceAbs.
    /// </summary>
    public class WCFServiceAbsClient : ClientBase<IWCFServiceAbs>, IWCFServiceAbs
        {
        public cAbsSettings LoadConfig()
            {
            return Channel.LoadConfig();
            }

        public void SaveConfig(cAbsSettings config)
            {
            Channel.SaveConfig(config);
            }

        public string getVersion()
            {
            return Channel.getVersion();
            }

        public string getNextLogLine()
            {
            return Channel.getNextLogLine();
            }

        public void Reconnect_to_log()
            {
            Channel.Reconnect_to_log();
            }

        public IPA_Stats getStatistics()
            {
            return Channel.getStatistics();
            }
        }

    /// <summary>
    /// The licensing fields sit on their own base contract, so they are serialized in this
    /// contract's namespace, apart from the derived settings.
    /// </summary>
    [DataContract(Name = "Settings_with_Licensing", Namespace = "http://schemas.datacontract.org/2004/07/Seldenix")]
    public class Settings_with_Licensing1
        {
        [DataMember] public string ID;
        [DataMember] public string Code;
        [DataMember] public string Init;
        [DataMember] public string Activationcode;
        [DataMember] public string LicensedUntil;
        [DataMember] public bool Warned_about_5_days_left;
        [DataMember] public bool Warned_about_license_expired;
        }

    [DataContract(Name = "cAbsSettings", Namespace = "http://schemas.datacontract.org/2004/07/BotFenceService")]
    public class cAbsSettings : Settings_with_Licensing1
        {
        [DataMember] public string Admin_Email;
        [DataMember] public bool Email_each_listing;
        [DataMember] public bool Email_daily;
        [DataMember] public bool Email_weekly;
        [DataMember] public int attack_trigger_1h;
        [DataMember] public int attack_trigger_24h;
        [DataMember] public int botnet_trigger_1h;
        [DataMember] public int botnet_trigger_24h;
        [DataMember] public int hours_blocked;
        [DataMember] public int hours_blocked_repeats;
        [DataMember] public int MaxLogfileLines;
        [DataMember] public int DeleteLogfilesAfterNrDays;
        [DataMember] public bool Monitor_Windows;
        [DataMember] public bool Monitor_SQLServer;
        [DataMember] public bool Monitor_Exchange;
        [DataMember] public string Exchange_Logfolder;
        [DataMember] public bool Monitor_FTP;
        [DataMember] public string FTP_Foldername;
        [DataMember] public bool Monitor_Filezilla;
        [DataMember] public string Filezilla_Filename;
        /// <summary>
        /// Both dates are non-nullable, so a settings object whose dates were never set carries
        /// DateTime.MinValue in them.
        /// </summary>
        [DataMember] public DateTime Last_daily_email;
        [DataMember] public DateTime Last_weekly_email;
        [DataMember] public bool DailyLogfiles;
        [DataMember] public cIPrange[] NeverBlock_IPranges;
        [DataMember] public string[] NeverBlock_Accounts;
        [DataMember] public bool NotifyOnLicenseExpired;
        [DataMember] public string LicenseNotificationEmail;
        }

    [DataContract(Name = "cIPrange", Namespace = "http://schemas.datacontract.org/2004/07/Seldenix")]
    public class cIPrange
        {
        [DataMember] public long startIP;
        [DataMember] public long endIP;
        }

    [DataContract(Name = "IPA_Stats", Namespace = "http://schemas.datacontract.org/2004/07/BotFenceService")]
    public class IPA_Stats
        {
        [DataMember] public int NumAttacks1h;
        [DataMember] public int NumAttacks24h;
        [DataMember] public int NumTotalIPsBlocked;
        [DataMember] public string[] Top10CountriesNames;
        [DataMember] public int[] Top10CountriesIPs;
        [DataMember] public int NumIPs1h;
        [DataMember] public int NumIPs24h;
        }
    }
