/*
 * Drives the admin program's windows against a real service process that ServiceRun starts,
 * reading values back through run.Admin() to check what reached the service. With_settings opens
 * FormConfig through the main window's Settings button, hands it to a test once its licence label
 * has text, and closes the main window afterwards. Throughout, each Ui.Answer for a dialog is set
 * up before the click that opens that dialog. Configured_service gives every configured service a
 * licence notification address, which a test's change can still overwrite.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BotFenceAdmin;
using Xunit;

namespace BotFence.Tests
{
  /// <summary>
  /// The admin program against the running service: its main window and its settings dialog.
  /// </summary>
  public class AdminTests
  {
    /// <summary>
    /// Opens the settings from the main window, as the user does, and hands the dialog on once
    /// it has loaded (the licence state is its last box).
    /// </summary>
    private static void With_settings(Action<FormConfig> use)
    {
      Ui.Run(() =>
      {
        var main = new FormMain();
        main.Show();
        // The second lambda is the condition for handing the form on: a non-empty licence label.
        // The form is closed afterwards only if use left it visible, so a test that clicks OK or
        // Cancel is not closed twice.
        Ui.Answer<FormConfig>(form =>
        {
          use(form);
          if (form.Visible) form.Close();
        }, form => Ui.Get<Label>(form, "licensestate").Text != "");
        Ui.Click(main, "btnSettings");
        // The main window is closed only after the click on btnSettings returns.
        Close(main);
      });
    }

    /// <summary>
    /// Closes the main window and stops its timer, which would otherwise go on polling from the
    /// UI thread of the tests.
    /// </summary>
    private static void Close(FormMain main)
    {
      Ui.Get<Timer>(main, "timer1").Stop();
      main.Close();
    }

    private static ServiceRun Configured_service(Action<BotFenceService.cAbsSettings> change = null, bool with_remote_services = false)
    {
      // with_remote_services is passed straight to ServiceRun; only the licence test here needs
      // it.
      var run = new ServiceRun(with_remote_services).Start();
      run.Configure(c =>
      {
        c.LicenseNotificationEmail = "licence@example.com";
        // change runs after the notification address is set, so it sees and may replace that
        // value.
        if (change != null) change(c);
      });
      return run;
    }

    [Fact]
    public void Main_window_shows_version_log_and_statistics_and_keeps_trying_while_the_service_is_down()
    {
      // The service is not started yet, so the main window first meets an unreachable service.
      using (var run = new ServiceRun())
      {
        Ui.Run(() =>
        {
          var main = new FormMain();
          main.Show();
          Assert.Contains("cannot be reached", Ui.Get<Label>(main, "lblVersion").Text);
          run.Start();
          // Called directly after run.Start() so the test does not wait for the timer to poll; the
          // version, log and statistics must then all come from the now running service.
          main.Update_from_service();
          Assert.Equal("BotFence service v1.0.0", Ui.Get<Label>(main, "lblVersion").Text);
          Assert.Contains("BotFence service v1.0.0 started.", Ui.Get<TextBox>(main, "tbLog").Text);
          Assert.Contains("Blocked now: 0.", Ui.Get<Label>(main, "lblStatistics").Text);
          Close(main);
        });
        // The failed first attempt is also written to BotFenceAdmin.log in the tests' base folder.
        Assert.Contains("The service cannot be reached", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BotFenceAdmin.log")));
      }
    }

    [Fact]
    public void Settings_show_the_services_values_OK_saves_them_and_Cancel_does_not()
    {
      // 12 and the Exchange folder are set in the service, so the dialog must show them rather
      // than defaults.
      using (var run = Configured_service(c => { c.attack_trigger_1h = 12; c.Exchange_Logfolder = "/var/log/exchange"; }))
      {
        With_settings(form =>
        {
          Assert.Equal("admin@example.com", Ui.Get<TextBox>(form, "tbAdminEmail").Text);
          Assert.Equal("12", Ui.Get<TextBox>(form, "tbAttackTrigger").Text);
          Assert.Equal("/var/log/exchange", Ui.Get<TextBox>(form, "tbExchangeLogPath").Text);
          Ui.Get<TextBox>(form, "tbAttackTrigger").Text = "15";
          // The changed trigger is dropped by Cancel: the service still holds 12 afterwards.
          Ui.Click(form, "btnCancel");
        });
        Assert.Equal(12, run.Admin().LoadConfig().attack_trigger_1h);

        With_settings(form =>
        {
          Ui.Get<TextBox>(form, "tbAttackTrigger").Text = "15";
          Ui.Click(form, "btnOK");
          // A successful OK hides the form, so With_settings skips its own Close.
          Assert.False(form.Visible);
        });
        var config = run.Admin().LoadConfig();
        Assert.Equal(15, config.attack_trigger_1h);
        // A value not touched in the dialog is saved back unchanged.
        Assert.Equal("/var/log/exchange", config.Exchange_Logfolder);
      }
    }

    [Fact]
    public void A_bad_value_marks_its_box_shows_its_page_and_nothing_is_saved()
    {
      using (var run = Configured_service())
      {
        // Each case puts one refused value into one box; page is the tab that must be shown for
        // it.
        var cases = new[]
        {
          new { box = "tbAdminEmail", value = "admin@server.local", page = "tpNotifications" },
          new { box = "tbAttackTrigger", value = "2", page = "tpBlocking" },
          new { box = "tbAttackTrigger24h", value = "10", page = "tpBlocking" },
          new { box = "tbFilezillaFilename", value = "/no/such/FileZilla Server.log", page = "tpBlocking" },
        };
        foreach (var bad in cases)
        {
          With_settings(form =>
          {
            // These four steps make every other value acceptable: FileZilla monitoring on with the
            // test assembly's own path, a file that exists, a trigger of 10, and the Advanced tab
            // selected so that a switch to the bad box's page can be seen.
            Ui.Get<CheckBox>(form, "cbMonitorFilezilla").Checked = true;
            Ui.Get<TextBox>(form, "tbFilezillaFilename").Text = typeof(AdminTests).Assembly.Location;
            Ui.Get<TextBox>(form, "tbAttackTrigger").Text = "10";
            Ui.Get<TabControl>(form, "tcConfigpages").SelectedTab = Ui.Get<TabPage>(form, "tpAdvanced");
            Ui.Get<TextBox>(form, bad.box).Text = bad.value;
            Ui.Click(form, "btnOK");
            // The form stays open when OK refuses a value; the box name is the failure message.
            Assert.True(form.Visible, bad.box);
            Assert.NotEqual("", Ui.Get<ErrorProvider>(form, "errorProvider1").GetError(Ui.Get<TextBox>(form, bad.box)));
            Assert.Same(Ui.Get<TabPage>(form, bad.page), Ui.Get<TabControl>(form, "tcConfigpages").SelectedTab);
          });
        }
        // Every case turned FileZilla monitoring on, so it still being off shows that no refused
        // OK saved anything.
        var config = run.Admin().LoadConfig();
        Assert.Equal("admin@example.com", config.Admin_Email);
        Assert.False(config.Monitor_Filezilla);
      }
    }

    [Fact]
    public void Never_blocked_address_ranges_are_added_edited_removed_and_saved()
    {
      using (var run = Configured_service())
      {
        With_settings(form =>
        {
          foreach (string[] range in new[] { new[] { "10.0.0.1", "10.0.0.255" }, new[] { "192.0.2.1", "192.0.2.9" } })
          {
            Ui.Answer<IPrangeForm>(dialog =>
            {
              Ui.Get<TextBox>(dialog, "tbStartIP").Text = range[0];
              Ui.Get<TextBox>(dialog, "tbEndIP").Text = range[1];
              Ui.Click_button(dialog, "OK");
            });
            Ui.Click(form, "btnAddIPrange");
          }
          var list = Ui.Get<ListBox>(form, "lbIPranges");
          list.SelectedIndex = 0;
          // The edit dialog must open filled with the selected range; only its end is narrowed,
          // from .255 to .127.
          Ui.Answer<IPrangeForm>(dialog =>
          {
            Assert.Equal("10.0.0.1", Ui.Get<TextBox>(dialog, "tbStartIP").Text);
            Ui.Get<TextBox>(dialog, "tbEndIP").Text = "10.0.0.127";
            Ui.Click_button(dialog, "OK");
          });
          Ui.Click(form, "btnEditIPrange");
          // Removing index 1 drops the 192.0.2.x range, leaving the edited one as the single item.
          list.SelectedIndex = 1;
          Ui.Click(form, "btnRemoveIPrange");
          // A range's text is its start and end joined by " - ", both in the list and in the saved
          // configuration.
          Assert.Equal("10.0.0.1 - 10.0.0.127", list.Items.Cast<object>().Single().ToString());
          Ui.Click(form, "btnOK");
        });
        var saved = run.Admin().LoadConfig().NeverBlock_IPranges.Single();
        Assert.Equal("10.0.0.1 - 10.0.0.127", saved.ToString());
      }
    }

    [Fact]
    public void Never_blocked_accounts_are_added_edited_removed_and_saved()
    {
      using (var run = Configured_service())
      {
        With_settings(form =>
        {
          foreach (string account in new[] { "backup", "scanner" })
          {
            // The account dialog's tbAccount field is used directly instead of looked up by name.
            Ui.Answer<FormNeverblockUser>(dialog => { dialog.tbAccount.Text = account; Ui.Click_button(dialog, "OK"); });
            Ui.Click(form, "btnAddNBaccount");
          }
          var list = Ui.Get<ListBox>(form, "lbNonblockUsers");
          list.SelectedIndex = 0;
          Ui.Answer<FormNeverblockUser>(dialog =>
          {
            Assert.Equal("backup", dialog.tbAccount.Text);
            dialog.tbAccount.Text = "backup2";
            Ui.Click_button(dialog, "OK");
          });
          Ui.Click(form, "btnEditNBaccount");
          // Index 1 is scanner, so only the edited backup2 is left to be saved.
          list.SelectedIndex = 1;
          Ui.Click(form, "btnDeleteNBaccount");
          Ui.Click(form, "btnOK");
        });
        Assert.Equal(new[] { "backup2" }, run.Admin().LoadConfig().NeverBlock_Accounts.ToArray());
      }
    }

    [Fact]
    public void Licence_state_shows_an_entered_code_is_refused_by_the_server_and_a_finished_trial_is_told()
    {
      // This needs the remote services, whose licence server refuses every code.
      using (var run = Configured_service(with_remote_services: true))
      {
        With_settings(form =>
        {
          Assert.Equal("The trial period is running.", Ui.Get<Label>(form, "licensestate").Text);
          // The code prompt is a plain Form with a single TextBox, picked out by its caption.
          Ui.Answer<Form>(dialog =>
          {
            dialog.Controls.OfType<TextBox>().Single().Text = "BF-1234";
            Ui.Click_button(dialog, "OK");
          }, dialog => dialog.Text == "Licence code");
          Ui.Click(form, "btnEnterLicense");
          // The entered code is kept in Config.Code, but the refused code gives no activation code
          // and the state stays trial.
          Assert.Equal("BF-1234", form.Config.Code);
          Assert.Equal("", form.Config.Activationcode);
          Assert.Equal("The trial period is running.", Ui.Get<Label>(form, "licensestate").Text);
        });

        var config = run.Admin().LoadConfig();
        // Setting the start 31 days back ends the trial, and the date is saved in the service
        // before the dialog opens again.
        config.Init = DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd");
        run.Admin().SaveConfig(config);
        bool told = false;
        // The answer for the trial-expired notice is set up on its own before With_settings, since
        // that notice has no click of this test to follow; told records that it appeared.
        Ui.Run(() => Ui.Answer<Seldenix.TrialExpiredForm>(notice => { told = true; Ui.Click_button(notice, "OK"); }));
        With_settings(form => Assert.Equal("The trial period has ended.", Ui.Get<Label>(form, "licensestate").Text));
        Assert.True(told);
      }
    }

    [Fact]
    public void Monitoring_boxes_enable_their_fields_Exchange_asks_the_shell_and_help_follows_the_page()
    {
      // Both sources start switched off so their fields start disabled.
      using (var run = Configured_service(c => { c.Monitor_Exchange = false; c.Monitor_FTP = false; }))
      {
        // The Exchange shell's Runspace.Open reads this variable for the receive log folder;
        // without it the connection fails.
        Environment.SetEnvironmentVariable("EXCHANGE_RECEIVE_LOG_PATH", "/var/log/exchange-receive");
        With_settings(form =>
        {
          Assert.False(Ui.Get<TextBox>(form, "tbFTPfolder").Enabled);
          Ui.Get<CheckBox>(form, "cbMonitorFTP").Checked = true;
          Assert.True(Ui.Get<TextBox>(form, "tbFTPfolder").Enabled);
          Assert.True(Ui.Get<Button>(form, "btnFTPfolder").Enabled);

          Ui.Get<CheckBox>(form, "cbMonitorExchange").Checked = true;
          // Ticking Exchange monitoring asks the shell and puts the folder it answers into the
          // path box.
          Assert.Equal("/var/log/exchange-receive", Ui.Get<TextBox>(form, "tbExchangeLogPath").Text);

          // Index 2 is the page whose help file is ConfigExceptions.htm.
          Ui.Get<TabControl>(form, "tcConfigpages").SelectedIndex = 2;
          Assert.Equal("http://www.help.example/BotFence/help/ConfigExceptions.htm", Ui.Get<HelpProvider>(form, "helpProvider1").HelpNamespace);
        });
        // Cleared so that later tests meet an Exchange shell that cannot be reached.
        Environment.SetEnvironmentVariable("EXCHANGE_RECEIVE_LOG_PATH", null);
      }
    }
  }
}
