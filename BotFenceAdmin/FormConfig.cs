/*
 * Edits the monitor's settings in a tabbed dialog, copying values from the settings object into
 * the controls on load and back again when OK passes validation. FormConfig_Load fills every
 * control, then EnableDisableElements turns dependent inputs on or off from the radio buttons and
 * check boxes, and the CheckedChanged handlers call it again when those change. The never-block IP
 * ranges and accounts are edited straight in Config's lists, and each list box is rebuilt from its
 * list after every change, so list positions and box positions match. btnOK_Click validates,
 * writes every field back and calls SaveSettings; the license tab and the context help pages are
 * driven by the license object and the selected tab.
 */
using System;
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
namespace BotFenceAdmin {
   public partial class FormConfig: Form
   {
      /// <summary>
      /// Settings being edited; the caller must assign it before the form is shown, because
      /// FormConfig_Load calls into it at once.
      /// </summary>
      public cAbsSettingsClient Config;
      /// <summary>
      /// License object used by the load check, the license tab and the activation button; it must
      /// also be set before the form loads.
      /// </summary>
      public Seldenix.Licensing License;

      public FormConfig()
      {
         InitializeComponent();
      }
      #region Form Code

      private void FormConfig_Load(object sender, EventArgs e)
      {
         // Settings are reloaded before the controls are filled, so the dialog shows the stored
         // values rather than whatever the object held in memory.
         Config.LoadSettings(true);
         // A false return shows the expired-trial dialog modally, but loading continues afterwards
         // and the settings stay editable.
         if (!License.At_Program_Start())
         {
             Seldenix.TrialExpiredForm tef = new Seldenix.TrialExpiredForm();
             tef.ShowDialog();
         }
         else
         {
             License.Maybe_warn_about_5_days_trial_left();
         }
         tbAdminEmail.Text = Config.Admin_Email;
         cbEmailEach.Checked = Config.Email_each_listing;
         cbEmailDaily.Checked = Config.Email_daily;
         cbEmailWeekly.Checked = Config.Email_weekly;
         tbAttackTrigger.Text = Config.attack_trigger_1h.ToString();
         tbAttackTrigger24h.Text = Config.attack_trigger_24h.ToString();
         tbBotnetTrigger.Text = Config.botnet_trigger_1h.ToString();
         tbBotnetTrigger24h.Text = Config.botnet_trigger_24h.ToString();
         cbLogfileDeleteOld.Checked = Config.hours_blocked > 0;
         tbUnblockAfter.Text = Config.hours_blocked.ToString();
         tbUnblockAfterRepeats.Text = Config.hours_blocked_repeats.ToString();
         // The two radio buttons encode one bool: rbLogfile1 means size-limited log files,
         // rbLogfile2 means daily files.
         rbLogfile1.Checked = !Config.DailyLogfiles;
         rbLogfile2.Checked = Config.DailyLogfiles;
         tbLogfileSize.Text = Config.MaxLogfileLines.ToString();
         tbLogfileAgelimit.Text = Config.DeleteLogfilesAfterNrDays.ToString();
         // This assignment decides the box's final state: a stored day limit of 0 means old logs
         // are kept, so the box starts unchecked.
         cbLogfileDeleteOld.Checked = Config.DeleteLogfilesAfterNrDays > 0;
         cbMonitorWindowsLogin.Checked = Config.Monitor_Windows;
         cbMonitorSQLserver.Checked = Config.Monitor_SQLServer;
         tbExchangeLogPath.Text = Config.Exchange_Logfolder;
         // If the config value is true, this assignment raises cbMonitorExchange_CheckedChanged.
         // With no folder saved, that handler runs the Exchange shell query while the form is
         // still loading.
         cbMonitorExchange.Checked = Config.Monitor_Exchange;
         cbMonitorFTP.Checked = Config.Monitor_FTP;
         tbFTPfolder.Text = Config.FTP_Foldername;
         cbMonitorFilezilla.Checked = Config.Monitor_Filezilla;
         tbFilezillaFilename.Text = Config.Filezilla_Filename;
         cbNotifyExpire.Checked = Config.NotifyOnLicenseExpired;
         tbNotifyExpire.Text = Config.LicenseNotificationEmail;
         // Mirrors cbNotifyExpire_CheckedChanged, which only runs on later changes and may not run
         // here if the value is unchanged.
         tbNotifyExpire.Enabled = cbNotifyExpire.Checked;
         Fill_IP_List();
         Fill_Accounts_List();
         Display_Licensestate();
         // Runs last so the enabled states match the values just loaded.
         EnableDisableElements();
      }
      /// <summary>
      /// Nothing is written to Config unless every check passes; on failure the form stays open
      /// with error marks from errorProvider1. The code treats a true return from a Validation
      /// method as a failure, and each check gets the tab control and page that hold its field.
      /// </summary>
      private void btnOK_Click(object sender, EventArgs e)
      {
         // Clears marks from an earlier failed attempt so only the current problems show.
         errorProvider1.Clear();
         bool haserror = false;
         haserror |= Seldenix.Validation.IsEmailNotDotLocal(tbAdminEmail, errorProvider1, tcConfigpages, tpNotifications);
         haserror |= Seldenix.Validation.IsNumberMinMax(tbBotnetTrigger, 3, 1000, errorProvider1, tcConfigpages, tpBlocking);
         haserror |= Seldenix.Validation.IsNumberMinMax(tbBotnetTrigger24h, 5, 1000, errorProvider1, tcConfigpages, tpBlocking);
         haserror |= Seldenix.Validation.IsNumberMinMax(tbAttackTrigger, 5, 1000, errorProvider1, tcConfigpages, tpBlocking);
         // The 24h attack limit must exceed the 1h one, so the 1h value is parsed first only when
         // it is valid. Example: 1h = 20 gives an allowed 24h range of 21 to 1000000. If any
         // earlier check failed, the 1h value cannot be trusted and a fixed lower bound of 10 is
         // used instead.
         if (!haserror)
         {
            Config.attack_trigger_1h = Seldenix.Conversions.String_to_Int32_or_zero(tbAttackTrigger.Text);
            haserror |= Seldenix.Validation.IsNumberMinMax(tbAttackTrigger24h, Config.attack_trigger_1h + 1, 1000000, errorProvider1, tcConfigpages, tpBlocking);
         }
         else
            haserror |= Seldenix.Validation.IsNumberMinMax(tbAttackTrigger24h, 10, 1000000, errorProvider1, tcConfigpages, tpBlocking);
         haserror |= Seldenix.Validation.IsNumberMinMax(tbUnblockAfter, 1, 1000000, errorProvider1, tcConfigpages, tpBlocking);
         haserror |= Seldenix.Validation.IsNumberMinMax(tbUnblockAfterRepeats, 1, 1000000, errorProvider1, tcConfigpages, tpBlocking);
         // The size limit matters only for size-limited files and the age limit only for daily
         // files with deletion on, so each is validated only in that mode.
         if (rbLogfile1.Checked)
         {
            haserror |= Seldenix.Validation.IsNumberMinMax(tbLogfileSize, 1000, 1000000000, errorProvider1, tcConfigpages, tpAdvanced);
         }
         if (rbLogfile2.Checked && cbLogfileDeleteOld.Checked)
         {
            haserror |= Seldenix.Validation.IsNumberMinMax(tbLogfileAgelimit, 1, 3650, errorProvider1, tcConfigpages, tpAdvanced);
         }
         // The file only has to exist when that monitor is enabled.
         if (cbMonitorFilezilla.Checked)
         {
            haserror |= Seldenix.Validation.IsExistingFilename(tbFilezillaFilename, errorProvider1, tcConfigpages, tpBlocking);
         }
         if (cbNotifyExpire.Checked) {
            haserror |= Seldenix.Validation.IsEmailNotDotLocal(tbNotifyExpire, errorProvider1, tcConfigpages, tpLicense);
         }
         if (!haserror)
         {
            Config.Admin_Email = tbAdminEmail.Text;
            Config.Email_each_listing = cbEmailEach.Checked;
            Config.Email_daily = cbEmailDaily.Checked;
            Config.Email_weekly = cbEmailWeekly.Checked;
            Config.attack_trigger_1h = Seldenix.Conversions.String_to_Int32_or_zero(tbAttackTrigger.Text);
            Config.attack_trigger_24h = Seldenix.Conversions.String_to_Int32_or_zero(tbAttackTrigger24h.Text);
            Config.botnet_trigger_1h = Seldenix.Conversions.String_to_Int32_or_zero(tbBotnetTrigger.Text);
            Config.botnet_trigger_24h = Seldenix.Conversions.String_to_Int32_or_zero(tbBotnetTrigger24h.Text);
            Config.hours_blocked = Seldenix.Conversions.String_to_Int32_or_zero(tbUnblockAfter.Text);
            Config.hours_blocked_repeats = Seldenix.Conversions.String_to_Int32_or_zero(tbUnblockAfterRepeats.Text);
            // Written as the inverse of rbLogfile1, matching how FormConfig_Load sets the two
            // radio buttons.
            Config.DailyLogfiles = !rbLogfile1.Checked;
            Config.MaxLogfileLines = Seldenix.Conversions.String_to_Int32_or_zero(tbLogfileSize.Text);


            // An unchecked box is stored as 0, the value FormConfig_Load reads back as unchecked.
            if (cbLogfileDeleteOld.Checked) Config.DeleteLogfilesAfterNrDays = Seldenix.Conversions.String_to_Int32_or_zero(tbLogfileAgelimit.Text);
            else Config.DeleteLogfilesAfterNrDays = 0;
            Config.Monitor_Windows = cbMonitorWindowsLogin.Checked;
            Config.Monitor_SQLServer = cbMonitorSQLserver.Checked;

            Config.Monitor_Exchange = cbMonitorExchange.Checked;
            Config.Exchange_Logfolder = tbExchangeLogPath.Text;

            Config.Monitor_FTP = cbMonitorFTP.Checked;
            Config.FTP_Foldername = tbFTPfolder.Text;

            Config.Monitor_Filezilla = cbMonitorFilezilla.Checked;
            Config.Filezilla_Filename = tbFilezillaFilename.Text;

            Config.NotifyOnLicenseExpired = cbNotifyExpire.Checked;
            Config.LicenseNotificationEmail = tbNotifyExpire.Text;
            // Persists everything, including the never-block lists that the Exceptions tab already
            // changed in memory.
            Config.SaveSettings();

            Close();
         }
      }

      /// <summary>
      /// Closes without calling SaveSettings; list edits made on the Exceptions tab are already in
      /// Config's lists in memory.
      /// </summary>
      private void btnCancel_Click(object sender, EventArgs e)
      {
         Close();
      }

      /// <summary>
      /// Maps the license state number 0 to 3 onto the status label and the Enter License button;
      /// any other value leaves both unchanged. States 1 and 3 set no color, so the label keeps
      /// whatever color it had before. Only state 2 disables activation and appends Config.Code to
      /// the text.
      /// </summary>
      public void Display_Licensestate()
      {
         switch (License.Licensestate())
         {
            case 0:
               licensestate.Text = licensestrings.strLicensestate0;
               licensestate.ForeColor = Color.DarkRed;
               btnEnterLicense.Enabled = true;
               break;
            case 1:
               licensestate.Text = licensestrings.strLicensestate1;
               btnEnterLicense.Enabled = true;
               break;
            case 2:
               licensestate.Text = licensestrings.strLicensestate2 + " (" + Config.Code + ")";
               licensestate.ForeColor = Color.DarkGreen;
               btnEnterLicense.Enabled = false;
               break;
            case 3:
               licensestate.Text = licensestrings.strLicensestate3;
               btnEnterLicense.Enabled = true;
               break;
         }
      }
      /// <summary>
      /// Activation and online validation run first, so the refreshed label shows their result.
      /// </summary>
      private void btnEnterLicense_Click(object sender, EventArgs e)
      {
         License.Activate();
         License.Validate_license_online();
         Display_Licensestate();
      }
      private void btnHelp_Click(object sender, EventArgs e)
      {

         // Opens whatever page HelpNamespace holds: the value from the form's resources until a
         // tab change sets a page for that tab.
         System.Diagnostics.Process.Start(helpProvider1.HelpNamespace);
      }
      #endregion Form Code
      private void rbLogfile1_CheckedChanged(object sender, EventArgs e)
      {
         EnableDisableElements();
      }

      private void rbLogfile2_CheckedChanged(object sender, EventArgs e)
      {
         EnableDisableElements();
      }
      /// <summary>
      /// Derives every dependent control's Enabled state from the current radio buttons and check
      /// boxes, so it can be called any number of times from load and from the change handlers. The
      /// age limit needs both daily files and the delete box checked. Only the button is toggled
      /// for the log file path, because its text box is read-only and set by browsing.
      /// </summary>
      private void EnableDisableElements()
      {
         tbLogfileSize.Enabled = rbLogfile1.Checked;
         cbLogfileDeleteOld.Enabled = rbLogfile2.Checked;
         tbLogfileAgelimit.Enabled = rbLogfile2.Checked && cbLogfileDeleteOld.Checked;

         btnFilezillaFilename.Enabled = cbMonitorFilezilla.Checked;

         tbFTPfolder.Enabled = cbMonitorFTP.Checked;
         btnFTPfolder.Enabled = cbMonitorFTP.Checked;

         tbExchangeLogPath.Enabled = cbMonitorExchange.Checked;
         btnExchangeLogPath.Enabled = cbMonitorExchange.Checked;
      }
      /// <summary>
      /// The filter index 2 preselects "All files"; the text box changes only when the dialog
      /// returns OK.
      /// </summary>
      private void btnFilezillaFilename_Click(object sender, EventArgs e)
      {
         var OpenFileDialog1 = new OpenFileDialog();
         OpenFileDialog1.Filter = "log files (*.log)|*.log|All files (*.*)|*.*";
         OpenFileDialog1.FilterIndex = 2;
         OpenFileDialog1.RestoreDirectory = true;
         if (OpenFileDialog1.ShowDialog() == DialogResult.OK)
         {
            tbFilezillaFilename.Text = OpenFileDialog1.FileName;
         }
      }
      private void cbMonitorFilezilla_CheckedChanged(object sender, EventArgs e)
      {
         EnableDisableElements();
      }

      /// <summary>
      /// Picks the help page for the selected tab, 0 to 4 in the order of tpBlocking,
      /// tpNotifications, tpExceptions, tpLicense and tpAdvanced. A German UI culture selects the
      /// German set of pages, and any other language gets the default set.
      /// </summary>
      private void tcConfigpages_SelectedIndexChanged(object sender, EventArgs e)
      {
         string thislang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
         if (thislang == "de")
            switch (tcConfigpages.SelectedIndex)
            {
               case 0:
                  helpProvider1.HelpNamespace = "http://de.help.example/BotFence/help/ConfigMain.htm";
                  break;
               case 1:
                  helpProvider1.HelpNamespace = "http://de.help.example/BotFence/help/ConfigNotifications.htm";
                  break;
               case 2:
                  helpProvider1.HelpNamespace = "http://de.help.example/BotFence/help/ConfigExceptions.htm";
                  break;
               case 3:
                  helpProvider1.HelpNamespace = "http://de.help.example/BotFence/help/ConfigLicense.htm";
                  break;
               case 4:
                  helpProvider1.HelpNamespace = "http://de.help.example/BotFence/help/ConfigAdvanced.htm";
                  break;
            }
         else
            switch (tcConfigpages.SelectedIndex)
         {
            case 0:
               helpProvider1.HelpNamespace = "http://www.help.example/BotFence/help/ConfigMain.htm";
               break;
            case 1:
               helpProvider1.HelpNamespace = "http://www.help.example/BotFence/help/ConfigNotifications.htm";
               break;
            case 2:
               helpProvider1.HelpNamespace = "http://www.help.example/BotFence/help/ConfigExceptions.htm";
               break;
            case 3:
               helpProvider1.HelpNamespace = "http://www.help.example/BotFence/help/ConfigLicense.htm";
               break;
            case 4:
               helpProvider1.HelpNamespace = "http://www.help.example/BotFence/help/ConfigAdvanced.htm";
               break;
         }
      }
      private void lbIPranges_SelectedIndexChanged_1(object sender, EventArgs e)
      {
         Update_IP_Button_State();
      }
      /// <summary>
      /// The list is rebuilt even when the dialog is cancelled, which also clears the selection and
      /// disables the edit and remove buttons.
      /// </summary>
      private void btnAddIPrange_Click_1(object sender, EventArgs e)
      {
         IPrangeForm form = new IPrangeForm();
         if (form.ShowDialog() == DialogResult.OK)
         {
            Config.NeverBlock_IPranges.Add(form.range);
         }
         Fill_IP_List();
      }
      /// <summary>
      /// Items are the range objects themselves, in Config.NeverBlock_IPranges order, so a list box
      /// index is also an index into the config list.
      /// </summary>
      private void Fill_IP_List()
      {
         lbIPranges.Items.Clear();
         foreach (Seldenix.cIPrange r in Config.NeverBlock_IPranges)
         {
            lbIPranges.Items.Add(r);
         }
         Update_IP_Button_State();
      }
      /// <summary>
      /// Edit and remove are allowed only with a selection, so the handlers can index the config
      /// list with SelectedIndex.
      /// </summary>
      private void Update_IP_Button_State()
      {
         btnRemoveIPrange.Enabled = lbIPranges.Items.Count > 0 && lbIPranges.SelectedIndices.Count > 0;
         btnEditIPrange.Enabled = lbIPranges.Items.Count > 0 && lbIPranges.SelectedItem != null;
      }
      private void btnEditIPrange_Click_1(object sender, EventArgs e)
      {
         // This guard also covers a double-click on an empty area of the list, which is routed
         // here with nothing selected.
         if (lbIPranges.Items.Count > 0 && lbIPranges.SelectedItem != null)
         {
            int index = lbIPranges.SelectedIndex;
            Seldenix.cIPrange r = Config.NeverBlock_IPranges[index];
            IPrangeForm form = new IPrangeForm();
            form.range = r;
            form.prefill();
            if (form.ShowDialog() == DialogResult.OK)
            {
               // The entry is replaced at the same index, so the order of the list is kept.
               Config.NeverBlock_IPranges[index] = form.range;
               Fill_IP_List();
            }
         }
      }
      /// <summary>
      /// Removing shifts the later entries down by one; the rebuild keeps the list box in step and
      /// drops the selection.
      /// </summary>
      private void btnRemoveIPrange_Click_1(object sender, EventArgs e)
      {
         if (lbIPranges.Items.Count > 0 && lbIPranges.SelectedIndices.Count > 0)
         {
            int index = lbIPranges.SelectedIndex;
            Config.NeverBlock_IPranges.RemoveAt(index);
            Fill_IP_List();
         }
      }

      private void lbNonblockUsers_SelectedIndexChanged(object sender, EventArgs e)
      {
         Update_Accounts_Button_State();
      }
      /// <summary>
      /// Reads the account straight from the dialog's tbAccount text box after it closes, so that
      /// field must stay reachable from this form.
      /// </summary>
      private void btnAddNBaccount_Click(object sender, EventArgs e)
      {
         FormNeverblockUser form = new FormNeverblockUser();
         if (form.ShowDialog() == DialogResult.OK)
         {
            Config.NeverBlock_Accounts.Add(form.tbAccount.Text);
         }
         Fill_Accounts_List();
      }
      private void btnEditNBaccount_Click(object sender, EventArgs e)
      {
         if (lbNonblockUsers.Items.Count > 0 && lbNonblockUsers.SelectedItem != null)
         {
            int index = lbNonblockUsers.SelectedIndex;
            // Works because Fill_Accounts_List adds the strings in list order.
            string s = Config.NeverBlock_Accounts[index];
            FormNeverblockUser form = new FormNeverblockUser();
            form.tbAccount.Text = s;
            if (form.ShowDialog() == DialogResult.OK)
            {
               Config.NeverBlock_Accounts[index] = form.tbAccount.Text;
               Fill_Accounts_List();
            }
         }
      }
      private void btnDeleteNBaccount_Click(object sender, EventArgs e)
      {
         if (lbNonblockUsers.Items.Count > 0 && lbNonblockUsers.SelectedIndices.Count > 0)
         {
            int index = lbNonblockUsers.SelectedIndex;
            Config.NeverBlock_Accounts.RemoveAt(index);
            Fill_Accounts_List();
         }
      }
      /// <summary>
      /// Double-click reuses the edit path and its selection guard.
      /// </summary>
      private void lbNonblockUsers_MouseDoubleClick(object sender, MouseEventArgs e)
      {
         btnEditNBaccount_Click(sender, e);
      }
      private void lbIPranges_MouseDoubleClick(object sender, MouseEventArgs e)
      {
         btnEditIPrange_Click_1(sender, e);
      }
      /// <summary>
      /// Same rebuild-then-update pattern as Fill_IP_List, for the account strings.
      /// </summary>
      private void Fill_Accounts_List()
      {
         lbNonblockUsers.Items.Clear();
         foreach (string s in Config.NeverBlock_Accounts)
         {
            lbNonblockUsers.Items.Add(s);
         }
         Update_Accounts_Button_State();
      }
      private void Update_Accounts_Button_State()
      {
         btnDeleteNBaccount.Enabled = lbNonblockUsers.Items.Count > 0 && lbNonblockUsers.SelectedIndices.Count > 0;
         btnEditNBaccount.Enabled = lbNonblockUsers.Items.Count > 0 && lbNonblockUsers.SelectedItem != null;
      }

      private void cbNotifyExpire_CheckedChanged(object sender, EventArgs e)
      {
         tbNotifyExpire.Enabled = cbNotifyExpire.Checked;
      }

      /// <summary>
      /// The folder box is read-only, so this dialog is the only way to change it; it opens at the
      /// current path, and only OK replaces the text.
      /// </summary>
      private void btnFTPfolder_Click(object sender, EventArgs e)
      {
         using (var fbd = new FolderBrowserDialog())
         {
            fbd.Description = "Select a folder which contains FTP* subfolders with ftp logs";
            fbd.ShowNewFolderButton = false;
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            fbd.SelectedPath = tbFTPfolder.Text;

            DialogResult result = fbd.ShowDialog();

            if (result == DialogResult.OK)
            {
               tbFTPfolder.Text = fbd.SelectedPath;
            }
         }
      }

      private void cbMonitorFTP_CheckedChanged(object sender, EventArgs e)
      {
         EnableDisableElements();
      }

      private void btnExchangeLogPath_Click(object sender, EventArgs e)
      {
         using (var fbd = new FolderBrowserDialog())
         {
            fbd.Description = "Select a folder which contains the Exchange/SMTP logs";
            fbd.ShowNewFolderButton = false;
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            fbd.SelectedPath = tbExchangeLogPath.Text;

            DialogResult result = fbd.ShowDialog();

            if (result == DialogResult.OK)
            {
               tbExchangeLogPath.Text = fbd.SelectedPath;
            }
         }
      }

      /// <summary>
      /// On enabling with no folder set, the path is fetched from the Exchange shell. An empty
      /// result leaves the box empty so the user can browse instead.
      /// </summary>
      private void cbMonitorExchange_CheckedChanged(object sender, EventArgs e)
      {
         EnableDisableElements();
         if (cbMonitorExchange.Checked && (tbExchangeLogPath.Text == ""))
            tbExchangeLogPath.Text = ExchangeShell_enable_Log_and_get_path();
      }

      /// <summary>
      /// Connects to the local machine's Exchange PowerShell endpoint with Kerberos and an empty
      /// credential, so it runs as the current Windows user. The call runs on the UI thread and
      /// blocks the dialog until it finishes. It changes server settings, setting every receive
      /// connector to verbose protocol logging, and then reads the receive protocol log path. Any
      /// exception is logged and turns into an empty string.
      /// </summary>
      private string ExchangeShell_enable_Log_and_get_path()
      {
         try
         {
            FormMain.log("ExchangeShell_enable_Log_and_get_path");
            var credential = System.Management.Automation.PSCredential.Empty;
            var connectionInfo = new System.Management.Automation.Runspaces.WSManConnectionInfo(new Uri("http://" + Environment.MachineName + "/powershell"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
            connectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Kerberos;
            using (var runspace = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(connectionInfo))
            {
               FormMain.log("Got runspace");
               runspace.Open();

               // set receive connector logging
               var pipeline = runspace.CreatePipeline();
               System.Management.Automation.Runspaces.Command cmdgetrc = new System.Management.Automation.Runspaces.Command("Get-ReceiveConnector");
               pipeline.Commands.Add(cmdgetrc);
               System.Management.Automation.Runspaces.Command cmdsetrc = new System.Management.Automation.Runspaces.Command("Set-ReceiveConnector");
               cmdsetrc.Parameters.Add("ProtocolLoggingLevel", "Verbose");
               pipeline.Commands.Add(cmdsetrc);
               // Get-ReceiveConnector output is piped into Set-ReceiveConnector, so the verbose
               // level is applied to each connector returned.
               pipeline.Invoke();
               FormMain.log("ok - set receive connector logging to verbose");

               // get transport log path
               pipeline = runspace.CreatePipeline();
               System.Management.Automation.Runspaces.Command cmdTransport = new System.Management.Automation.Runspaces.Command("Get-TransportServer");
               pipeline.Commands.Add(cmdTransport);
               System.Management.Automation.Runspaces.Command cmdSelectProperty = new System.Management.Automation.Runspaces.Command("Select-Object");
               cmdSelectProperty.Parameters.Add("Property", "ReceiveProtocolLogPath");
               pipeline.Commands.Add(cmdSelectProperty);
               // Select-Object yields objects whose string form looks like
               // "@{ReceiveProtocolLogPath=value}"; with several transport servers, the last one
               // wins.
               System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> result = pipeline.Invoke();
               string path = "";
               foreach (System.Management.Automation.PSObject psObject in result)
                  path = psObject.ToString();
               // Text after the first '=' is kept and a trailing '}' is removed. Example:
               // "@{ReceiveProtocolLogPath=D:\Logs\Recv}" becomes "D:\Logs\Recv". With no result,
               // path stays empty, the Substring call throws, and the catch also returns an empty
               // string.
               if (path.IndexOf("=") >= 0)
                  path = path.Substring(path.IndexOf("=") + 1);
               if (path.Substring(path.Length - 1, 1) == "}")
                  path = path.Substring(0, path.Length - 1);
               FormMain.log("path: " + path);
               return path;
            }
         }
         catch (Exception e)
         {
            // The full exception text goes to the log; the caller only sees an empty path.
            FormMain.log("Exception:\n" + e.ToString());
            return "";
         }
      }
   }
}
