/*
 * Polls the service once a second through a WCF client and shows its version, new log lines and
 * statistics. When there is no client, at start or after any failure, it creates one, shows the
 * version and calls Reconnect_to_log, then drains the log queue and rebuilds the statistics text.
 * Any exception drops the client, so the next tick connects afresh. An outage is written to the
 * local log file only once, until a connection succeeds again. The Settings button hands the
 * connected client to the configuration dialog and does nothing while there is none.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BotFenceAdmin.BotFenceService;

namespace BotFenceAdmin
    {
    /// <summary>
    /// The admin's main window: the service's version, its log lines as they come and its
    /// statistics; it opens the settings. While the service cannot be reached it keeps trying.
    /// </summary>
    public class FormMain : Form
        {
        private WCFServiceAbsClient client;
        /// <summary>
        /// Set after an outage is reported; cleared only once a new client has connected, so
        /// failing ticks write a single log line.
        /// </summary>
        private bool unreachable_told = false;
        private Label lblVersion = new Label() { Left = 12, Top = 12, Width = 460, Height = 20 };
        private TextBox tbLog = new TextBox() { Left = 12, Top = 40, Width = 560, Height = 300, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private Label lblStatistics = new Label() { Left = 12, Top = 350, Width = 560, Height = 60 };
        private Button btnSettings = new Button() { Left = 480, Top = 8, Width = 92, Height = 26, Text = "Settings..." };
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so Update_from_service may touch the
        /// controls directly.
        /// </summary>
        private Timer timer1 = new Timer() { Interval = 1000 };

        public FormMain()
            {
            Text = "BotFence";
            ClientSize = new System.Drawing.Size(584, 420);
            Controls.Add(lblVersion);
            Controls.Add(tbLog);
            Controls.Add(lblStatistics);
            Controls.Add(btnSettings);
            btnSettings.Click += btnSettings_Click;
            timer1.Tick += (sender, e) => Update_from_service();
            // The first fetch runs on Load, before the timer starts, so data appears without a
            // one-second wait.
            Load += (sender, e) => { Update_from_service(); timer1.Start(); };
            }

        /// <summary>
        /// Connects if need be (then the service replays its recent log lines), fetches the new
        /// log lines and the statistics.
        /// </summary>
        public void Update_from_service()
            {
            try
                {
                // Null at start and after any failed call, because the catch block resets it.
                if(client == null)
                    {
                    client = new WCFServiceAbsClient();
                    lblVersion.Text = "BotFence service " + client.getVersion();
                    client.Reconnect_to_log();
                    // Cleared only after the version and reconnect calls both succeed, so a
                    // failure while connecting counts as the same outage.
                    unreachable_told = false;
                    }
                string line;
                // Drains every queued line in one tick; an empty string marks the end of the
                // queue.
                while((line = client.getNextLogLine()) != "")
                    tbLog.AppendText(line + Environment.NewLine);
                IPA_Stats stats = client.getStatistics();
                lblStatistics.Text = string.Format("Last hour: {0} attacks from {1} addresses. Last 24 hours: {2} attacks from {3} addresses. Blocked now: {4}.",
                    stats.NumAttacks1h, stats.NumIPs1h, stats.NumAttacks24h, stats.NumIPs24h, stats.NumTotalIPsBlocked);
                // Names stop at the array end or the first empty name, and Top10CountriesIPs is
                // read at the same index. For example, names {"DE","FR",""} with counts {12,5,0}
                // add "Top countries: DE 12, FR 5".
                for(int i = 0; stats.Top10CountriesNames != null && i < stats.Top10CountriesNames.Length && stats.Top10CountriesNames[i] != ""; i++)
                    lblStatistics.Text += (i == 0 ? Environment.NewLine + "Top countries: " : ", ") + stats.Top10CountriesNames[i] + " " + stats.Top10CountriesIPs[i];
                }
            catch(Exception ex)
                {
                if(!unreachable_told)
                    {
                    log("The service cannot be reached: " + ex.Message);
                    lblVersion.Text = "The BotFence service cannot be reached; trying again.";
                    unreachable_told = true;
                    }
                // Dropping the client makes the next tick reconnect; until then btnSettings_Click
                // returns at once.
                client = null;
                }
            }

        private void btnSettings_Click(object sender, EventArgs e)
            {
            if(client == null) return;
            FormConfig form = new FormConfig();
            // The settings wrap the connected client, and the licensing object reads its licence
            // fields from the same settings object.
            form.Config = new cAbsSettingsClient(client);
            form.License = new Seldenix.Licensing("AUTOBLOK", form.Config);
            form.ShowDialog(this);
            }

        /// <summary>
        /// Appends a line to BotFenceAdmin.log beside the exe.
        /// </summary>
        public static void log(string text)
            {
            try
                {
                // Only IOException is swallowed. The timestamp uses the current culture's date
                // format.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BotFenceAdmin.log"), DateTime.Now.ToString() + ": " + text + Environment.NewLine);
                }
            catch(IOException)
                {
                }
            }
        }

    static class Program
        {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
            {
            Application.EnableVisualStyles();
            Application.Run(new FormMain());
            }
        }
    }
