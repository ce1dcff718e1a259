/*
 * Detects failed logins in Windows event logs and in FTP, Filezilla and Exchange log files, and
 * adds IPs over per-IP or per-user-name limits to a firewall rule until a set number of hours has
 * passed. Start_Threads runs four loops over static lists, each behind its own lock object.
 * Parsers queue attacks in new_Attacks; fast_Check_Attacks blocks at once from one-hour caches,
 * while slow_Check_Attacks merges the queue into Attacks and rechecks 1- and 24-hour windows. New
 * blocks wait in new_BlockedIPs for a location lookup before moving to BlockedIPs; the lists
 * persist as XML files beside the assembly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Net;
using System.Globalization;
using System.Threading;
using Seldenix;
using BotFenceService.Resources;
using BotFenceService.atz;
using BotFenceService.pcn;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace BotFenceService
{
    public partial class AbsService : ServiceBase, IWCFServiceAbs
    {

        /// <summary>
        /// Host for the IWCFServiceAbs contract implemented by this class. ServiceMain recreates it
        /// whenever it faults or a rebuild failed, and also every pass where more than 5 minutes
        /// have gone by since the last pass. OnStop closes it and sets it to null.
        /// </summary>
        public static ServiceHost WCFserviceHost = null;
        /// <summary>
        /// Second WCF host, for the BotFenceWFCService type. It follows the same cycle as
        /// WCFserviceHost: opened in ServiceMain, rebuilt by the main loop when it is null, faulted
        /// or a pass started more than 5 minutes after the previous one, and closed and set to null
        /// in OnStop.
        /// </summary>
        public static ServiceHost BotFenceWFCServiceHost = null;

        public static string Program_Versionstring;

        /// <summary>
        /// Passed to every Add_IP_to_Firewall_Rule call in this class, so all automatic blocks go
        /// to the rule named by this localized text.
        /// </summary>
        private static string FirewallRuleDescription = Strings.strFirewallRuleDescription;

        /// <summary>
        /// Settings shared by all threads. Start_Threads loads them before any thread exists, and
        /// ServiceMain reloads them when Main_Reread_Settings is set. Each worker loop waits while
        /// Admin_Email is empty.
        /// </summary>
        public static cAbsSettings Config;
        /// <summary>
        /// Is_valid gates firewall changes, admin notifications and the new-block log lines. While
        /// it is false, attacks are still counted and BlockedIP entries are still created, but no
        /// IP is added to the firewall rule.
        /// </summary>
        public static Abs_Licensing License;
        /// <summary>
        /// Byte offset in the copied Filezilla log where the previous parse stopped. The next read
        /// starts 500 bytes before it, or at 0 when the offset is 500 or less or larger than the
        /// current file.
        /// </summary>
        private static long Last_Filezilla_File_Position = 0;

        /// <summary>
        /// Set by the WCF SaveConfig call. ServiceMain reloads Config on its next pass, which comes
        /// within about 2 s, and then clears the flag. The configuration wait loop at startup does
        /// the same.
        /// </summary>
        public static bool Main_Reread_Settings = false;

        // the list of attacks we've seen until we analyzed them:
        private static object Attacks_lock = new Object();
        /// <summary>
        /// Every attack that slow_Check_Attacks has merged from new_Attacks. The per-period checks,
        /// Cache1hEvents, the email reports and calc_Statistics all read this list, so an attack
        /// still waiting in new_Attacks is not seen by them. Entries older than 7 days are removed
        /// at startup and after each daily email.
        /// </summary>
        private static List<AttackEntry> Attacks = new List<AttackEntry>();
        // every night we write attacks to disk, then delete any attack older than 7 days
        private static DateTime Attacks_read_until = DateTime.Now; // we want no duplicates when reading events on startup, so once we read 7 days of attacks we don't want to read any more recent than this

        // new attacks are written here, no longer in attacks:
        private static object new_Attacks_lock = new Object();
        /// <summary>
        /// Event-log, Filezilla, FTP and Exchange parsers and AddAttack append here under
        /// new_Attacks_lock. slow_Check_Attacks moves the whole list into Attacks and clears it, so
        /// the list grows for at most one slow-check interval, normally 5 minutes.
        /// </summary>
        private static List<AttackEntry> new_Attacks = new List<AttackEntry>();

        private static object BlockedIPs_lock = new Object();
        /// <summary>
        /// IPs currently in the firewall rule, with country, location, attack count and whether the
        /// admin was told. Entries arrive through ServicenewBlocks or, at startup, from
        /// BlockedIPs.xml and the firewall rule; slow_Check_Attacks removes them after
        /// hours_blocked, or hours_blocked_repeats for repeat offenders.
        /// </summary>
        private static List<BlockedIP> BlockedIPs = new List<BlockedIP>();

        private static object new_BlockedIPs_lock = new Object();
        /// <summary>
        /// Appended by fast_Check_Attacks and check_attacks_for_period and emptied from the front
        /// by ServicenewBlocks. In each place that holds both locks, BlockedIPs_lock is taken
        /// before new_BlockedIPs_lock.
        /// </summary>
        private static List<BlockedIP> new_BlockedIPs = new List<BlockedIP>(); // the list of IPs we just blocked & have not determined country, limit, etc. of yet

        private static object Block_unblock_events_lock = new Object();
        /// <summary>
        /// History of block events (block true) and unblock events (block false), saved to
        /// block_unblock_events.xml. More than one block event for an IP makes it a repeat
        /// offender, which extends its block to hours_blocked_repeats and changes the block-period
        /// text in the notification email.
        /// </summary>
        private static List<Block_unblock_event> Block_unblock_events = new List<Block_unblock_event>();

        private static object AttackIPscached_lock = new Object();
        /// <summary>
        /// Per IP, the number of attacks seen in the last hour. Cache1hEvents rebuilds it from
        /// Attacks and fast_Check_Attacks adds one per new attack, so the fast check compares
        /// against attack_trigger_1h without scanning Attacks.
        /// </summary>
        private static List<AttackIPcached> AttackIPscached = new List<AttackIPcached>();

        private static object AttackedUsersCached_lock = new Object();
        /// <summary>
        /// Per user name, the distinct IPs that tried it in the last hour. Cache1hEvents builds it
        /// from Attacks and fast_Check_Attacks extends it; once a name has botnet_trigger_1h or
        /// more IPs, all of them are queued for blocking.
        /// </summary>
        private static List<AttackedUserCached> AttackedUsersCached = new List<AttackedUserCached>();

        private static object cur_stats_lock = new Object();
        /// <summary>
        /// Statistics returned to the UI by getStatistics. calc_Statistics replaces the whole
        /// object; between recalculations the parsers increment NumAttacks1h and NumAttacks24h
        /// directly, so these counts rise before the next full recount.
        /// </summary>
        private static IPA_Stats cur_stats = new IPA_Stats();

        /// <summary>
        /// Chosen once in ServiceMain from 0 to 58. The daily email goes out at minute
        /// random_minute of hour 0, the weekly one at minute random_minute of hour 6 on Mondays.
        /// </summary>
        private static int random_minute = 0;

        /// <summary>
        /// Set by fast_Check_Attacks after it queues a block. ServiceMain then runs
        /// slow_Check_Attacks on its next pass instead of waiting for the 5-minute interval, and
        /// clears the flag first.
        /// </summary>
        private static bool do_check_attacks_ASAP = false;

        /// <summary>
        /// Watcher for event ID 4625 in the Security log; logWatcher2 and logWatcher3 watch IDs
        /// 18456 and 1035 in the Application log. recreate_log_watchers replaces all three every 15
        /// minutes and routes their events to LogWatcher_EventRecordWritten.
        /// </summary>
        private static EventLogWatcher logWatcher1 = null;
        private static EventLogWatcher logWatcher2 = null;
        private static EventLogWatcher logWatcher3 = null;

        /// <summary>
        /// False until ServiceMain's first Cache1hEvents call finishes after the startup scan.
        /// Until then ServiceScanfiles and ServicenewBlocks do no work, ServiceCache1hEvents skips
        /// its rebuild and fast_Check_Attacks returns at once, so no cache is used before it has
        /// been built from Attacks.
        /// </summary>
        private static bool did_first_Cache1hEvents = false;

        /// <summary>
        /// The firewall calls in this class go through static members of cBotFenceFirewall.
        /// </summary>
        private static cBotFenceFirewall BotFenceFirewall = new cBotFenceFirewall();

        /// <summary>
        /// WCF creates its own instances of this type for contract calls, because ServiceHost is
        /// given typeof(AbsService); the state those calls and the worker threads share is
        /// therefore kept in static fields.
        /// </summary>
        public AbsService()
        {
            ServiceName = "BotFenceService";
            InitializeComponent();
        }


        /// <summary>
        /// Returns as soon as Start_Threads has launched the workers, so the service reports as
        /// started while ServiceMain is still doing its startup scan.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            debuglog("OnStart");

            Start_Threads();
        }

        /// <summary>
        /// Closes both WCF hosts first so no further UI calls arrive, then signals the shutdown
        /// event and waits for the main, scan and new-blocks threads.
        /// </summary>
        protected override void OnStop()
        {
            debuglog("OnStop");

            if (WCFserviceHost != null)
            {
                WCFserviceHost.Close();
                WCFserviceHost = null;
            }
            if (BotFenceWFCServiceHost != null)
            {
                BotFenceWFCServiceHost.Close();
                BotFenceWFCServiceHost = null;
            }
            // Each worker loop waits on this event between passes; once it is set, WaitOne returns
            // true and the loop breaks after its current pass.
            Abs_shutdownEvent.Set();
            // Join with a 10000 ms timeout gives up after 10 s if a thread is still busy, for
            // example in the startup scan, and OnStop then carries on with the next thread.
            Abs_thread_Main.Join(10000);
            Abs_thread_Scanfiles.Join(10000);
            Abs_thread_newBlocks.Join(10000);
        }

        // threads for auto-blocking & admin email loop
        protected Thread Abs_thread_Main = null;

        // File scanning loop
        protected Thread Abs_thread_Scanfiles = null;

        // thread for when *new* blocks happen
        protected Thread Abs_thread_newBlocks = null;

        // thread for caching 1h events (speeds WEB UI)
        protected Thread Abs_thread_cache1hevents = null;

        /// <summary>
        /// Manual-reset, so after Set it stays signalled and every waiting thread sees it, not just
        /// the first one.
        /// </summary>
        protected ManualResetEvent Abs_shutdownEvent = null;


        /// <summary>
        /// Config must be loaded before Abs_Licensing receives it and before any thread starts,
        /// since every worker reads Config at once.
        /// </summary>
        public void Start_Threads()
        {
            debuglog("Start_Threads");

            Config = new cAbsSettings();
            Config.LoadSettings(true);

            License = new Abs_Licensing("AUTOBLOK", Config);
            // A false result from At_Program_Start only logs strEvalEnds; the service keeps
            // starting either way, and Is_valid gates the later actions.
            if (!License.At_Program_Start())
            {
                log(Strings.strEvalEnds);
            }
            License.Maybe_warn_about_license_expired();

            // we might be forcing a different language:
            Force_language();

            // Four loops, each run on its own thread: ServiceMain, ServiceScanfiles,
            // ServicenewBlocks and ServiceCache1hEvents.
            ThreadStart MainThreadFunc = new ThreadStart(ServiceMain);
            ThreadStart ThreadScanFunc = new ThreadStart(ServiceScanfiles);
            ThreadStart ThreadnewBlocksFunc = new ThreadStart(ServicenewBlocks);
            ThreadStart Threadcache1hEventsFunc = new ThreadStart(ServiceCache1hEvents);

            Abs_shutdownEvent = new ManualResetEvent(false);

            Abs_thread_Main = new Thread(MainThreadFunc);
            // Each thread gets the starting thread's UI culture so the Strings resources resolve
            // to the same language; each worker also calls Force_language when it begins.
            Abs_thread_Main.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Abs_thread_Scanfiles = new Thread(ThreadScanFunc);
            Abs_thread_Scanfiles.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Abs_thread_newBlocks = new Thread(ThreadnewBlocksFunc);
            Abs_thread_newBlocks.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Abs_thread_cache1hevents = new Thread(Threadcache1hEventsFunc);
            Abs_thread_cache1hevents.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            Abs_thread_Main.Start();
            Abs_thread_Scanfiles.Start();
            Abs_thread_newBlocks.Start();
            Abs_thread_cache1hevents.Start();

            Program_Versionstring = "v" + Assembly.GetCallingAssembly().GetName().Version.ToString(3);
            log(String.Format(Strings.strServiceStarted, Program_Versionstring));
        }


        /// <summary>
        /// Sets only the calling thread's UI culture, which is why each worker loop and the
        /// event-log callback call it themselves. An empty force_language leaves the culture as it
        /// is; a name CultureInfo does not accept makes its constructor throw.
        /// </summary>
        public void Force_language()
        {
            if (Config.force_language != "")
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Config.force_language);
            }
        }

        /// <summary>
        /// Builds three EventLogWatcher objects, each subscribed to LogWatcher_EventRecordWritten,
        /// and enables them only after all three exist. An EventLogException, for example from a
        /// missing log, is only written to the debug log, and the watchers created before it stay
        /// as they were.
        /// </summary>
        private void recreate_log_watchers()
        {
            debuglog("(Re-)creating log watchers");
            try
            {
                if (logWatcher1 != null)
                {
                    logWatcher1.Enabled = false; // if not done the system "forgets"?
                }
                // XPath filter on the event's System/EventID; 4625 is the Windows failed-logon
                // event.
                String strQuery = "*[System/EventID=4625]";
                // TolerateQueryErrors lets the watcher start even when part of the query cannot be
                // run.
                logWatcher1 = new EventLogWatcher(new EventLogQuery("Security", PathType.LogName, strQuery) { TolerateQueryErrors = true });
                logWatcher1.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(LogWatcher_EventRecordWritten);
                //
                // -------- login attack against MS SQL (through RDP, for example):
                //
                if (logWatcher2 != null)
                {
                    logWatcher2.Enabled = false; // if not done the system "forgets"?
                }
                // source: MSSQLSERVER
                // Event ID:18456
                // Login failed for user 'xxx'
                strQuery = "*[System/EventID=18456]";
                logWatcher2 = new EventLogWatcher(new EventLogQuery("Application", PathType.LogName, strQuery) { TolerateQueryErrors = true });
                logWatcher2.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(LogWatcher_EventRecordWritten);

                //
                // -------- login attack against EXCHANGE MAIL access
                //
                if (logWatcher3 != null)
                {
                    logWatcher3.Enabled = false; // if not done the system "forgets"?
                }
                // source: MSExchange OWA
                // Event ID: 1035
                // The Exchange Server computer (CAS/Mailbox Server) failed to start TLS negotiation with the remote SMTP server
                strQuery = "*[System/EventID=1035]";
                logWatcher3 = new EventLogWatcher(new EventLogQuery("Application", PathType.LogName, strQuery) { TolerateQueryErrors = true });
                logWatcher3.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(LogWatcher_EventRecordWritten);

                //
                // no more log watchers needed
                //

                logWatcher1.Enabled = true;
                // Enabled is switched on after all three watchers are built, so no event reaches
                // LogWatcher_EventRecordWritten while the fields are still being replaced.
                logWatcher2.Enabled = true;
                logWatcher3.Enabled = true;
            }
            catch (EventLogException exc)
            {
                debuglog("Exception while setting up logwatcher: " + exc.ToString());
            }
        }
        /// <summary>
        /// Reads all stored 4625 events from Security and all 18456 and 1035 events from
        /// Application in turn, passing each to Parse_Event with show_in_log false. Parse_Event
        /// drops records older than Attacks_read_until, so events already saved in attacks.xml are
        /// not added again. Any exception ends the whole scan, skipping the sources not yet read.
        /// </summary>
        private void Scan_old_Eventlogs()
        {
            try
            {
                //
                // login from Windows GUI
                //
                log(Strings.strScanningEventlogLogin);
                String strQuery = "*[System/EventID=4625]";
                EventLogReader logReader = new EventLogReader(new EventLogQuery("Security", PathType.LogName, strQuery));
                for (EventRecord eventInstance = logReader.ReadEvent(); null != eventInstance; eventInstance = logReader.ReadEvent())
                {
                    // Properties index 5 and 19 are the same ones Parse_Event reads for the user
                    // name and the source IP of a 4625 event.
                    debuglog(eventInstance.TimeCreated.ToString() + ": Login " + eventInstance.Properties[5].Value.ToString() + " from IP " + eventInstance.Properties[19].Value.ToString());
                    Parse_Event(eventInstance, false);
                }

                //
                // login attack against MS SQL (through RDP, for example):
                //
                log(Strings.strScanningEventlogSQL);
                // source: MSSQLSERVER
                // Event ID:18456
                // Login failed for user 'xxx'
                strQuery = "*[System/EventID=18456]";
                logReader = new EventLogReader(new EventLogQuery("Application", PathType.LogName, strQuery));
                for (EventRecord eventInstance = logReader.ReadEvent(); null != eventInstance; eventInstance = logReader.ReadEvent())
                {
                    // Every 18456 record is passed on; Parse_Event itself checks
                    // Monitor_SQLServer, so with monitoring off the loop still reads the log but
                    // records nothing.
                    Parse_Event(eventInstance, false);
                }
                //
                // EXCHANGE attacks
                //
                log(Strings.strScanningEventlogExchange);
                // source: MSExchange OWA
                // Event ID: 1035
                // The Exchange Server computer (CAS/Mailbox Server) failed to start TLS negotiation with the remote SMTP server
                strQuery = "*[System/EventID=1035]";
                logReader = new EventLogReader(new EventLogQuery("Application", PathType.LogName, strQuery));
                for (EventRecord eventInstance = logReader.ReadEvent(); null != eventInstance; eventInstance = logReader.ReadEvent())
                {
                    Parse_Event(eventInstance, false);
                }
            }
            catch (Exception exc)
            {
                log(Strings.strErrorAccessEventlog);
                debuglog("exception in access to eventlogs:\n" + exc.ToString());
            }
        }

        // the always-running loop of this program:
        public void ServiceMain()
        {
            // Startup runs in a fixed order: open WCF hosts, wait for Admin_Email, load the
            // history files, merge firewall IPs, scan logs, build caches and statistics, save,
            // start the log watchers, then loop every 2 s.
            Force_language();

            debuglog("ServiceMain");

            // randomize "random"
            var now = DateTime.Now;
            // Seeded with the current millisecond (0 to 999); Next(0, 59) returns 0 to 58, so the
            // scheduled emails never use minute 59.
            random_minute = new System.Random(now.Millisecond).Next(0, 59);

            TimeSpan waittime = new TimeSpan(0, 0, 0, 2, 0); // normal wait loop: 2 s

            // open service
            if (WCFserviceHost != null)
            {
                WCFserviceHost.Close();
            }
            // Opened before the configuration wait so the UI can connect and send settings through
            // SaveConfig while Admin_Email is still empty.
            WCFserviceHost = new ServiceHost(typeof(AbsService));
            WCFserviceHost.Open();
            if (BotFenceWFCServiceHost != null)
            {
                BotFenceWFCServiceHost.Close();
            }
            BotFenceWFCServiceHost = new ServiceHost(typeof(BotFenceWFCService));
            BotFenceWFCServiceHost.Open();


            //
            // wait for configuration to be done
            //
            if (Config.Admin_Email == "")
            {
                // The service idles here until an admin email is saved. SaveConfig sets
                // Main_Reread_Settings, which this loop uses to reload Config; a shutdown signal
                // returns without any scanning.
                log(Strings.strWaitingForConfig);
                while (Config.Admin_Email == "")
                {
                    if (Main_Reread_Settings)
                    {
                        Config.LoadSettings(true);
                    }
                    Main_Reread_Settings = false;
                    // WaitOne returns true when the shutdown event is set, otherwise false after
                    // the 2 s wait.
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        debuglog("Exiting main loop before starting really");
                        return;
                    }
                }
            }
            // The hosts were just opened, so the rebuild clock starts now. The email check and the
            // slow attack check start a day back so both run on the first pass of the main loop.
            DateTime last_servicehost_construction = DateTime.Now;
            DateTime last_email_check = DateTime.Now.AddDays(-1);
            DateTime last_CheckAttacks = DateTime.Now.AddDays(-1);
            // Placeholders only; both lists are replaced a few lines below by the saved file
            // contents.
            Attacks = new List<AttackEntry>();
            BlockedIPs = new List<BlockedIP>();

            // we want a list of block/unblock events we have done, to ignore reblocking an already blocked IP:
            lock (Block_unblock_events_lock)
            {
                // Loaded before any block or unblock happens, so repeat-offender counts in Execute
                // and slow_Check_Attacks include blocks from earlier runs.
                Block_unblock_events = Read_block_unblock_events();
            }

            log(Strings.strReadingAttacksList);
            // Read_Attacks_from_file returns an empty list when attacks.xml is missing or cannot
            // be read.
            Attacks = Read_Attacks_from_file();
            // we don't need/want longer than 7 days:
            Attacks.RemoveAll(aa => aa.timestamp < DateTime.Now.AddDays(-7));
            // Attacks_read_until becomes the newest saved attack's timestamp, or 7 days ago when
            // none are saved. The parsers skip anything earlier, so re-read logs don't duplicate
            // saved attacks: with the newest saved at 10:15, a 10:14 event is ignored and a 10:16
            // one is kept.
            var newest_attack = Attacks.OrderBy(a => a.timestamp).LastOrDefault();
            Attacks_read_until = DateTime.Now.AddDays(-7);
            if (newest_attack != null)
            {
                Attacks_read_until = newest_attack.timestamp;
            }
            log(String.Format(Strings.strFoundAttacks, Attacks.Count));

            log(Strings.strReadingBlockedIPs);
            // Returns an empty list when BlockedIPs.xml is missing or unreadable; the firewall
            // merge below then supplies the entries.
            BlockedIPs = Read_blocked_IPs_from_file();
            debuglog("read " + BlockedIPs.Count().ToString());

            // we also read the firewall rule IPs in from our own file; those IPs were listed by bot fence... so if an error occured we can use our file:
            cBotFenceFirewall.Read_IPsinFirewall_from_file();

            log(Strings.strComparingWithFirewallIPs);
            ArrayList IPsFromFirewall = cBotFenceFirewall.Read_blocked_IPs_from_Firewall_Rule();
            debuglog("read " + IPsFromFirewall.Count.ToString());
            foreach (String rlip in IPsFromFirewall)
            {
                if (rlip == "255.255.255.255") continue;
                // Compared as numbers after IPstr_to_long, so the rule's text form and the saved
                // numeric form of the same address match.
                if (BlockedIPs.Exists(b_ip => b_ip.IP == cIPrange.IPstr_to_long(rlip)))
                {
                    debuglog(rlip + " already known");
                    continue;
                }
                var b_ip = new BlockedIP();
                b_ip.IP = cIPrange.IPstr_to_long(rlip);
                b_ip.when_listed = DateTime.Now;
                b_ip.Target = Strings.strUnknownIPFromFirewall;
                b_ip.Username = "";
                debuglog("getting country info for (probably imported) ip " + cIPrange.long_to_IPstr(b_ip.IP));
                String location = "";
                String countryname = "";
                try
                {
                    // The location text is the country, then the region only for ISO "US" or "CA"
                    // when it is set, then the city. For example Country "Canada", ISO "CA",
                    // Region "Ontario", City "Toronto" gives "Canada, Ontario, Toronto". A null
                    // result or an exception leaves both strings empty.
                    IatzClient location_db = new IatzClient();
                    sLocation my_location = location_db.GetMyLocationData(cIPrange.long_to_IPstr(b_ip.IP));
                    if (my_location != null)
                    {
                        location = location + my_location.Country + ", ";
                        if ((my_location.ISO == "US") || (my_location.ISO == "CA"))
                        {
                            if (my_location.Region != "")
                            {
                                location = location + my_location.Region + ", ";
                            }
                        }
                        location = location + my_location.City;
                        countryname = my_location.Country;
                    }
                }
                catch (Exception exc)
                {
                    debuglog("Exception when looking up location: " + exc.ToString());
                }
                b_ip.Country = countryname;
                b_ip.Location = location;
                debuglog("found: " + b_ip.Country + "/" + b_ip.Location);

                BlockedIPs.Add(b_ip);
            }

            log(String.Format(Strings.strFoundListedIPs, BlockedIPs.Count()));

            // Created before the first file parse; Parse_FTP_Logfile and
            // Parse_Exchange_Receive_Logfile keep one entry per log file path here.
            Logfiles_and_LastDates = new List<Logfile_and_LastDate>();

            // scan system event log
            Scan_old_Eventlogs();

            // show_in_log false keeps the startup backlog out of the UI log while still queueing
            // the attacks. did_first_Cache1hEvents is still false here, so fast_Check_Attacks
            // blocks nothing; this backlog is first judged by the first slow_Check_Attacks in the
            // loop.
            Parse_Exchange_Receivelog(false);       // do not show this as we're still loading/starting (info about this is not necessary for user)
            Parse_Filezilla(false);       // do not show this as we're still loading/starting (info about this is not necessary for user)
            Parse_FTP(false);       // do not show this as we're still loading/starting (info about this is not necessary for user)

            // we're done with the attacks we've read from the logs, fill the cache for WCF requests
            Cache1hEvents();

            // calculate statistics
            calc_Statistics();

            lock (BlockedIPs_lock)
            {
                // Saving now keeps the location data looked up for firewall-imported IPs, so the
                // next start does not look them up again.
                Write_blocked_IPs_to_file(BlockedIPs);
            }
            Write_Attacks_to_file();

            log(Strings.strFinishedInitialScan);
            log(Strings.strNowCheckingNewEvents);

            recreate_log_watchers();     // *after* having done the initial scan

            // The watchers created just above count as fresh, so the first rebuild comes 15
            // minutes later.
            DateTime last_log_watchers = DateTime.Now;
            do_check_attacks_ASAP = false;

            while (true)
            {
                if (Main_Reread_Settings)
                {
                    Config.LoadSettings(true);
                }
                Main_Reread_Settings = false;
                // After more than 15 minutes the watchers are replaced, which also restarts
                // delivery if a watcher has stopped reporting events.
                if ((DateTime.Now - last_log_watchers).TotalMinutes > 15)
                {
                    last_log_watchers = DateTime.Now;
                    recreate_log_watchers();
                }
                // the following *might* help overcome "sleep" problems:
                if ((DateTime.Now - last_email_check).TotalMinutes > 5)
                {
                    // Runs on the first pass, since last_email_check starts a day back, and then
                    // every 5 minutes.
                    License.Maybe_warn_about_5_days_trial_left();
                    License.Maybe_warn_about_license_expired();
                    last_email_check = DateTime.Now;
                    if (!License.Is_valid())
                    {
                        log(Strings.strTrialExpired);
                    }
                }

                // Also rebuilt every 5 minutes, not only when faulted, and again on the next pass
                // when an earlier rebuild failed and left the field null.
                if (((DateTime.Now - last_servicehost_construction).TotalMinutes > 5) || (WCFserviceHost == null) || (WCFserviceHost.State == CommunicationState.Faulted))
                {
                    debuglog("Recreating service host because comm state faulted or longer than 5 minutes out sleeping");
                    try
                    {
                        if (WCFserviceHost != null)
                        {
                            WCFserviceHost.Close();
                        }

                        WCFserviceHost = new ServiceHost(typeof(AbsService));
                        WCFserviceHost.Open();
                    }
                    catch (Exception exc)
                    {
                        // Leaving the field null makes the condition above true on the next pass,
                        // so a failed rebuild is retried every 2 s until it succeeds.
                        WCFserviceHost = null;
                        debuglog("Exception recreating wcf service after sleeping: " + exc.ToString());
                    }
                }

                if (((DateTime.Now - last_servicehost_construction).TotalMinutes > 5) || (BotFenceWFCServiceHost == null) || (BotFenceWFCServiceHost.State == CommunicationState.Faulted))
                {
                    debuglog("Recreating BotFenceWFCServiceHost host because comm state faulted or longer than 5 minutes out sleeping");
                    try
                    {
                        if (BotFenceWFCServiceHost != null)
                        {
                            BotFenceWFCServiceHost.Close();
                        }

                        BotFenceWFCServiceHost = new ServiceHost(typeof(BotFenceWFCService));
                        BotFenceWFCServiceHost.Open();
                    }
                    catch (Exception exc)
                    {
                        BotFenceWFCServiceHost = null;
                        debuglog("Exception recreating BotFenceWFCServiceHost after sleeping: " + exc.ToString());
                    }
                }
                // Reset on every pass, so the "more than 5 minutes" test fires only when one pass
                // began over 5 minutes after the previous one, as after a long slow check or a
                // system sleep.
                last_servicehost_construction = DateTime.Now;

                // Runs when more than 5 minutes have passed or fast_Check_Attacks asked for it.
                // The flag is cleared before the check, so a request made during the check causes
                // another run on the next pass.
                if ((((DateTime.Now - last_CheckAttacks).TotalMinutes > 5) || do_check_attacks_ASAP))
                {
                    do_check_attacks_ASAP = false;
                    slow_Check_Attacks();
                    // do statistics after every slow attack check
                    calc_Statistics();
                    last_CheckAttacks = DateTime.Now;
                }

                try
                {
                    // The 2 s wait doubles as the shutdown check; Execute runs only when the wait
                    // timed out.
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        break;
                    }

                    Execute();
                }
                catch (Exception exc)
                {
                    // Any exception from the wait or Execute is logged and the loop continues with
                    // the next pass.
                    debuglog("Exception in main loop: " + exc.ToString());
                }
            }
            debuglog("Exiting main loop");
        }

        /// <summary>
        /// Called about every 2 s by ServiceMain. Under BlockedIPs_lock it takes blocks not yet
        /// notified that are between 5 s and 1 h old, marks them notified, records a block event
        /// and emails the admin if configured; any change saves the three XML files. It then checks
        /// the daily and weekly email schedules.
        /// </summary>
        public void Execute()
        {
            bool updated = false;
            lock (BlockedIPs_lock)
            {
                // check for new blocks and notify about them
                foreach (BlockedIP bip in BlockedIPs)
                {
                    if (bip.User_notified) continue;

                    if (DateTime.Now < bip.when_listed.AddSeconds(5)) continue; // wait 5 more seconds before notifying to let all new thread data finish filling the object

                    // With these two tests, an IP listed at 12:00:00 is picked up on the first
                    // pass between 12:00:05 and 13:00:00; one listed more than an hour earlier is
                    // left as it is.
                    if (DateTime.Now > bip.when_listed.AddHours(1)) continue; // don't sent emails for old entries (we're scanning our lastest 7 days)

                    // Marked before sending, so a failed email is not retried on later passes.
                    bip.User_notified = true;
                    updated = true;
                    //
                    // notify
                    //
                    string notification = "";
                    if (bip.Location != "")
                    {
                        notification = notification + bip.IP + " (" + bip.Location + ")\n";
                    }
                    else
                    {
                        notification = notification + bip.IP + "\n";
                    }

                    // we want a list of blocked and unblocked IPs (to ignore blocking again an already blocked IP):
                    Block_unblock_event event_in_list = new Block_unblock_event(bip);
                    event_in_list.block = true;
                    lock (Block_unblock_events_lock)
                    {
                        Block_unblock_events.Add(event_in_list);
                    }

                    // now send the email to admin
                    if ((Config.Admin_Email != "")
                        && (Config.Email_each_listing)
                        && (License.Is_valid())
                        )
                    {
                        try
                        {
                            debuglog("Sending Email about " + cIPrange.long_to_IPstr(bip.IP));
                            bool repeat_offender = false;
                            lock (Block_unblock_events_lock)
                            {
                                // More than one block event for this IP, counting the one just
                                // added. An IP blocked last week and again now has two events, so
                                // the email shows the repeat-offender period hours_blocked_repeats
                                // instead of hours_blocked.
                                repeat_offender = (Block_unblock_events.Count(a => (a.IP == bip.IP) && (a.block == true)) > 1);
                            }

                            // The template file named by Strings.ReportFilename is read from the
                            // assembly folder and each $name$ placeholder is replaced by plain
                            // text substitution. A missing file throws into the catch below, and
                            // no email is sent for this IP.
                            String report_template = System.IO.File.ReadAllText(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + Strings.ReportFilename);
                            report_template = report_template.Replace("$servername$", System.Environment.MachineName);
                            report_template = report_template.Replace("$ip$", cIPrange.long_to_IPstr(bip.IP));
                            report_template = report_template.Replace("$geo$", bip.Location);
                            report_template = report_template.Replace("$logins$", bip.Count.ToString());
                            report_template = report_template.Replace("$target$", string.Format(Strings.strTargetCommaAccount, bip.Target, bip.Username));
                            report_template = report_template.Replace("$detectiontime$", System.DateTime.Now.ToString());
                            if(!repeat_offender)
                            {
                                report_template = report_template.Replace("$blockperiod$", Config.hours_blocked.ToString());
                            } else
                            {
                                report_template = report_template.Replace("$blockperiod$", String.Format(Strings.strAccountRepeatOffender, Config.hours_blocked_repeats.ToString()));
                            }
                            report_template = report_template.Replace("$version$", Program_Versionstring);

                            // bkg.jpg from the assembly folder is attached once under content ID
                            // "bkgjpgID" with media type image/jpeg, so the HTML template can
                            // refer to it by that ID.
                            HTML_Email_Resource[] Email_resources = new HTML_Email_Resource[1];
                            Email_resources[0] = new HTML_Email_Resource();
                            Email_resources[0].contentID = "bkgjpgID";
                            using (FileStream fileStream = new FileStream(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\bkg.jpg",
                              FileMode.Open, FileAccess.Read))
                            {
                                Email_resources[0].bytes = new byte[fileStream.Length];
                                fileStream.Read(Email_resources[0].bytes, 0, (int)fileStream.Length);
                            }
                            Email_resources[0].mediatype = "image/jpeg";

                            pcn.InotificationsClient Notification_MyCron = new InotificationsClient();
                            Notification_MyCron.Send_HTML_Email("info@botfence.example", Config.Admin_Email, String.Format(Strings.strEmailReportSubject, cIPrange.long_to_IPstr(bip.IP)),
                                   report_template, Email_resources);
                        }
                        catch (Exception exc)
                        {
                            debuglog("Exception when sending email: " + exc.ToString());
                        }
                    }
                }

                // Files are written only when at least one entry was marked notified in this pass.
                if (updated)
                {
                    Write_blocked_IPs_to_file(BlockedIPs);
                    lock (Block_unblock_events_lock)
                    {
                        Write_block_unblock_events(Block_unblock_events);
                    }
                    Write_Attacks_to_file();
                }
            }

            #region Daily

            // daily mail?
            if (Config.Email_daily)
            {
                // A daily email needs the last one to be more than 23.9 hours old, hour 0 and
                // minute random_minute. Passes come about every 2 s, but Send_Daily_Email stores
                // the send time first, so the next pass in the same minute fails the 23.9-hour
                // test; the next night, at the same minute 24 hours later, it passes again.
                if (Config.Last_daily_email < System.DateTime.Now.AddHours(-23.9))
                {
                    // send daily email shortly after midnight:
                    if (DateTime.Now.Hour == 0)
                    {
                        if (DateTime.Now.Minute == random_minute)
                        {
                            Send_Daily_Email();

                            // periodically delete Attackes older than 7 days:
                            lock (Attacks_lock)
                            {
                                // Pruning happens only after a daily email was sent.
                                // Write_Attacks_to_file takes Attacks_lock again; Monitor locks
                                // are re-entrant, so the same thread may do that while holding it.
                                Attacks.RemoveAll(aa => aa.timestamp < DateTime.Now.AddDays(-7));
                                Write_Attacks_to_file();
                            }
                        }
                    }
                }
            }
            #endregion Daily

            #region Weekly

            // weekly mail?
            if (Config.Email_weekly)
            {
                // Last_weekly_email is its own field, so daily emails do not hold this back.
                if (Config.Last_weekly_email < System.DateTime.Now.AddDays(-6.9))
                {
                    // send weekly email on Monday morning:
                    if (DateTime.Now.DayOfWeek == System.DayOfWeek.Monday)
                    {
                        // Monday at minute random_minute of hour 6. The 6.9-day threshold lets the
                        // following Monday's slot pass even when the previous send came a few
                        // seconds later within its minute.
                        if (DateTime.Now.Hour == 6)
                        {
                            if (DateTime.Now.Minute == random_minute)
                            {
                                Send_Weekly_Email();
                            }
                        }
                    }
                }
            }
            #endregion Weekly

        }


        //
        // monitor logfile for access
        // both ms-ftp and filezilla server save their logs in files approximately once per minute

        public void ServiceScanfiles()
        {
            Force_language();

            debuglog("ServiceScanfiles");

            // Passes run about every 2 s, but each parser re-reads a file only when its last write
            // time is later than the one recorded at the previous read, so most passes only check
            // timestamps.
            TimeSpan waittime = new TimeSpan(0, 0, 0, 2, 0); // normal wait loop: 2 s

            if (Config.Admin_Email == "")
            {
                // Waits like ServiceMain for an admin email but does not reload Config itself; it
                // relies on ServiceMain reloading it.
                while (Config.Admin_Email == "")
                {
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        debuglog("Exiting Scanfiles loop before starting really");
                        return;
                    }
                }
            }

            Last_Filezilla_Logread = DateTime.Now.AddHours(-1); // try to read an hour of data on startup

            while (true)
            {
                try
                {
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        break;
                    }
                    // did_first_Cache1hEvents is set only after ServiceMain's own startup parse
                    // has finished, so file parsing here starts after it and the two threads do
                    // not read the same files at startup.
                    if (did_first_Cache1hEvents)
                    {
                        Parse_Filezilla(true);
                        Parse_FTP(true);
                        Parse_Exchange_Receivelog(true);
                    }
                    else
                    {
                        debuglog("parse_files waits for first caching of 1h events");
                    }
                }
                catch (Exception exc)
                {
                    debuglog("Exception in Scanfiles loop: " + exc.ToString());
                }
            }
            debuglog("Exiting Scanfiles loop");


        }

        //
        // process newly blocked IPs (location lookup and log)
        //

        public void ServicenewBlocks()
        {
            Force_language();

            debuglog("ServicenewBlocks");

            // New blocks are picked up within about a second, so their location is normally known
            // before Execute's 5-second notification delay has passed.
            TimeSpan waittime = new TimeSpan(0, 0, 0, 1, 0); // normal wait loop: 1 s

            if (Config.Admin_Email == "")
            {
                // Same wait for an admin email as the other loops; shutdown during the wait
                // returns without processing anything.
                while (Config.Admin_Email == "")
                {
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        debuglog("Exiting newBlocks loop before starting really");
                        return;
                    }
                }
            }

            while (true)
            {
                try
                {
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        break;
                    }
                    if (did_first_Cache1hEvents)
                    {
                        // Drains the queue one entry at a time, oldest first, until it is empty,
                        // before waiting again.
                        while (new_BlockedIPs.Count > 0)
                        {
                            debuglog("new_BlockedIPs: " + new_BlockedIPs.Count.ToString());

                            BlockedIP bip = null;
                            lock (new_BlockedIPs_lock)
                            {
                                // The entry is read but stays in the list during the lookup, so
                                // fast_Check_Attacks and check_attacks_for_period still find the
                                // IP there and don't queue it a second time.
                                bip = new_BlockedIPs[0];
                            }

                            String location = "";
                            String countryname = "";
                            try
                            {
                                // The lookup is done with no lock held, so the other threads are
                                // not held up while it waits.
                                IatzClient location_db = new IatzClient();
                                sLocation my_location = location_db.GetMyLocationData(cIPrange.long_to_IPstr(bip.IP));
                                if (my_location != null)
                                {
                                    location = location + my_location.Country + ", ";
                                    if ((my_location.ISO == "US") || (my_location.ISO == "CA"))
                                    {
                                        if (my_location.Region != "")
                                        {
                                            location = location + my_location.Region + ", ";
                                        }
                                    }
                                    location = location + my_location.City;
                                    countryname = my_location.Country;
                                }
                            }
                            catch (Exception exc)
                            {
                                debuglog("Exception when looking up location: " + exc.ToString());
                            }

                            lock (BlockedIPs_lock)
                            {
                                lock (new_BlockedIPs_lock)
                                {
                                    // Only this thread removes entries and the others only append,
                                    // so index 0 is still the entry read above. Removal and
                                    // insertion happen under both locks, in the same order the
                                    // check methods use.
                                    new_BlockedIPs.RemoveAt(0);
                                    bip.Location = location;
                                    bip.Country = countryname;
                                    BlockedIPs.Add(bip);
                                }
                            }

                            // Per-IP blocks log target and user name; per-user-name blocks log the
                            // botnet message without a target.
                            if (License.Is_valid())
                            {
                                if (bip.BlockReason == eBlockReason.LimitPerIP)
                                {
                                    log(String.Format(Strings.strNewBlock, cIPrange.long_to_IPstr(bip.IP), location, bip.Count, bip.Target, bip.Username));
                                }
                                else
                                {
                                    log(String.Format(Strings.strNewBlockBotnet, cIPrange.long_to_IPstr(bip.IP), location, bip.Count, bip.Username));
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    debuglog("Exception in newBlocks loop: " + exc.ToString());
                }
            }
            debuglog("Exiting newBlocks loop");
        }

        //
        // cache events to query
        //
        public void ServiceCache1hEvents()
        {
            Force_language();

            debuglog("ServiceCache1hEvents");

            // After the first 5-minute wait the same interval repeats, so the one-hour caches are
            // rebuilt from Attacks every 5 minutes. A rebuild counts only attacks already merged
            // from new_Attacks, so recent ones still queued drop out of the counts until the next
            // slow check.
            TimeSpan waittime = new TimeSpan(0, 0, 5, 0, 0); // wait 5 mins in first loop to allow main service to do first attack scan

            if (Config.Admin_Email == "")
            {
                while (Config.Admin_Email == "")
                {
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        debuglog("Exiting ServiceCache1hEvents loop before starting really");
                        return;
                    }
                }
            }

            while (true)
            {
                try
                {
                    if (Abs_shutdownEvent.WaitOne(waittime, true))
                    {
                        break;
                    }
                    // Skipped until ServiceMain's first Cache1hEvents has run, so the first build
                    // always happens after the startup scan.
                    if (did_first_Cache1hEvents)
                    {
                        Cache1hEvents();
                    }
                }
                catch (Exception exc)
                {
                    debuglog("Exception in ServiceCache1hEvents loop: " + exc.ToString());
                }
            }
            debuglog("Exiting ServiceCache1hEvents loop");
        }

        //
        // Cache 1h Events
        //

        private void Cache1hEvents()
        {
            // Rebuilds both caches from Attacks entries newer than one hour. With three recent
            // attacks from IP A, two of them on user "admin", and one from IP B on "admin",
            // AttackIPscached holds A with 3 and B with 1, and AttackedUsersCached holds "admin"
            // with A and B. Each cache lock is taken before Attacks_lock.
            System.DateTime method_start = System.DateTime.Now;
            lock (AttackIPscached_lock)
            {
                lock (Attacks_lock)
                {
                    // A new list object replaces the old one, so readers must hold
                    // AttackIPscached_lock rather than keep a reference to the list.
                    AttackIPscached = new List<AttackIPcached>();

                    foreach (var single_attackingIP in Attacks.Where(a1 => (a1.timestamp > DateTime.Now.AddHours(-1))).GroupBy(aa => aa.IP))
                    {
                        AttackIPcached single_AttackIPcache = new AttackIPcached();
                        single_AttackIPcache.IP = single_attackingIP.Key;
                        single_AttackIPcache.numAttacks = single_attackingIP.Count();

                        AttackIPscached.Add(single_AttackIPcache);
                    }
                }
            }


            lock (AttackedUsersCached_lock)
            {
                lock (Attacks_lock)
                {

                    AttackedUsersCached = new List<AttackedUserCached>();

                    foreach (var single_AttackedUser in Attacks.Where(a1 => (a1.timestamp > DateTime.Now.AddHours(-1))).GroupBy(aa => aa.Username, aa => aa.IP))
                    {
                        AttackedUserCached AttackedUser_single = new AttackedUserCached();
                        AttackedUser_single.Username = single_AttackedUser.Key;
                        AttackedUser_single.AttackingIPs = new List<long>();

                        // Re-filters Attacks for this one user name and groups by IP, so each
                        // attacking IP is listed once per user.
                        foreach (var AttackingIP in Attacks.Where(a1 => (a1.timestamp > DateTime.Now.AddHours(-1)) && a1.Username == AttackedUser_single.Username).GroupBy(aa => aa.IP))
                        {
                            AttackedUser_single.AttackingIPs.Add(AttackingIP.Key);
                        }

                        AttackedUsersCached.Add(AttackedUser_single);
                    }
                }
            }

            // Set after the first complete build; from then on fast_Check_Attacks and the other
            // loops start their work.
            did_first_Cache1hEvents = true;

            // The cast truncates, so a build of 1.9 s counts as 1 and is not logged; only builds
            // of 2 s or more are reported.
            int method_execution_time = (int) (DateTime.Now - method_start).TotalSeconds;
            if (method_execution_time > 1)
            {
                debuglog("cached 1h events: " + method_execution_time.ToString() + " seconds");
            }
        }

        #region regular emails
        /// <summary>
        /// 24 hours selects the daily subject and template, anything longer the weekly ones, and an
        /// invalid license swaps in the expired template. The report lists block and unblock events
        /// of the period, fills in missing locations, ranks countries for the period and for all
        /// history, counts attacks, fills the template and sends it with bkg.jpg.
        /// </summary>
        private static void Send_Period_Email(int periodhours)
        {

            String Email_Subject = Strings.strEmailDailySubject;
            String Report_Filename = Strings.DailyReportFilename;
            if (periodhours > 24)
            {
                Email_Subject = Strings.strEmailWeekySubject;
                Report_Filename = Strings.WeeklyReportFilename;
            }

            if (!License.Is_valid())
            {
                Report_Filename = Strings.ReportFilenameExpired;
            }

            // send mail about last attacks
            try
            {
                String lastattacks = "";
                String lastunblocks = "";
                int num_lastattacks = 0;
                int num_lastunblocks = 0;
                String report = "";
                lock (Block_unblock_events_lock)
                {
                    foreach (Block_unblock_event single_Event in Block_unblock_events)
                    {
                        // With periodhours 24, an email at 00:17 skips every event listed before
                        // 00:17 the day before.
                        if (single_Event.when_listed < DateTime.Now.AddHours((-1) * periodhours))
                        {
                            continue;
                        }

                        // in case we're dealing with old entries:
                        if ((single_Event.Country == null) || (single_Event.Country == ""))
                        {
                            // Lookups run while Block_unblock_events_lock is held, so other
                            // threads needing that lock wait through each lookup.
                            debuglog("getting country info for (probably imported) ip " + cIPrange.long_to_IPstr(single_Event.IP));
                            String location = "";
                            String countryname = "";
                            try
                            {
                                IatzClient location_db = new IatzClient();
                                sLocation my_location = location_db.GetMyLocationData(cIPrange.long_to_IPstr(single_Event.IP));
                                if (my_location != null)
                                {
                                    location = location + my_location.Country + ", ";
                                    if ((my_location.ISO == "US") || (my_location.ISO == "CA"))
                                    {
                                        if (my_location.Region != "")
                                        {
                                            location = location + my_location.Region + ", ";
                                        }
                                    }
                                    location = location + my_location.City;
                                    countryname = my_location.Country;
                                }
                            }
                            catch (Exception exc)
                            {
                                debuglog("Exception when looking up location: " + exc.ToString());
                            }
                            // The filled-in values stay on the event object and are saved the next
                            // time the event list is written.
                            single_Event.Country = countryname;
                            single_Event.Location = location;
                            debuglog("found: " + single_Event.Country + "/" + single_Event.Location);
                        }

                        if (single_Event.block)
                        {
                            // Block lines show time, IP, location, count and target, while unblock
                            // lines show only the IP.
                            lastattacks = lastattacks + String.Format(Strings.strEmailBlockedIPs, single_Event.when_listed.ToString(), cIPrange.long_to_IPstr(single_Event.IP), single_Event.Location, single_Event.Count, single_Event.Target) + "<br />";
                            num_lastattacks++;
                        }
                        else
                        {
                            lastunblocks = lastunblocks + cIPrange.long_to_IPstr(single_Event.IP) + "<br />";
                            num_lastunblocks++;
                        }
                    }

                    // Block events in the period grouped by country and ordered by count
                    // descending through the negated key. OrderBy is stable, so countries with
                    // equal counts keep the order in which they first appear in the list.
                    var result_top5countries_listed = Block_unblock_events.Where(a =>
       (a.when_listed > System.DateTime.Now.AddHours(-1 * periodhours))
       && a.block
     )
      .GroupBy(n => n.Country)
      .Select(n => new { Country = n.Key, Attacks = n.Count() })
      .OrderBy(n => (-1) * n.Attacks);
                    String top5countries_list_string = "";
                    int numitems = 0;
                    if (result_top5countries_listed != null)
                    {
                        foreach (var top5countries_item_listed in result_top5countries_listed)
                        {
                            // The test runs before adding, so at most five rows are added:
                            // numitems 0 to 4.
                            if (numitems > 4) break;
                            top5countries_list_string = top5countries_list_string + String.Format(Strings.strEmailTopCountries, top5countries_item_listed.Country, top5countries_item_listed.Attacks.ToString()) + "<br />";
                            numitems++;
                        }
                    }

                    // Same ranking as above but over the whole event history, not limited to the
                    // period.
                    var result_top5countries_listed_all = Block_unblock_events.Where(a =>
       (a.block)
     )
      .GroupBy(n => n.Country)
      .Select(n => new { Country = n.Key, Attacks = n.Count() })
      .OrderBy(n => (-1) * n.Attacks);
                    String top5countries_list_string_all = "";
                    numitems = 0;
                    if (result_top5countries_listed != null)
                    {
                        foreach (var top5countries_item_listed in result_top5countries_listed_all)
                        {
                            if (numitems > 4) break;
                            top5countries_list_string_all = top5countries_list_string_all + String.Format(Strings.strEmailTopCountries, top5countries_item_listed.Country, top5countries_item_listed.Attacks.ToString()) + "<br />";
                            numitems++;
                        }
                    }

                    int numattacks_perhours = 0;
                    lock (Attacks_lock)
                    {
                        // Counts only Attacks, so attacks still waiting in new_Attacks at send
                        // time are not included.
                        numattacks_perhours = Attacks.Where(a =>
    (a.timestamp > System.DateTime.Now.AddHours(-1 * periodhours))
  ).Count();
                    }
                    report = System.IO.File.ReadAllText(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + Report_Filename);
                    report = report.Replace("$servername$", System.Environment.MachineName);
                    report = report.Replace("$newips$", lastattacks);
                    report = report.Replace("$removedips$", lastunblocks);
                    report = report.Replace("$blockcount$", num_lastattacks.ToString());
                    // $totalcount$ is the current size of BlockedIPs, not limited to the period.
                    report = report.Replace("$totalcount$", BlockedIPs.Count.ToString());
                    report = report.Replace("$numberofattacks$", numattacks_perhours.ToString());
                    if (result_top5countries_listed != null && result_top5countries_listed.ToList().Count > 0)
                    {
                        // $countrycount$ is the number of distinct country groups in the period,
                        // not capped at five, while $topcountries$ shows at most five rows.
                        report = report.Replace("$countrycount$", result_top5countries_listed.ToList().Count.ToString());
                        report = report.Replace("$topcountries$", top5countries_list_string);
                    }
                    else
                    {
                        report = report.Replace("$countrycount$", "0");
                        report = report.Replace("$topcountries$", Strings.strEmailNoCountries);
                    }
                    if (result_top5countries_listed_all != null && result_top5countries_listed_all.ToList().Count > 0)
                    {
                        report = report.Replace("$topcountriesall$", top5countries_list_string_all);
                    }
                    else
                    {
                        report = report.Replace("$topcountriesall$", Strings.strEmailNoCountries);
                    }


                    report = report.Replace("$version$", Program_Versionstring);
                }

                //
                // background picture
                //
                HTML_Email_Resource[] Email_resources = new HTML_Email_Resource[1];
                Email_resources[0] = new HTML_Email_Resource();
                Email_resources[0].contentID = "bkgjpgID";

                using (FileStream fileStream = new FileStream(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\bkg.jpg",
                  FileMode.Open, FileAccess.Read))
                {
                    Email_resources[0].bytes = new byte[fileStream.Length];
                    fileStream.Read(Email_resources[0].bytes, 0, (int)fileStream.Length);
                }
                Email_resources[0].mediatype = "image/jpeg";

                // Any exception up to and including the send is caught below; the schedule has
                // already advanced, so a failed report is not sent again.
                pcn.InotificationsClient Notification_MyService = new InotificationsClient();
                Notification_MyService.Send_HTML_Email("info@botfence.example", Config.Admin_Email, string.Format(Email_Subject, System.Environment.MachineName),
                       report, Email_resources);
            }
            catch (Exception exc)
            {
                debuglog("Exception when sending email: " + exc.ToString());
            }
        }
        private static void Send_Daily_Email()
        {
            // The send time is stored and saved before sending, so the schedule moves on even when
            // the email fails.
            Config.Last_daily_email = System.DateTime.Now;
            Config.SaveSettings();

            debuglog("Sending daily  Email");
            Send_Period_Email(24);
        }

        private static void Send_Weekly_Email()
        {
            // Same as the daily email, with a 168-hour period that selects the weekly subject and
            // template.
            Config.Last_weekly_email = System.DateTime.Now;
            Config.SaveSettings();

            debuglog("Sending weekly Email");
            Send_Period_Email(24 * 7);
        }
        #endregion

        // parse Filezilla server log

        // 8:09:12 - From ?.?.?.?: (Not logged in) 2012-04-20 8:09:11 - (not logged in) (a.b.c.d)> Connection closed by peer
        // 13:18:12 - From ?.?.?.?: (Not logged in) 2012-04-20 13:18:12 - (not logged in) (a.b.c.d)> USER asterix
        // 13:18:12 - From ?.?.?.?: (Not logged in) 2012-04-20 13:18:12 - (not logged in) (a.b.c.d)> PASS obelix
        // 13:18:13 - From ?.?.?.?: (Not logged in) 2012-04-20 13:18:12 - (not logged in) (a.b.c.d)> 530 Login or password incorrect!


        private static DateTime Last_Filezilla_Logread;

        /// <summary>
        /// Reads Filezilla_Filename only when its last write time is later than
        /// Last_Filezilla_Logread. The log is copied to filezilla.tmp in the assembly folder and
        /// the copy is read, so the live file is not held open. Lines older than one hour, older
        /// than the last read or before Attacks_read_until are skipped.
        /// </summary>
        static private void Parse_Filezilla(bool show_in_log)
        {
            if (Config.Monitor_Filezilla)
            {
                if (System.IO.File.Exists(Config.Filezilla_Filename))
                {
                    String src_path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    String temp_path = (src_path + "\\" + "filezilla.tmp");
                    try
                    {
                        DateTime write_time = System.IO.File.GetLastWriteTime(Config.Filezilla_Filename);
                        if (write_time > Last_Filezilla_Logread)
                        {
                            // copy logfile to temp file
                            debuglog(Config.Filezilla_Filename + " changed " + write_time.ToString() + " vs. " + Last_Filezilla_Logread.ToString());
                            System.DateTime Parse_Filezilla_start = System.DateTime.Now;
                            // File.Delete does not throw when the file is missing, so the first
                            // run needs no separate check.
                            System.IO.File.Delete(temp_path);
                            System.IO.File.Copy(Config.Filezilla_Filename, temp_path);
                            System.IO.StreamReader filelog = new System.IO.StreamReader(temp_path);
                            // ignore old stuff
                            long seek_position = 0;
                            // Example: a previous end at 12000 gives a start at 11500. An end of
                            // 500 or less starts at 0, and time checks below drop lines already
                            // counted.
                            if (Last_Filezilla_File_Position > 500)
                            {
                                seek_position = Last_Filezilla_File_Position - 500; // in some cases the file contents is "edited" - so go back 500 bytes to read the line again, this will avoid some duplicates (in case we see an attack event twice, it will count twice)
                            }

                            // A stored end beyond the copy's length means the file was replaced or
                            // shortened, so reading restarts at the beginning.
                            if (Last_Filezilla_File_Position > filelog.BaseStream.Length)
                            {
                                seek_position = 0; // file "rolled over"
                            }
                            filelog.BaseStream.Seek(seek_position, System.IO.SeekOrigin.Begin);
                            if (seek_position != 0)
                            {
                                // After a seek into the middle of the file the first line is
                                // probably partial and is dropped. When nothing follows, the
                                // position and write time are stored and the method returns.
                                if (filelog.ReadLine() == null)
                                {
                                    Last_Filezilla_File_Position = filelog.BaseStream.Position;
                                    filelog.Close();
                                    System.IO.File.Delete(temp_path);
                                    Last_Filezilla_Logread = write_time;

                                    return;
                                }
                            }
                            String logline = "";
                            // The placeholder user name stays in effect until a "> USER" line is
                            // seen; the value then carries over to later failures in the same
                            // read.
                            String username = BotFenceService.Resources.Strings.strFilezillaUnknownUser;
                            while ((logline = filelog.ReadLine()) != null)
                            {
                                try
                                {
                                    // ignore everything until and incl. ")"

                                    String rest_logline = logline;

                                    // Each line is cut step by step: everything up to the first
                                    // ")", then the date text up to the next "-", then the IP
                                    // between "(" and ")". A line without the expected markers is
                                    // skipped with continue, and any other parse error is caught
                                    // per line.
                                    if (rest_logline.IndexOf(")") < 0) continue;
                                    rest_logline = rest_logline.Substring(rest_logline.IndexOf(")") + 1);

                                    // get date (lots of spaces!)

                                    if (rest_logline.IndexOf("-") < 0) continue;
                                    String datestring = rest_logline.Substring(0, rest_logline.IndexOf("-"));
                                    rest_logline = rest_logline.Substring(datestring.Length + 2);

                                    datestring = datestring.Trim();
                                    DateTime logdatetime = System.DateTime.Parse(datestring, CultureInfo.InvariantCulture);

                                    // ignore old
                                    if (logdatetime < DateTime.Now.AddHours(-1)) continue;

                                    // For "(not logged in)" lines the text is cut past that
                                    // closing bracket as well, so the next "(" opens the IP.
                                    if (rest_logline.IndexOf("(not logged in)") >= 0)
                                    {
                                        rest_logline = rest_logline.Substring(rest_logline.IndexOf(")") + 1);
                                    }

                                    // ignore everything until "("
                                    if (rest_logline.IndexOf("(") < 0) continue;

                                    rest_logline = rest_logline.Substring(rest_logline.IndexOf("(") + 1);

                                    String ip = rest_logline.Substring(0, rest_logline.IndexOf(")"));
                                    rest_logline = rest_logline.Substring(ip.Length + 1);

                                    ip = ip.Trim();


                                    // Only lines containing "password incorrect" are counted as
                                    // attacks; they take the user name from the most recent USER
                                    // line.
                                    if (rest_logline.IndexOf("password incorrect") >= 0)
                                    {
                                        // okay, it was an incorrect login
                                        if (logdatetime < Last_Filezilla_Logread) continue; // must be *later than* last read
                                        if (logdatetime < Attacks_read_until) continue;

                                        AttackEntry entry = new AttackEntry();
                                        entry.IP = cIPrange.IPstr_to_long(ip);
                                        entry.timestamp = logdatetime;
                                        entry.InstanceId = -1;
                                        entry.Target = "Filezilla FTP login";
                                        // User names are HTML-encoded before they are stored, and
                                        // the exception list check below compares against the
                                        // encoded form.
                                        entry.Username = WebUtility.HtmlEncode(username);

                                        // ignore whitelisted items
                                        if (IP_listed_as_exception(cIPrange.long_to_IPstr(entry.IP)))
                                        {
                                            if (show_in_log)
                                            {
                                                log(entry.timestamp, string.Format(Strings.strFilezillaIPExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                            }
                                            continue;
                                        }
                                        if (username_listed_as_exception(entry.Username))
                                        {
                                            if (show_in_log)
                                            {
                                                log(entry.timestamp, string.Format(Strings.strFilezillaLoginExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                            }
                                            continue;
                                        }


                                        lock (new_Attacks_lock)
                                        {
                                            new_Attacks.Add(entry);
                                        }
                                        debuglog("New Attack from Filezilla: " + cIPrange.long_to_IPstr(entry.IP) + " " + entry.timestamp.ToString());
                                        // Counters on cur_stats are bumped directly so the UI sees
                                        // the attack before calc_Statistics next recounts from
                                        // Attacks.
                                        cur_stats.NumAttacks1h++;
                                        cur_stats.NumAttacks24h++;
                                        fast_Check_Attacks(entry.IP, entry.Username, entry.Target, entry.timestamp);

                                        if (show_in_log)
                                        {
                                            log(entry.timestamp, string.Format(Strings.strFilezillaLogin, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                        }
                                    }
                                    else if (rest_logline.IndexOf("> USER") >= 0)
                                    {
                                        // The 7 characters of "> USER " are skipped, so
                                        // "(a.b.c.d)> USER asterix" yields "asterix".
                                        username = rest_logline.Substring(rest_logline.IndexOf("> USER") + 7).Trim();
                                    }
                                }
                                catch (Exception exc)
                                {
                                    debuglog("Exception in Filezilla log analyze line: #" + logline + "#");
                                    debuglog(exc.ToString());
                                }
                            }
                            // After reading to the end this is the copy's length, which becomes
                            // the base for the next seek.
                            Last_Filezilla_File_Position = filelog.BaseStream.Position;
                            filelog.Close();
                            System.IO.File.Delete(temp_path);
                            Last_Filezilla_Logread = write_time;

                            int method_execution_time = (int)(System.DateTime.Now - Parse_Filezilla_start).TotalSeconds;
                            if (method_execution_time > 1)
                            {
                                debuglog("Did Parse_Filezilla: " + method_execution_time.ToString() + " seconds");
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        debuglog("Exception in Filezilla logread: " + exc.ToString());
                    }
                }
            }
        }

        //
        // parse FTP server log
        //


        private static void Parse_FTP(bool show_in_log)
        {
            bool attack_recorded = false;
            if (Config.Monitor_FTP)
            {
                try
                {
                    // Looks in each subfolder of FTP_Foldername whose name starts with "FTP" and
                    // parses every *.log file in it. An exception, such as a missing folder, ends
                    // the whole pass.
                    foreach (String single_FTPfolder in System.IO.Directory.GetDirectories(Config.FTP_Foldername, "FTP*"))
                    {
                        foreach (String single_Logfile in System.IO.Directory.GetFiles(single_FTPfolder, "*.log"))
                        {
                            attack_recorded |= Parse_FTP_Logfile(single_Logfile, show_in_log);
                        }
                    }
                }
                catch (Exception exc)
                {
                    debuglog("exception in Parse_FTP: " + exc.ToString());
                }
            }
        }

        /// <summary>
        /// Read state for one log file, keyed by its full path: the last write time processed and
        /// the byte offset where the previous read ended. Parse_FTP_Logfile and
        /// Parse_Exchange_Receive_Logfile share the list.
        /// </summary>
        class Logfile_and_LastDate
        {
            public String Logfilename;
            public DateTime Last_Logread;
            public long Last_File_Position;
        }

        /// <summary>
        /// Held only in memory, so after a restart each file gets a new entry and is read again
        /// from the start.
        /// </summary>
        static private List<Logfile_and_LastDate> Logfiles_and_LastDates;

        /// <summary>
        /// Parses one space-separated FTP log: date, time, client IP, client port, user name,
        /// server IP, server port, method, URI stem and status. A USER line stores the user name,
        /// and a PASS line whose status is not 230 becomes an attack. Returns true when at least
        /// one attack was recorded.
        /// </summary>
        static private bool Parse_FTP_Logfile(String filename, bool show_in_log)
        {
            bool attack_recorded = false;
            System.DateTime Method_start = System.DateTime.Now;

            // get logfile from list if possible:
            Logfile_and_LastDate single_Logfile_and_Lastdate = Logfiles_and_LastDates.Find(a => a.Logfilename == filename);
            if (single_Logfile_and_Lastdate == null)
            {
                single_Logfile_and_Lastdate = new Logfile_and_LastDate();
                single_Logfile_and_Lastdate.Logfilename = filename;
                // A file seen for the first time is read from offset 0, with lines older than 30
                // days skipped.
                single_Logfile_and_Lastdate.Last_Logread = DateTime.Now.AddDays(-30);
                single_Logfile_and_Lastdate.Last_File_Position = 0;
                Logfiles_and_LastDates.Add(single_Logfile_and_Lastdate);
            }

            String src_path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String temp_path = (src_path + "\\" + "ftplog.tmp");
            try
            {
                DateTime write_time = System.IO.File.GetLastWriteTime(filename);
                if (write_time > single_Logfile_and_Lastdate.Last_Logread)
                {
                    // copy logfile to temp file
                    debuglog(filename + " changed " + write_time.ToString() + " vs. " + single_Logfile_and_Lastdate.Last_Logread.ToString());
                    System.IO.File.Delete(temp_path);
                    System.IO.File.Copy(filename, temp_path);
                    // Every FTP log goes through the same ftplog.tmp; the files are handled one
                    // after another, so the copy is deleted before the next one is made.
                    System.IO.StreamReader filelogreader = new System.IO.StreamReader(temp_path);

                    // ignore old stuff
                    long seek_position = single_Logfile_and_Lastdate.Last_File_Position;
                    long num_trailing_bytes = 0;
                    if (single_Logfile_and_Lastdate.Last_File_Position > 200)
                    {
                        // Example: a previous end at 5000 gives a start at 4800; seek_position
                        // keeps 5000 for the position check further down.
                        num_trailing_bytes = single_Logfile_and_Lastdate.Last_File_Position - 200; // in some cases the file contents is "edited" - so go back two lines to read the lines again, this will avoid some duplicates (in case we see an attack event twice, it will count twice)
                    }

                    // A stored end beyond the copy's length means the file was replaced or
                    // shortened, so reading restarts at 0 and the position check is reset too.
                    if (single_Logfile_and_Lastdate.Last_File_Position > filelogreader.BaseStream.Length)
                    {
                        // file "rolled over"
                        seek_position = 0;
                        num_trailing_bytes = 0;
                    }

                    filelogreader.BaseStream.Seek(num_trailing_bytes, System.IO.SeekOrigin.Begin);
                    if (num_trailing_bytes != 0)
                    {
                        // read the rest of the line (if we're continuing), may be truncated, but the above "- 200" should account for that
                        if (filelogreader.ReadLine() == null)
                        {
                            single_Logfile_and_Lastdate.Last_File_Position = filelogreader.BaseStream.Position;
                            filelogreader.Close();
                            System.IO.File.Delete(temp_path);
                            single_Logfile_and_Lastdate.Last_Logread = write_time;

                            return attack_recorded;
                        }
                    }
                    String logline = "";
                    String username = BotFenceService.Resources.Strings.strFilezillaUnknownUser;
                    while ((logline = filelogreader.ReadLine()) != null)
                    {
                        try
                        {
                            String Logfile_rest_of_single_line = logline;

                            // ignore comments:
                            if (Logfile_rest_of_single_line.IndexOf("#") == 0) continue;
                            //
                            String logfile_date = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            // Each field is the text up to the next space, removed from the front
                            // of the rest of the line; a line with too few fields throws and is
                            // skipped by the per-line catch.
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(logfile_date.Length + 1);
                            logfile_date = logfile_date.Trim();
                            //
                            String logfile_time = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(logfile_time.Length + 1);
                            logfile_time = logfile_time.Trim();
                            // The logged date and time are read as UTC and converted to local
                            // time: 12:00:00 in the file becomes 14:00:00 on a machine at UTC+2,
                            // matching the local times in Last_Logread and DateTime.Now.
                            DateTime attack_datetime = System.DateTime.SpecifyKind(System.DateTime.Parse(logfile_date + " " + logfile_time, CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime();

                            // ignore old
                            if (attack_datetime < single_Logfile_and_Lastdate.Last_Logread.AddSeconds(-10)) continue; // account for differences in regional time when getting the date

                            //
                            String ip = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(ip.Length + 1);
                            ip = ip.Trim();
                            //
                            String client_port = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(client_port.Length + 1);
                            client_port = client_port.Trim();
                            //
                            String logged_username = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(logged_username.Length + 1);
                            logged_username = logged_username.Trim();
                            //
                            String server_IP = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(server_IP.Length + 1);
                            server_IP = server_IP.Trim();
                            //
                            String server_port = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(server_port.Length + 1);
                            server_port = server_port.Trim();
                            //
                            String method = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(method.Length + 1);
                            method = method.Trim();
                            //
                            String uri_stem = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(uri_stem.Length + 1);
                            uri_stem = uri_stem.Trim();

                            if (method == "USER")
                            {
                                // For USER lines the URI stem holds the user name; it is kept for
                                // the following PASS lines of this read.
                                username = uri_stem;
                                continue;
                            }
                            if (method != "PASS") continue;

                            String status = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(" "));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(status.Length + 1);
                            status = status.Trim();

                            // Any PASS status other than 230, such as 530, counts as a failed
                            // login.
                            if (status == "230") continue; // login successful

                            // okay, it was an incorrect login
                            if (attack_datetime < single_Logfile_and_Lastdate.Last_Logread) continue; // must be *later than* last read
                            if (attack_datetime < Attacks_read_until) continue;

                            AttackEntry entry = new AttackEntry();
                            entry.IP = cIPrange.IPstr_to_long(ip);
                            entry.timestamp = attack_datetime;
                            entry.InstanceId = -1;
                            entry.Target = "FTP login";
                            entry.Username = WebUtility.HtmlEncode(username);

                            // only lines behind the previously read position
                            if (filelogreader.BaseStream.Position > seek_position)
                            {
                                // ignore whitelisted items
                                if (IP_listed_as_exception(ip))
                                {
                                    if (show_in_log)
                                    {
                                        log(entry.timestamp, string.Format(Strings.strFTPIPExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                    }
                                    continue;
                                }
                                if (username_listed_as_exception(entry.Username))
                                {
                                    if (show_in_log)
                                    {
                                        log(entry.timestamp, string.Format(Strings.strFTPLoginExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                    }
                                    continue;
                                }
                                lock (new_Attacks_lock)
                                {
                                    new_Attacks.Add(entry);
                                }
                                debuglog("New Attack from FTP: " + cIPrange.long_to_IPstr(entry.IP) + " " + entry.timestamp.ToString());
                                cur_stats.NumAttacks1h++;
                                cur_stats.NumAttacks24h++;
                                fast_Check_Attacks(entry.IP, entry.Username, entry.Target, entry.timestamp);
                                // Set only when an attack passed every filter and was queued.
                                attack_recorded = true;

                                if (show_in_log)
                                {
                                    log(entry.timestamp, string.Format(Strings.strFTPlogin, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            debuglog("Exception in FTP log analyze line: #" + logline + "#:");
                            debuglog(exc.ToString());
                        }
                    }

                    // log file position for next read
                    single_Logfile_and_Lastdate.Last_File_Position = filelogreader.BaseStream.Position;

                    // Position, then close and delete the copy, then store the write time, so the
                    // next call re-reads the file only after it has been written again.
                    filelogreader.Close();
                    System.IO.File.Delete(temp_path);
                    single_Logfile_and_Lastdate.Last_Logread = write_time;
                }
            }
            catch (Exception exc)
            {
                debuglog("Exception in FTP logread: " + exc.ToString());
            }
            int method_execution_time = (int)(System.DateTime.Now - Method_start).TotalSeconds;
            if (method_execution_time > 1)
            {
                debuglog("Did Parse_FTP_Logfile: " + method_execution_time.ToString() + " seconds");
            }

            return attack_recorded;

        }

        //
        // parse Exchange Receive log on endpoints
        // Interesting for us: failed "AUTH LOGIN"
        //

        //#Fields: date-time,connector-id,session-id,sequence-number,local-endpoint,remote-endpoint,event,data,context

        private static void Parse_Exchange_Receivelog(bool show_in_log)
        {
            bool attack_recorded = false;
            if (Config.Monitor_Exchange)
            {
                // An empty folder setting turns Exchange file monitoring off even when
                // Monitor_Exchange is on. GetFiles without a search option looks only at the top
                // folder.
                if (Config.Exchange_Logfolder != "")
                {
                    try
                    {
                        foreach (String single_Logfile in System.IO.Directory.GetFiles(Config.Exchange_Logfolder, "*.log"))
                        {
                            attack_recorded |= Parse_Exchange_Receive_Logfile(single_Logfile, show_in_log);
                        }
                    }
                    catch (Exception exc)
                    {
                        debuglog("exception in Parse_Exchange_Receivelog: " + exc.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Parses one comma-separated receive log: ISO time up to "Z", connector, session and
        /// sequence number, local and remote endpoint each split at ":" into IP and port, event and
        /// data; the rest is the context. A LogonDenied context followed by a "User Name:" line
        /// becomes an attack on that user from the remote IP.
        /// </summary>
        private static bool Parse_Exchange_Receive_Logfile(String filename, bool show_in_log)
        {
            System.DateTime Method_start = System.DateTime.Now;

            // get logfile from list if possible:
            Logfile_and_LastDate single_Logfile_and_Lastdate = Logfiles_and_LastDates.Find(a => a.Logfilename == filename);
            if (single_Logfile_and_Lastdate == null)
            {
                single_Logfile_and_Lastdate = new Logfile_and_LastDate();
                single_Logfile_and_Lastdate.Logfilename = filename;
                single_Logfile_and_Lastdate.Last_Logread = DateTime.Now.AddDays(-30);
                single_Logfile_and_Lastdate.Last_File_Position = 0;
                Logfiles_and_LastDates.Add(single_Logfile_and_Lastdate);
            }

            bool attack_recorded = false;
            String src_path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Same copy-then-read scheme as the FTP parser, with its own temp file so the two
            // parsers do not use the same name.
            String temp_path = (src_path + "\\" + "exchangelog.tmp");
            try
            {
                DateTime write_time = System.IO.File.GetLastWriteTime(filename);
                if (write_time > single_Logfile_and_Lastdate.Last_Logread)
                {
                    // copy logfile to temp file
                    debuglog(filename + " changed " + write_time.ToString() + " vs. " + single_Logfile_and_Lastdate.Last_Logread.ToString());
                    System.IO.File.Delete(temp_path);
                    System.IO.File.Copy(filename, temp_path);
                    System.IO.StreamReader filelogreader = new System.IO.StreamReader(temp_path);

                    // ignore old stuff
                    long seek_position = single_Logfile_and_Lastdate.Last_File_Position;
                    long num_trailing_bytes = 0;
                    if (single_Logfile_and_Lastdate.Last_File_Position > 200)
                    {
                        num_trailing_bytes = single_Logfile_and_Lastdate.Last_File_Position - 200; // in some cases the file contents is "edited" - so go back two lines to read the lines again, this will avoid some duplicates (in case we see an attack event twice, it will count twice)
                    }

                    if (single_Logfile_and_Lastdate.Last_File_Position > filelogreader.BaseStream.Length)
                    {
                        // file "rolled over"
                        seek_position = 0;
                        num_trailing_bytes = 0;
                    }

                    filelogreader.BaseStream.Seek(num_trailing_bytes, System.IO.SeekOrigin.Begin);
                    if (num_trailing_bytes != 0)
                    {
                        // read the rest of the line (if we're continuing), may be truncated, but the above "- 200" should account for that
                        if (filelogreader.ReadLine() == null)
                        {
                            single_Logfile_and_Lastdate.Last_File_Position = filelogreader.BaseStream.Position;
                            filelogreader.Close();
                            System.IO.File.Delete(temp_path);
                            single_Logfile_and_Lastdate.Last_Logread = write_time;
                            debuglog("nothing new " + ((int)(System.DateTime.Now - Method_start).TotalSeconds).ToString() + " seconds");
                            return attack_recorded;
                        }
                    }

                    String logline = "";
                    String username = BotFenceService.Resources.Strings.strFilezillaUnknownUser;
                    bool previous_line_denied = false;
                    while ((logline = filelogreader.ReadLine()) != null)
                    {
                        try
                        {
                            String Logfile_rest_of_single_line = logline;

                            // ignore comments:
                            if (Logfile_rest_of_single_line.IndexOf("#") == 0) continue;

                            // parse
                            //2021-06-26T10:01:49.264Z
                            String iso_datetime = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf("Z") + 1);
                            // RoundtripKind keeps the trailing "Z" as UTC, and ToLocalTime
                            // converts it to local time for the comparisons below.
                            DateTime attack_datetime = System.DateTime.Parse(iso_datetime, null, System.Globalization.DateTimeStyles.RoundtripKind).ToLocalTime();
                            //
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(iso_datetime.Length + 1);
                            // ignore old
                            if (attack_datetime < single_Logfile_and_Lastdate.Last_Logread.AddSeconds(-10)) continue; // account for differences in regional time when getting the date
                            //
                            // skip connector id, session id and sequence number
                            String Connector_Id = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(","));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Connector_Id.Length + 1);
                            Connector_Id = Connector_Id.Trim();
                            //
                            String Session_Id = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(","));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Session_Id.Length + 1);
                            //
                            String Sequence_Number = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(","));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Sequence_Number.Length + 1);
                            //
                            // local endpoint
                            String Local_IP = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(":"));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Local_IP.Length + 1);
                            Local_IP = Local_IP.Trim();
                            //
                            String Local_Port = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(","));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Local_Port.Length + 1);
                            Local_Port = Local_Port.Trim();
                            //
                            // remote endpoint
                            String ip = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(":"));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(ip.Length + 1);
                            ip = ip.Trim();
                            //
                            String Remote_Port = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(","));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Remote_Port.Length + 1);
                            Remote_Port = Remote_Port.Trim();
                            //
                            String Event = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(","));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Event.Length + 1);
                            //
                            String Data = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(","));
                            Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Data.Length + 1);

                            // The denied line itself carries no user name, so only a flag is set
                            // and the next line is examined.
                            if (Logfile_rest_of_single_line.IndexOf("Inbound AUTH LOGIN failed because of LogonDenied") >= 0)
                            {
                                // we need the *next* line to know the user name
                                previous_line_denied = true;
                                continue;
                            }
                            // Only the line right after a denied line counts: any other line
                            // reaches the reset of the flag at the end of the loop body. The
                            // attack time is the one on this user-name line.
                            if (previous_line_denied && Logfile_rest_of_single_line.IndexOf("User Name:") >= 0)
                            {
                                // next line has "next" user (if we've seen the "LogonDenied" in the line before)
                                // context: [User Name: <usernameattempted>]
                                String Label = Logfile_rest_of_single_line.Substring(0, Logfile_rest_of_single_line.IndexOf(":"));
                                Logfile_rest_of_single_line = Logfile_rest_of_single_line.Substring(Label.Length + 1);
                                // The user name is the context text after its first ":", trimmed.
                                username = Logfile_rest_of_single_line;
                                username = username.Trim();

                                // okay, it was an incorrect login
                                if (attack_datetime < single_Logfile_and_Lastdate.Last_Logread) continue; // must be *later than* last read
                                if (attack_datetime < Attacks_read_until) continue;

                                AttackEntry entry = new AttackEntry();
                                entry.IP = cIPrange.IPstr_to_long(ip);
                                entry.timestamp = attack_datetime;
                                entry.InstanceId = -1;
                                entry.Target = "Exchange";
                                entry.Username = WebUtility.HtmlEncode(username);

                                if (filelogreader.BaseStream.Position > seek_position)
                                {
                                    // ignore whitelisted items
                                    if (IP_listed_as_exception(ip))
                                    {
                                        if (show_in_log)
                                        {
                                            log(entry.timestamp, string.Format(Strings.strExchangeIPExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                        }
                                        continue;
                                    }
                                    if (username_listed_as_exception(entry.Username))
                                    {
                                        if (show_in_log)
                                        {
                                            log(entry.timestamp, string.Format(Strings.strExchangeLoginExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                        }
                                        continue;
                                    }

                                    lock (new_Attacks_lock)
                                    {
                                        new_Attacks.Add(entry);
                                    }
                                    debuglog("New Attack from Exchange: " + cIPrange.long_to_IPstr(entry.IP) + " " + entry.timestamp.ToString());
                                    cur_stats.NumAttacks1h++;
                                    cur_stats.NumAttacks24h++;
                                    fast_Check_Attacks(entry.IP, entry.Username, entry.Target, entry.timestamp);
                                    attack_recorded = true;

                                    if (show_in_log)
                                    {
                                        log(entry.timestamp, string.Format(Strings.strExchangeLogin, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                                    }
                                }
                            }
                            // Reached for every line that did not continue earlier, so the flag
                            // never carries past one line.
                            previous_line_denied = false;
                        }
                        catch (Exception exc)
                        {
                            debuglog("Exception in FTP log analyze line: #" + logline + "#:");
                            debuglog(exc.ToString());
                        }
                    }

                    // log file position for next read
                    single_Logfile_and_Lastdate.Last_File_Position = filelogreader.BaseStream.Position;

                    filelogreader.Close();
                    System.IO.File.Delete(temp_path);
                    single_Logfile_and_Lastdate.Last_Logread = write_time;
                    int method_execution_time = (int)(System.DateTime.Now - Method_start).TotalSeconds;
                    if (method_execution_time > 1)
                    {
                        debuglog("Did Parse_Exchange_Receive_Logfile: " + method_execution_time.ToString() + " seconds");
                    }
                }
            }
            catch (Exception exc)
            {
                debuglog("Exception in FTP logread: " + exc.ToString());
            }

            return attack_recorded;
        }

        //
        // parse EventLog entries
        //

        private void LogWatcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            // Event callbacks run on a thread of the watcher, so the UI culture is set here before
            // localized log lines are built; events are then handled like the startup scan, but
            // shown in the UI log.
            Force_language();
            Parse_Event(e.EventRecord, true);
        }

        /// <summary>
        /// Case-insensitive substring match: an entry "adm" excludes both "Administrator" and
        /// "sysadm". An empty entry matches every name, since IndexOf of an empty string returns 0.
        /// </summary>
        private static bool username_listed_as_exception(String username)
        {
            foreach (String single_exception in Config.NeverBlock_Accounts)
            {
                if (username.ToLower().IndexOf(single_exception.ToLower()) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The IP text is parsed with IPAddress.Parse, which throws on text that is not an address,
        /// and checked against each configured range through includes.
        /// </summary>
        private static bool IP_listed_as_exception(String IP)
        {
            foreach (cIPrange single_exception in Config.NeverBlock_IPranges)
            {
                if (single_exception.includes(IPAddress.Parse(IP)))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Turns one event-log record (4625, 18456 or 1035) into an attack entry unless its
        /// Monitor_ setting is off or an exception list excludes it. Events older than
        /// Attacks_read_until are already in attacks.xml and are ignored.
        /// </summary>
        private static void Parse_Event(EventRecord eventInstance, bool show_in_log)
        {
            System.DateTime Method_start = System.DateTime.Now;

            // Records created before Attacks_read_until are already in attacks.xml, so they end
            // the method at once.
            if (eventInstance.TimeCreated < Attacks_read_until)
            {
                return;
            }


            if (eventInstance.Id == 4625 && Config.Monitor_Windows)
            {
                // For 4625, Properties[19] is the source IP. An empty value or "-" means no
                // network address, and the record is not counted.
                if (eventInstance.Properties[19].Value.ToString() != "" && eventInstance.Properties[19].Value.ToString() != "-")
                {
                    AttackEntry entry = new AttackEntry();
                    entry.IP = cIPrange.IPstr_to_long(eventInstance.Properties[19].Value.ToString());
                    // A result of 0 is treated as no usable address and ends the method without
                    // recording anything.
                    if (entry.IP == 0) return;
                    entry.timestamp = eventInstance.TimeCreated.Value;
                    entry.InstanceId = eventInstance.Id;
                    entry.Target = "Windows login";
                    entry.Username = WebUtility.HtmlEncode(eventInstance.Properties[5].Value.ToString());

                    // ignore whitelisted items
                    if (IP_listed_as_exception(cIPrange.long_to_IPstr(entry.IP)))
                    {
                        if (show_in_log)
                        {
                            log(entry.timestamp, string.Format(Strings.strWinLoginIPExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                        }
                    }
                    else if (username_listed_as_exception(entry.Username))
                    {
                        if (show_in_log)
                        {
                            log(entry.timestamp, string.Format(Strings.strWinLoginExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                        }
                    }
                    else
                    {
                        lock (new_Attacks_lock)
                        {
                            new_Attacks.Add(entry);
                        }
                        debuglog("New Attack from Event Windows Login: " + cIPrange.long_to_IPstr(entry.IP) + " " + entry.timestamp.ToString());
                        cur_stats.NumAttacks1h++;
                        cur_stats.NumAttacks24h++;
                        fast_Check_Attacks(entry.IP, entry.Username, entry.Target, entry.timestamp);
                        if (show_in_log)
                        {
                            log(entry.timestamp, string.Format(Strings.strWinLogin, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                        }
                    }
                }
            }


            // source: MSSQLSERVER
            // Event ID:18456
            //Login failed for user 'xxx'. Reason: Could not find a login matching the name provided. [CLIENT: <ip>]
            if (eventInstance.Id == 18456 && Config.Monitor_SQLServer)
            {
                AttackEntry entry = new AttackEntry();
                // For 18456 the IP is taken out of the text in Properties[2] through ExtractIP,
                // and the user name comes from Properties[0].
                entry.IP = cIPrange.IPstr_to_long(Seldenix.Email_Utilities.ExtractIP(eventInstance.Properties[2].Value.ToString()));
                if (entry.IP == 0) return;
                entry.timestamp = eventInstance.TimeCreated.Value;
                entry.InstanceId = eventInstance.Id;
                entry.Target = "SQL Server";
                entry.Username = WebUtility.HtmlEncode(eventInstance.Properties[0].Value.ToString());

                // ignore whitelisted items
                if (IP_listed_as_exception(cIPrange.long_to_IPstr(entry.IP)))
                {
                    if (show_in_log)
                    {
                        log(entry.timestamp, string.Format(Strings.strSQLLoginIPExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                    }
                }
                else if (username_listed_as_exception(entry.Username))
                {
                    if (show_in_log)
                    {
                        log(entry.timestamp, string.Format(Strings.strSQLLoginExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                    }
                }
                else
                {
                    lock (new_Attacks_lock)
                    {
                        new_Attacks.Add(entry);
                    }
                    debuglog("New Attack from Event SQL: " + cIPrange.long_to_IPstr(entry.IP) + " " + entry.timestamp.ToString());
                    cur_stats.NumAttacks1h++;
                    cur_stats.NumAttacks24h++;
                    fast_Check_Attacks(entry.IP, entry.Username, entry.Target, entry.timestamp);
                    if (show_in_log)
                    {
                        log(entry.timestamp, string.Format(Strings.strSQLLogin, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                    }
                }
            }


            // source: MSExchange OWA
            // Event ID: 1035
            //The Exchange Server computer has received an external TLS connection that was initiated from a UDP port, which is invalid.  TLS negotiation will be stopped.  Message details:
            //Source: <ip>:<port>
            //Destination: <ip>:<port>
            //Internal Message Id:
            //Message RFC822ID:
            //Message Received:
            //Sender:
            //First Recipient:

            if (eventInstance.Id == 1035 && Config.Monitor_Exchange)
            {
                AttackEntry entry = new AttackEntry();
                // For 1035 the IP is in Properties[3]. The user name is set to "[not logged]",
                // which the fast and slow checks leave out of per-user-name counting, and only the
                // IP exception list applies.
                entry.IP = cIPrange.IPstr_to_long(eventInstance.Properties[3].Value.ToString());
                if (entry.IP == 0) return;
                entry.timestamp = eventInstance.TimeCreated.Value;
                entry.InstanceId = eventInstance.Id;
                entry.Target = "Exchange";
                entry.Username = "[not logged]"; // although there might be a From/sender at the end of the log entry - but we cannot be sure ("to").

                // ignore whitelisted items
                if (IP_listed_as_exception(cIPrange.long_to_IPstr(entry.IP)))
                {
                    if (show_in_log)
                    {
                        log(entry.timestamp, string.Format(Strings.strExchangeIPExcluded, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                    }
                }
                else
                {
                    if (eventInstance.Properties[3].Value.ToString().Length > 4)    // prevent crash if unset
                    {
                        lock (new_Attacks_lock)
                        {
                            new_Attacks.Add(entry);
                        }
                        debuglog("New Attack from Event exchange: " + cIPrange.long_to_IPstr(entry.IP) + " " + entry.timestamp.ToString());
                        cur_stats.NumAttacks1h++;
                        cur_stats.NumAttacks24h++;
                        fast_Check_Attacks(entry.IP, entry.Username, entry.Target, entry.timestamp);
                        if (show_in_log)
                        {
                            log(entry.timestamp, string.Format(Strings.strExchangeLogin, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
                        }
                    }
                }
            }
            int method_execution_time = (int)(System.DateTime.Now - Method_start).TotalSeconds;
            if (method_execution_time > 1)
            {
                debuglog("end of Parse_Event: " + method_execution_time.ToString() + " seconds");
            }
        }
        // check our internal attacks list for anything that needs to be blocked
        private static bool check_attacks_for_period(int period_hours)
        {
            int Attack_threshold;
            int Botnet_threshold;

            // A 1-hour period uses the 1h triggers; any longer period, 24 as called from
            // slow_Check_Attacks, uses the 24h triggers.
            Attack_threshold = Config.attack_trigger_1h;
            Botnet_threshold = Config.botnet_trigger_1h;
            if (period_hours > 1)
            {
                Attack_threshold = Config.attack_trigger_24h;
                Botnet_threshold = Config.botnet_trigger_24h;
            }

            // Runs under Attacks_lock held by slow_Check_Attacks. The first loop blocks single IPs
            // with at least Attack_threshold attacks in the period; the second blocks every IP
            // that tried a user name once that name has Botnet_threshold or more distinct IPs.
            // Returns true when a new block was queued.
            bool updated = false;
            try
            {
                // single attacker:
                foreach (var curIPAttacks in Attacks.Where(a1 => (a1.timestamp > DateTime.Now.AddHours(-1 * period_hours))).GroupBy(aa => aa.IP))
                {
                    // Example: with attack_trigger_1h 5, an IP with 5 attacks in the last hour
                    // reaches the threshold, since the test is greater-or-equal.
                    if (curIPAttacks.Count() >= Attack_threshold)
                    {
                        lock (BlockedIPs_lock)
                        {
                            // first check whether IP is blocked already:
                            var blocked_opponent = BlockedIPs.Find(bip => bip.IP == curIPAttacks.Key);
                            if (blocked_opponent != null)
                            {
                                // An IP already blocked or queued is not added again; its Count
                                // goes up by one for each check pass that finds it over the
                                // threshold, not by the number of attacks.
                                blocked_opponent.Count++;
                                continue;
                            }
                            BlockedIP new_blocked_opponent = null;
                            lock (new_BlockedIPs_lock)
                            {
                                new_blocked_opponent = new_BlockedIPs.Find(bip => bip.IP == curIPAttacks.Key);
                            }
                            if (new_blocked_opponent != null)
                            {
                                new_blocked_opponent.Count++;
                                continue;
                            }

                            if (License.Is_valid())
                            {
                                // The firewall rule is changed here at once; the BlockedIP entry
                                // built below still waits in new_BlockedIPs for ServicenewBlocks.
                                cBotFenceFirewall.Add_IP_to_Firewall_Rule(FirewallRuleDescription, cIPrange.long_to_IPstr(curIPAttacks.Key));
                            }

                            updated = true;
                            // fetch targets and usernames for log
                            String targets = "";
                            String username = "";

                            lock (Attacks_lock)
                            {
                                // Groups this IP's attacks by target, with the user names as
                                // elements; each target adds one part to the target text and one
                                // part to the user text.
                                foreach (var curTargetsAndUsers in Attacks.Where(a => ((a.IP == curIPAttacks.Key) && a.timestamp > DateTime.Now.AddHours(-1 * period_hours))).GroupBy(b => b.Target, b => b.Username))
                                {
                                    targets = targets + ", " + curTargetsAndUsers.Key; // more than one target possible

                                    // fetch user(names):
                                    var curUsers = Attacks.Where(a => ((a.IP == curIPAttacks.Key) && (a.Target == curTargetsAndUsers.Key) && a.timestamp > DateTime.Now.AddHours(-1 * period_hours))).GroupBy(b => b.Username, b => b.timestamp);
                                    // Exactly 4 names show the first two plus "2 more"; more than
                                    // 4 show the first three plus the remainder, so 6 names show
                                    // three plus 3; fewer than 4 are all listed.
                                    if (curUsers.Count() == 4)
                                    {
                                        username = username + ", " + string.Format(Strings.strAccount2plus, curUsers.ElementAt(0).Key, curUsers.ElementAt(1).Key, curUsers.Count() - 2);
                                    }
                                    else if (curUsers.Count() > 4)
                                    {
                                        username = username + ", " + string.Format(Strings.strAccount3plus, curUsers.ElementAt(0).Key, curUsers.ElementAt(1).Key, curUsers.ElementAt(2).Key, curUsers.Count() - 3);
                                    }
                                    else
                                    {
                                        foreach (var curuser in curUsers)
                                        {
                                            username = username + ", " + curuser.Key;
                                        }
                                    }
                                }
                                // Every part was added with a leading ", ", so Substring(2)
                                // removes only the first separator.
                                targets = targets.Substring(2); // ignore the first comma
                                username = username.Substring(2); // ignore the first comma

                                var blocked_ip = new BlockedIP();
                                blocked_ip.IP = curIPAttacks.Key;
                                blocked_ip.when_listed = System.DateTime.Now;
                                blocked_ip.Target = targets;
                                blocked_ip.Username = WebUtility.HtmlEncode(username);
                                // Count is the number of this IP's attacks in the period.
                                blocked_ip.Count = curIPAttacks.Count();
                                blocked_ip.User_notified = false; // we'll tell the user who gets noticed about this IP in the Email_Thread

                                lock (new_BlockedIPs_lock)
                                {
                                    new_BlockedIPs.Add(blocked_ip);
                                }
                            }
                        }
                    }
                }

                // account based counting:
                // multiple attackers to same user (botnet):
                foreach (var UserIP in Attacks.Where(a1 => (a1.timestamp > DateTime.Now.AddHours(-1 * period_hours))).GroupBy(uip => uip.Username))
                {
                    // Placeholder and empty user names are not counted as a shared target, so
                    // attacks without a real user name can't trigger per-user-name blocks.
                    if ((UserIP.Key == "[not logged]") ||
                        (UserIP.Key == "[unknown]") ||
                        (UserIP.Key == ""))
                    {
                        continue;
                    }

                    var distinctIPsforNonblankUsername = Attacks.Where(a1 => (a1.timestamp > DateTime.Now.AddHours(-1 * period_hours) && a1.Username == UserIP.Key)).GroupBy(ggg => ggg.IP);
                    // Example: with botnet_trigger_24h 10, a name tried from 10 distinct IPs in 24
                    // hours makes all 10 candidates; those already blocked or queued only get
                    // their Count raised.
                    if (distinctIPsforNonblankUsername.Count() >= Botnet_threshold)
                    {
                        lock (BlockedIPs_lock)
                        {
                            // block all items in this botnet attack
                            foreach (var one_of_the_culprits in distinctIPsforNonblankUsername
                                )
                            {
                                // first check whether IP is blocked already:

                                var blocked_opponent = BlockedIPs.Find(bip => bip.IP == one_of_the_culprits.Key);
                                if (blocked_opponent != null)
                                {
                                    blocked_opponent.Count++;
                                    continue;
                                }
                                BlockedIP new_blocked_opponent = null;
                                lock (new_BlockedIPs_lock)
                                {
                                    new_blocked_opponent = new_BlockedIPs.Find(bip => bip.IP == one_of_the_culprits.Key);
                                }
                                if (new_blocked_opponent != null)
                                {
                                    new_blocked_opponent.Count++;
                                    continue;
                                }

                                if (License.Is_valid())
                                {
                                    cBotFenceFirewall.Add_IP_to_Firewall_Rule(FirewallRuleDescription, cIPrange.long_to_IPstr(one_of_the_culprits.Key));
                                }

                                updated = true;
                                // fetch targets and usernames for log
                                String targets = "";
                                String username = "";

                                lock (Attacks_lock)
                                {
                                    var result = Attacks.Where(a => ((a.IP == one_of_the_culprits.Key) && a.timestamp > DateTime.Now.AddHours(-1 * period_hours))).GroupBy(b => b.Target, b => b.Username);
                                    foreach (var curTargetsAndUsers in result
                                        )
                                    {
                                        targets = targets + ", " + curTargetsAndUsers.Key; // more than one target possible

                                        // fetch user(names):
                                        var curUsers = Attacks.Where(a => ((a.IP == one_of_the_culprits.Key) && (a.Target == curTargetsAndUsers.Key) && a.timestamp > DateTime.Now.AddHours(-1 * period_hours))).GroupBy(b => b.Username, b => b.timestamp);
                                        if (curUsers.Count() == 4)
                                        {
                                            username = username + ", " + string.Format(Strings.strAccount2plus, curUsers.ElementAt(0).Key, curUsers.ElementAt(1).Key, curUsers.Count() - 2);
                                        }
                                        else if (curUsers.Count() > 4)
                                        {
                                            username = username + ", " + string.Format(Strings.strAccount3plus, curUsers.ElementAt(0).Key, curUsers.ElementAt(1).Key, curUsers.ElementAt(2).Key, curUsers.Count() - 3);
                                        }
                                        else
                                        {
                                            foreach (var curuser in curUsers)
                                            {
                                                username = username + ", " + curuser.Key;
                                            }
                                        }
                                    }
                                    targets = targets.Substring(2); // ignore the first comma
                                    username = username.Substring(2); // ignore the first comma

                                    var blocked_ip = new BlockedIP();
                                    blocked_ip.IP = one_of_the_culprits.Key;
                                    blocked_ip.when_listed = System.DateTime.Now;
                                    blocked_ip.Target = targets;
                                    blocked_ip.Username = WebUtility.HtmlEncode(username);
                                    blocked_ip.Count = result.Count();
                                    blocked_ip.User_notified = false; // we'll tell the user who gets noticed about this IP in the Email_Thread
                                    // These entries carry LimitPerUsername, so ServicenewBlocks
                                    // logs them with the botnet message.
                                    blocked_ip.BlockReason = eBlockReason.LimitPerUsername;

                                    lock (new_BlockedIPs_lock)
                                    {
                                        new_BlockedIPs.Add(blocked_ip);
                                    }
                                }
                            } // for all culprits who had too many login attempts for the same user
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                debuglog("Exception in " + period_hours.ToString() + "h check attack: " + exc.ToString());
            }
            return updated;
        }

        // quick check for unique or first log attack
        // if this IP or username is already known, ignore (slow_check will catch this)
        private static void fast_Check_Attacks(long new_Attack_IP, // we must give the IP in this way because while goin through all possible IPs the "current" IP is not yet saved in an object
                                              String Username, // we need to pass this as well to prevent cross confusion if not all attacks result in username
                                              String Target, // in most cases needed to create block entry
                                              System.DateTime Timestamp)
        {
            // Only attacks from the last 60 minutes take part, since the caches cover one hour.
            TimeSpan ElapsedTime = System.DateTime.Now - Timestamp;
            if (ElapsedTime.TotalMinutes > 60) return; // only relevant for new attacks

            // Before the first cache build nothing is counted here; those attacks are judged by
            // the slow check.
            if (!did_first_Cache1hEvents) return;

            lock (AttackIPscached_lock)
            {
                var attackIPsCached = AttackIPscached.Find(a => a.IP == new_Attack_IP);

                if (attackIPsCached == null)
                {
                    attackIPsCached = new AttackIPcached();
                    attackIPsCached.IP = new_Attack_IP;
                    attackIPsCached.numAttacks = 0;

                    AttackIPscached.Add(attackIPsCached);
                }
                // Example: with attack_trigger_1h 5 and a cached count of 4, this attack makes it
                // 5 and the IP is blocked below unless it is already blocked or queued.
                attackIPsCached.numAttacks++;

                bool blocked_already = false;
                bool new_blocked_already = false;
                // Both lists are read under BlockedIPs_lock, which ServicenewBlocks holds while it
                // moves an entry from new_BlockedIPs to BlockedIPs, so the entry is found in one.
                lock (BlockedIPs_lock)
                {
                    var blocked_opponent = BlockedIPs.Find(c => c.IP == new_Attack_IP);
                    blocked_already = (blocked_opponent != null);
                    // An IP already blocked gets its Count raised by one per attack here.
                    if (blocked_already) blocked_opponent.Count++;
                    lock (new_BlockedIPs_lock)
                    {
                        var new_blocked_opponent = new_BlockedIPs.Find(b => b.IP == new_Attack_IP);
                        new_blocked_already = (new_blocked_opponent != null);
                        if (new_blocked_already) new_blocked_opponent.Count++;
                    }
                }

                if ((attackIPsCached.numAttacks >= Config.attack_trigger_1h) && (!new_blocked_already) && (!blocked_already))
                {
                    if (License.Is_valid())
                    {
                        debuglog("fast_check_attacks: Attack from " + cIPrange.long_to_IPstr(new_Attack_IP) + " exceeding trigger - listing in firewall now.");
                        cBotFenceFirewall.Add_IP_to_Firewall_Rule(FirewallRuleDescription, cIPrange.long_to_IPstr(new_Attack_IP));
                    }

                    var blocked_ip = new BlockedIP();
                    blocked_ip.IP = attackIPsCached.IP;
                    blocked_ip.when_listed = System.DateTime.Now;
                    blocked_ip.Target = Target;
                    blocked_ip.Username = WebUtility.HtmlEncode(Username);
                    blocked_ip.BlockReason = eBlockReason.LimitPerIP;
                    // Count starts at the cached one-hour attack count for this IP.
                    blocked_ip.Count = attackIPsCached.numAttacks;

                    lock (new_BlockedIPs_lock)
                    {
                        new_BlockedIPs.Add(blocked_ip);
                    }

                    do_check_attacks_ASAP = true;// do soon, but prevent that we're trying to do it right here
                }
            }
            // Placeholder or missing user names stop here, so they never enter the per-user-name
            // cache.
            if (Username == null) return;
            if (Username == "") return;
            if (Username == "[not logged]") return;
            if (Username == "[unknown]") return;

            lock (AttackedUsersCached_lock)
            {
                // now do the same for the globals by accounts (instead of IPs)
                var AttackedUser = AttackedUsersCached.Find(a => a.Username == Username);

                if (AttackedUser == null)
                {
                    AttackedUser = new AttackedUserCached();
                    AttackedUser.Username = Username;
                    AttackedUser.AttackingIPs = new List<long>();
                    AttackedUser.AttackingIPs.Add(new_Attack_IP);

                    AttackedUsersCached.Add(AttackedUser);
                }
                else if (!AttackedUser.AttackingIPs.Exists(ip => ip == new_Attack_IP))
                {
                    // add new IP to list
                    AttackedUser.AttackingIPs.Add(new_Attack_IP);
                }

                // Example: with botnet_trigger_1h 3, "admin" tried from A and B and now from C
                // reaches 3 IPs, so A, B and C are each queued unless already blocked or queued.
                // Every queued entry gets this attack's target and user name, and Count 3, the
                // number of IPs.
                if (AttackedUser.AttackingIPs.Count >= Config.botnet_trigger_1h)
                {
                    // common target of many IPs (botnet): block all of them
                    foreach (var block_this_ip in AttackedUser.AttackingIPs)
                    {
                        bool blocked_already = false;
                        bool new_blocked_already = false;
                        lock (BlockedIPs_lock)
                        {
                            var blocked_opponent = BlockedIPs.Find(c => c.IP == block_this_ip);
                            blocked_already = (blocked_opponent != null);
                            lock (new_BlockedIPs_lock)
                            {
                                var new_blocked_opponent = new_BlockedIPs.Find(b => b.IP == block_this_ip);
                                new_blocked_already = (new_blocked_opponent != null);
                            }
                        }

                        if ((!new_blocked_already) && (!blocked_already))
                        {
                            if (License.Is_valid())
                            {
                                debuglog("fast_check_attacks: Attack from " + cIPrange.long_to_IPstr(block_this_ip) + " exceeding botnet trigger for user " + AttackedUser.Username + " - listing in firewall now.");
                                cBotFenceFirewall.Add_IP_to_Firewall_Rule(FirewallRuleDescription, cIPrange.long_to_IPstr(block_this_ip));
                            }

                            var blocked_ip = new BlockedIP();

                            blocked_ip.IP = block_this_ip;
                            blocked_ip.when_listed = System.DateTime.Now;
                            blocked_ip.Target = Target;
                            blocked_ip.Username = WebUtility.HtmlEncode(Username);
                            blocked_ip.BlockReason = eBlockReason.LimitPerUsername;
                            blocked_ip.Count = AttackedUser.AttackingIPs.Count;

                            lock (new_BlockedIPs_lock)
                            {
                                new_BlockedIPs.Add(blocked_ip);
                            }
                        }
                    }
                    // Set whenever the name is at or over the trigger, even if every IP was
                    // already blocked, so each further attack on that name asks for a slow check.
                    do_check_attacks_ASAP = true;
                }
            }
        }

        /// <summary>
        /// Takes the same path as a parsed attack: queue, counters, fast check and a UI log line.
        /// Unlike the parsers it checks no exception lists and no Attacks_read_until. The log
        /// message with the user name is used only when the name is not null or empty.
        /// </summary>
        static public void AddAttack(AttackEntry entry)
        {
            lock (new_Attacks_lock)
            {
                new_Attacks.Add(entry);
            }
            debuglog("New Attack from external AddAttack: " + cIPrange.long_to_IPstr(entry.IP) + " " + entry.timestamp.ToString());
            cur_stats.NumAttacks1h++;
            cur_stats.NumAttacks24h++;
            fast_Check_Attacks(entry.IP, entry.Username, entry.Target, entry.timestamp);
            if ((entry.Username != null) && (entry.Username != ""))
            {
                log(string.Format(Strings.FailedXLoginUser, entry.Target, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
            }
            else
            {
                log(string.Format(Strings.FailedXLogin, entry.Target, entry.Username, cIPrange.long_to_IPstr(entry.IP)));
            }
        }


        // our regular, slow, attack check:
        static private void slow_Check_Attacks()
        {
            // Holds Attacks_lock throughout: merges new_Attacks into Attacks, runs the 1- and
            // 24-hour checks, then unblocks expired IPs. Changes save BlockedIPs.xml and
            // block_unblock_events.xml, but not attacks.xml.
            System.DateTime Method_start = System.DateTime.Now;

            debuglog("Slow_Check_Attacks...");
            bool updated = false;

            lock (Attacks_lock)
            {
                // first we add the new_Attacks to "Attacks" (so that "fast_check_attacks" don't need to do that)
                lock (new_Attacks_lock)
                {

                    // Attacks_lock is taken before new_Attacks_lock, so the merged list is
                    // complete before either period check starts.
                    Attacks.AddRange(new_Attacks);
                    new_Attacks.Clear();
                }

                // 1hour attack/new_BlockedIPs detection loop:
                // single IP attack:

                updated |= check_attacks_for_period(1);
                debuglog("after 1h check: " + ((int)(System.DateTime.Now - Method_start).TotalSeconds).ToString() + " seconds");
                updated |= check_attacks_for_period(24);
                debuglog("after 24h check: " + ((int)(System.DateTime.Now - Method_start).TotalSeconds).ToString() + " seconds");

                String notif = "";
                // detect any blocked IPs that can be unblocked because they've timed out:
                lock (BlockedIPs_lock)
                {
                    foreach (var bip in BlockedIPs)
                    {
                        // Example with hours_blocked 24 and hours_blocked_repeats 168: an IP
                        // listed 30 hours ago with one block event is unblocked; with two block
                        // events it stays until 168 hours have passed.
                        if (bip.when_listed < DateTime.Now.AddHours((-1) * Config.hours_blocked))
                        {
                            // was this a repeat offender?
                            bool repeat_offender = false;
                            lock (Block_unblock_events_lock)
                            {
                                repeat_offender = Block_unblock_events.Where(a => ((a.IP == bip.IP) && (a.block == true)
                                )).Count() > 1;
                            }

                            if (repeat_offender)
                            {
                                // enough to wait the longer period
                                if (bip.when_listed > DateTime.Now.AddHours((-1) * Config.hours_blocked_repeats))
                                {
                                    continue;
                                }
                            }

                            int time_waited = Config.hours_blocked;
                            if (repeat_offender) time_waited = Config.hours_blocked_repeats;

                            notif = notif + bip.IP + "\n";
                            log(string.Format(Strings.strUnblocking, cIPrange.long_to_IPstr(bip.IP), time_waited));

                            // Keeps the UI's blocked count current until calc_Statistics recounts.
                            cur_stats.NumTotalIPsBlocked--;

                            // we want a list of blocked and unblocked IPs (to ignore blocking again an already blocked IP):
                            Block_unblock_event event_in_list = new Block_unblock_event(bip);
                            event_in_list.block = false;
                            // The unblock event is dated now, so the next report counts it in the
                            // period when the unblock happened.
                            event_in_list.when_listed = DateTime.Now;
                            lock (Block_unblock_events_lock)
                            {
                                Block_unblock_events.Add(event_in_list);
                            }

                            cBotFenceFirewall.Remove_IP_from_Firewall_Rule(cIPrange.long_to_IPstr(bip.IP));
                            // The IP is set to 0 as a marker; the list cannot change during
                            // foreach, so removal waits for the RemoveAll after the loop.
                            bip.IP = 0;
                            updated = true;
                        }
                    }
                    BlockedIPs.RemoveAll(aip => aip.IP == 0);
                }
                debuglog("after removing expired blocks: " + ((int)(System.DateTime.Now - Method_start).TotalSeconds).ToString() + " seconds");
            }
            if (updated)
            {
                lock (BlockedIPs_lock)
                {
                    Write_blocked_IPs_to_file(BlockedIPs);
                }
                lock (Block_unblock_events_lock)
                {
                    Write_block_unblock_events(Block_unblock_events);
                }
            }
            debuglog("checked " + Attacks.Count().ToString() + " attacks in " + ((int)(System.DateTime.Now - Method_start).TotalSeconds).ToString() + " seconds");
        }

        //
        // read attacks from file
        //
        static private List<AttackEntry> Read_Attacks_from_file()
        {
            // attacks.xml lives in the assembly folder. A missing or unreadable file gives an
            // empty list, so the service then starts with no attack history and Attacks_read_until
            // 7 days back.
            String attacks_filename = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\attacks.xml";
            try
            {
                if (!System.IO.File.Exists(attacks_filename))
                {
                    return new List<AttackEntry>();
                }

                XmlSerializer deserializer = new XmlSerializer(typeof(List<AttackEntry>));
                using (TextReader reader = new StreamReader(attacks_filename))
                {
                    return (List<AttackEntry>)deserializer.Deserialize(reader);
                }
            }
            catch (Exception exc)
            {
                debuglog("Exception in Read_Attacks: " + exc.ToString());

            }
            return new List<AttackEntry>();
        }

        //
        // Write new attack list to file
        //
        static private void Write_Attacks_to_file()
        {
            System.DateTime Method_start = System.DateTime.Now;
            debuglog("Write_Attacks_to_file");
            // The list is copied under Attacks_lock and the copy is serialized, so the file is
            // written from a stable snapshot.
            List<AttackEntry> attacks_copy = new List<AttackEntry>();
            lock (Attacks_lock)
            {
                attacks_copy.AddRange(Attacks);
            }
            // write new attacks file
            String attacks_filename = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\attacks.xml";
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<AttackEntry>));
                // StreamWriter replaces any existing file content with the new list.
                TextWriter writer = new StreamWriter(attacks_filename);
                serializer.Serialize(writer, attacks_copy);
                writer.Close();
            }
            catch (Exception exc)
            {
                debuglog("Exception in Write_Attacks: " + exc.ToString());

            }
            int method_execution_time = (int)(System.DateTime.Now - Method_start).TotalSeconds;
            debuglog("end of Write_Attacks_to_file: " + method_execution_time.ToString() + " seconds");
        }

        //
        // Read block/unblock events from file
        //
        static private List<Block_unblock_event> Read_block_unblock_events()
        {
            // Missing or unreadable block_unblock_events.xml gives an empty history, so no IP
            // counts as a repeat offender.
            String events_filename = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\block_unblock_events.xml";
            try
            {
                if (!System.IO.File.Exists(events_filename))
                {
                    return new List<Block_unblock_event>();
                }

                XmlSerializer deserializer = new XmlSerializer(typeof(List<Block_unblock_event>));
                using (TextReader reader = new StreamReader(events_filename))
                {
                    return (List<Block_unblock_event>)deserializer.Deserialize(reader);
                }
            }
            catch (Exception exc)
            {
                debuglog("Exception in Read_block_unblock_events: " + exc.ToString());

            }
            return new List<Block_unblock_event>();
        }


        //
        // write block/unblock events to file
        //
        static private void Write_block_unblock_events(List<Block_unblock_event> events)
        {
            String events_filename = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\block_unblock_events.xml";
            try
            {
                // Writes the list it is given; callers hold Block_unblock_events_lock while it
                // runs.
                XmlSerializer serializer = new XmlSerializer(typeof(List<Block_unblock_event>));
                TextWriter writer = new StreamWriter(events_filename);
                serializer.Serialize(writer, events);
                writer.Close();
            }
            catch (Exception exc)
            {
                debuglog("Exception in Write_block_unblock_events: " + exc.ToString());

            }
        }

        //
        // Write new blocked IP list to file
        //
        static private void Write_blocked_IPs_to_file(List<BlockedIP> blocked_IPs)
        {
            // write new BlockedIPs file
            String blocked_ips_filename = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\BlockedIPs.xml";
            try
            {
                // Callers hold BlockedIPs_lock while the list is serialized; the file is replaced
                // with the new content.
                XmlSerializer serializer = new XmlSerializer(typeof(List<BlockedIP>));
                TextWriter writer = new StreamWriter(blocked_ips_filename);
                serializer.Serialize(writer, blocked_IPs);
                writer.Close();
            }
            catch (Exception exc)
            {
                debuglog("Exception in Write_blocked_IPs: " + exc.ToString());

            }
        }

        //
        // Read "blocked IPs" file
        //
        static private List<BlockedIP> Read_blocked_IPs_from_file()
        {
            // BlockedIPs.xml lives in the assembly folder; missing or unreadable gives an empty
            // list.
            String blocked_ips_filename = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\BlockedIPs.xml";
            try
            {
                if (!System.IO.File.Exists(blocked_ips_filename))
                {
                    return new List<BlockedIP>();
                }

                XmlSerializer deserializer = new XmlSerializer(typeof(List<BlockedIP>));
                using (TextReader reader = new StreamReader(blocked_ips_filename))
                {
                    return (List<BlockedIP>)deserializer.Deserialize(reader);
                }
            }
            catch (Exception exc)
            {
                debuglog("Exception in Read_blocked_IPs: " + exc.ToString());

            }
            return new List<BlockedIP>();
        }

        //
        // Log for UI
        //

        static private Object loglist_lock = new Object();
        /// <summary>
        /// Pending lines for the UI, capped at 1000 by dropping the oldest; getNextLogLine removes
        /// them one at a time.
        /// </summary>
        static private List<String> loglist = new List<String>(); // for current reads
        /// <summary>
        /// The last 100 lines, kept so Reconnect_to_log can refill the pending list for a
        /// reconnecting UI.
        /// </summary>
        static private List<String> loglist_last100 = new List<String>(); // to re-read on reconnect

        //
        // log
        //
        static object fileLock = new object();

        /// <summary>
        /// Prefixes the thread number with two digits: thread 7 and "text" give "07: text".
        /// </summary>
        public static void log(int thread_number, String whattolog)
        {
            log(String.Format("{0:00}: {1}", thread_number, whattolog));
        }

        public static void log(String whattolog)
        {
            log(DateTime.Now, whattolog);
        }

        /// <summary>
        /// Writes the line to internals.log through debuglog, adds it to both UI lists, then
        /// appends it to BotFenceService.log. loglist stamps with logtime and loglist_last100 with
        /// the current time, so a backdated attack shows its own time only in the pending list.
        /// </summary>
        public static void log(DateTime logtime, String whattolog)
        {
            debuglog(whattolog + " (" + logtime.ToString() + ")");

            lock (loglist_lock)
            {
                loglist.Add(logtime.ToString() + ": " + whattolog);
                while (loglist.Count > 1000)
                {
                    loglist.RemoveAt(0);
                }

                loglist_last100.Add(DateTime.Now.ToString() + ": " + whattolog);
                while (loglist_last100.Count > 100)
                {
                    loglist_last100.RemoveAt(0);
                }
            }

            String toBeLogged = whattolog;
            lock (fileLock)
            {
                try
                {
                    String baseFileName = "BotFenceService";
                    String folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    String filename = folder + "\\" + baseFileName + ".log";
                    String fileNameOld = filename + ".old";
                    var fileNameYesterday = folder + "\\" + baseFileName + DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + ".log";

                    // Daily files apply only after LoadConfig or SaveConfig has supplied the log
                    // options; before that every line is simply appended.
                    if (Logfile_options_configured && DailyLogfiles)
                    {
                        if (!File.Exists(fileNameYesterday) && File.Exists(filename))
                        { // only do this once since when this file does not exist yet and at least one run has taken place, the logfile will be moved every time otherwise...
                            File.Move(filename, fileNameYesterday);
                        }
                        if (DeleteLogfilesAfterNrDays > 0)
                        {
                            // With DeleteLogfilesAfterNrDays 30, files for 30 to 34 days ago are
                            // deleted on each call; a missing file only hits the empty catch.
                            for (int extra_day = 0; extra_day < 5; extra_day++)
                            {
                                try
                                {
                                    File.Delete(folder + "\\" + baseFileName + DateTime.Now.AddDays(0 - DeleteLogfilesAfterNrDays - extra_day).ToString("yyyyMMdd") + ".log");
                                }
                                catch
                                { // the old logfile may not exist
                                }
                            }
                        }
                    }

                    // TimeSpan.Hours is the hour part of the gap, so 90 minutes since the last
                    // trim gives 1 and leads to a trim, while 40 minutes gives 0 and a plain
                    // append.
                    if ((DateTime.Now - last_time_shortened).Hours < 1 || !Logfile_options_configured || (Logfile_options_configured && DailyLogfiles))
                    {
                        // just append a line in most cases - we don't want too many I/O slowing our computer down
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        if (!File.Exists(filename))
                        {
                            File.CreateText(filename).Close();
                        }

                        using (StreamWriter outputFile = File.AppendText(filename))
                        {
                            outputFile.Write(DateTime.Now.ToString() + ": " + toBeLogged + System.Environment.NewLine);
                            outputFile.Flush();
                            outputFile.Close();
                        }
                        return;
                    }
                    else
                    {
                        if (Logfile_options_configured)
                        {
                            last_time_shortened = DateTime.Now;
                            if (!Directory.Exists(folder))
                            {
                                Directory.CreateDirectory(folder);
                            }

                            if (!File.Exists(filename))
                            {
                                File.CreateText(filename).Close();
                            }
                            if (File.Exists(fileNameOld))
                            {
                                File.Delete(fileNameOld);
                            }

                            File.Move(filename, fileNameOld);
                            File.CreateText(filename).Close();

                            int num_lines = 0;
                            using (var sr = new StreamReader(fileNameOld))
                            {
                                while (sr.ReadLine() != null)
                                    num_lines++;
                            }


                            // write the last part of the filelog to the new file:
                            using (StreamWriter outputFile = File.AppendText(filename))
                            {
                                int this_line = 0;
                                using (var sr = new StreamReader(fileNameOld))
                                {
                                    String line;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        // Keeps only the newest lines: with 1200 lines and
                                        // MaxLogfileLines 1000, indexes 201 to 1199 are copied
                                        // (999 lines), and the new line makes 1000.
                                        if (this_line > num_lines - MaxLogfileLines)
                                        {
                                            outputFile.WriteLine(line);
                                        }
                                        this_line++;
                                    }
                                }

                                File.Delete(fileNameOld);

                                outputFile.WriteLine(logtime.ToString() + ": " + toBeLogged);
                                outputFile.Flush();
                                outputFile.Close();
                            }
                        }
                    }
                }
                catch (IOException e)
                {

                    // Only IOException falls back to the Windows event log under the
                    // "BotFenceService" source; other exceptions go to the caller.
                    EventLog.WriteEntry("BotFenceService", "Error trying to log \"" + whattolog + "\": " + e.ToString());
                }
            }
        }
        public static void debuglog(int thread_number, int numthreads, String whattolog)
        {
            debuglog(String.Format("{0:00}/{1:00}: {2}", thread_number, numthreads, whattolog));
        }

        static private DateTime last_time_shortened = DateTime.Now;
        static object debug_fileLock = new object(); // separate log file for debug 
        static private DateTime debug_last_time_shortened = DateTime.Now;

        /// <summary>
        /// Same append-or-trim scheme as log, for internals.log, with a fixed limit of 25000 lines
        /// and a trim at most once an hour.
        /// </summary>
        public static void debuglog(String whattolog)
        {
            String internal_logname = "internals.log";
            int internal_logsize = 25000;
            // debug
            String toBeLogged = whattolog;
            lock (debug_fileLock)
            {
                try
                {
                    String logfile_folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    String filename = logfile_folder + "\\" + internal_logname;
                    String fileNameOld = filename + ".old";

                    if ((DateTime.Now - debug_last_time_shortened).Hours < 1)
                    {
                        // just append a line in most cases - we don't want too many I/O slowing our computer down
                        if (!Directory.Exists(logfile_folder))
                        {
                            Directory.CreateDirectory(logfile_folder);
                        }

                        if (!File.Exists(filename))
                        {
                            File.CreateText(filename).Close();
                        }

                        using (StreamWriter outputFile = File.AppendText(filename))
                        {
                            outputFile.Write(DateTime.Now.ToString() + ": " + toBeLogged + System.Environment.NewLine);
                            outputFile.Flush();
                            outputFile.Close();
                        }
                    }
                    else
                    {
                        debug_last_time_shortened = DateTime.Now;
                        if (!Directory.Exists(logfile_folder))
                        {
                            Directory.CreateDirectory(logfile_folder);
                        }

                        if (!File.Exists(filename))
                        {
                            File.CreateText(filename).Close();
                        }
                        if (File.Exists(fileNameOld))
                        {
                            File.Delete(fileNameOld);
                        }

                        File.Move(filename, fileNameOld);
                        File.CreateText(filename).Close();

                        int num_lines = 0;
                        using (var sr = new StreamReader(fileNameOld))
                        {
                            while (sr.ReadLine() != null)
                                num_lines++;
                        }


                        // write the last part of the filelog to the new file:
                        using (StreamWriter outputFile = File.AppendText(filename))
                        {
                            int this_line = 0;
                            using (var sr = new StreamReader(fileNameOld))
                            {
                                String line;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    // Example: 30000 lines keep indexes 5001 to 29999, which is
                                    // 24999 lines, and the new line makes 25000.
                                    if (this_line > num_lines - internal_logsize)
                                    {
                                        outputFile.WriteLine(line);
                                    }
                                    this_line++;
                                }
                            }

                            File.Delete(fileNameOld);

                            outputFile.WriteLine(DateTime.Now.ToString() + ": " + toBeLogged);
                            outputFile.Flush();
                            outputFile.Close();
                        }
                    }
                }
                catch (IOException e)
                {

                    EventLog.WriteEntry("BotFenceService", "Error trying to log \"" + whattolog + "\": " + e.ToString());
                }
            }

        }

        /// <summary>
        /// False until LoadConfig runs; while false, log skips daily-file handling and trimming and
        /// only appends.
        /// </summary>
        static bool Logfile_options_configured = false;

        /// <summary>
        /// WCF call. Loads a new settings object with LoadSettings(false), copies its log options
        /// into the static fields and enables them; the shared Config is left untouched.
        /// </summary>
        public cAbsSettings LoadConfig()
        {
            debuglog("WCF LoadConfig()");
            cAbsSettings ThisConfig = new cAbsSettings();
            ThisConfig.LoadSettings(false);
            DailyLogfiles = ThisConfig.DailyLogfiles;
            MaxLogfileLines = ThisConfig.MaxLogfileLines;
            DeleteLogfilesAfterNrDays = ThisConfig.DeleteLogfilesAfterNrDays;
            Logfile_options_configured = true;
            return ThisConfig;
        }

        /// <summary>
        /// Log-file options taken from the settings by LoadConfig and SaveConfig and read by log
        /// for daily files, trimming and deletion.
        /// </summary>
        static bool DailyLogfiles;
        static int MaxLogfileLines;
        static int DeleteLogfilesAfterNrDays;

        /// <summary>
        /// WCF call. It saves the settings the UI sent and signals ServiceMain to reload them. The
        /// log options take effect at once.
        /// </summary>
        public void SaveConfig(cAbsSettings config)
        {
            debuglog("WCF SaveConfig()");
            config.SaveSettings();
            Main_Reread_Settings = true;
            DailyLogfiles = config.DailyLogfiles;
            MaxLogfileLines = config.MaxLogfileLines;
            DeleteLogfilesAfterNrDays = config.DeleteLogfilesAfterNrDays;
        }

        public String getVersion()
        {
            return Program_Versionstring;
        }

        /// <summary>
        /// Returns and removes the oldest pending UI line, or "" when none are pending; the UI gets
        /// one line per call.
        /// </summary>
        public String getNextLogLine()
        {
            String retval = "";
            lock (loglist_lock)
            {
                if (loglist.Count > 0)
                {
                    retval = loglist[0];
                    loglist.RemoveAt(0);
                }
            }
            return retval;
        }

        /// <summary>
        /// Replaces the pending lines with the last 100, so a reconnecting UI sees recent history;
        /// pending lines not yet read are dropped.
        /// </summary>
        public void Reconnect_to_log()
        {
            lock (loglist_lock)
            {
                loglist = new List<String>(); // don't repeat data that we already loaded before "last" quarter hour
                loglist.AddRange(loglist_last100);
            }
        }

        public IPA_Stats getStatistics()
        {
            IPA_Stats retval = null;
            lock (cur_stats_lock)
            {
                retval = cur_stats;
            }
            return retval;
        }

        /// <summary>
        /// Builds a new IPA_Stats from BlockedIPs and Attacks and swaps it in under cur_stats_lock,
        /// so readers get either the old object or the complete new one. Attacks still in
        /// new_Attacks are not counted.
        /// </summary>
        public void calc_Statistics()
        {
            System.DateTime Method_start = System.DateTime.Now;
            debuglog("calc_Statistics");
            try
            {
                IPA_Stats new_stats = new IPA_Stats();

                new_stats.Top10CountriesIPs = new int[10];
                new_stats.Top10CountriesNames = new String[10];

                int i;
                // Both arrays always hold 10 slots; with three countries, slots 3 to 9 stay "" and
                // 0.
                for (i = 0; i < 10; i++)
                {
                    new_stats.Top10CountriesNames[i] = "";
                    new_stats.Top10CountriesIPs[i] = 0;
                }

                // # countries affected and country with highest # of attacks
                // #1 Currently: list of IPs blocked
                // from these sources:
                lock (BlockedIPs_lock)
                {
                    new_stats.NumTotalIPsBlocked = BlockedIPs.Count();

                    // Blocked IPs per country, most first; the count is IPs, not attacks, despite
                    // the property name.
                    var countries_total = BlockedIPs.GroupBy(n => n.Country)
         .Select(n => new { Country = n.Key, Attacks = n.Count() })
         .OrderBy(n => (-1) * n.Attacks);

                    // #2 - top 10 list:
                    int ctr = 0;
                    foreach (var item in countries_total)
                    {
                        if (item.Country == "")
                        {
                            continue;
                        }
                        // Blocked IPs without a country are skipped without using a slot, so the
                        // list holds the ten largest named countries.
                        if (ctr > 9)
                        {
                            break;
                        }
                        new_stats.Top10CountriesNames[ctr] = item.Country;
                        new_stats.Top10CountriesIPs[ctr] = item.Attacks;
                        ctr++;
                    }
                }

                // # attacks last hour and last day
                lock (Attacks_lock)
                {
                    new_stats.NumAttacks1h = Attacks.Where(a =>
            (a.timestamp > System.DateTime.Now.AddHours(-1))
          ).Count();

                    new_stats.NumAttacks24h = Attacks.Where(a =>
        (a.timestamp > System.DateTime.Now.AddHours(-24))
      ).Count();
                    // # source IPs that initiated these attacks

                    new_stats.NumIPs1h =
            Attacks.Where(a => a.timestamp > System.DateTime.Now.AddHours(-1)).GroupBy(a => a.IP).Count();

                    // Distinct source IPs with at least one attack in the last 24 hours; NumIPs1h
                    // does the same for one hour.
                    new_stats.NumIPs24h =
        Attacks.Where(a => a.timestamp > System.DateTime.Now.AddHours(-24)).GroupBy(a => a.IP).Count();

                }

                lock (cur_stats_lock)
                {
                    cur_stats = new_stats;
                }
            }
            catch (Exception exc)
            {
                debuglog("Exception when calculating stats: " + exc.ToString());
            }
            int method_execution_time = (int)(System.DateTime.Now - Method_start).TotalSeconds;
            debuglog("end of calc_Statistics: " + method_execution_time.ToString() + " seconds");
        }
    }
}
