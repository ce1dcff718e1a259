/*
 * Starts the service through ServiceRun in a fresh temporary folder for each test and checks its
 * start-up state, the admin's calls, settings kept across a restart, the logging of failed logins
 * written to its event log, and the end of the trial.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace BotFence.Tests
{
  /// <summary>
  /// The service as it runs: start, the admin's calls, settings, event-log detection, trial.
  /// </summary>
  public class ServiceTests
  {
    [Fact]
    public void Starts_waits_for_configuration_and_answers_the_admin()
    {
      using (var run = new ServiceRun().Start())
      {
        run.WaitForLog("Waiting for configuration");
        Assert.True(File.Exists(Path.Combine(run.ExeFolder, "internals.log")));
        var admin = run.Admin();
        Assert.Equal("v1.0.0", admin.getVersion());
        Assert.Equal("", admin.LoadConfig().Admin_Email);
        Assert.Equal(0, admin.getStatistics().NumAttacks24h);
        // Drains the lines already queued until the empty string comes back; after
        // Reconnect_to_log, the first line read is expected to be the start message.
        while (admin.getNextLogLine() != "") { }
        admin.Reconnect_to_log();
        Assert.Contains("BotFence service v1.0.0 started.", admin.getNextLogLine());
      }
    }

    [Fact]
    public void Saved_settings_are_checked_and_kept_after_a_restart()
    {
      using (var run = new ServiceRun().Start())
      {
        run.Configure(c => c.attack_trigger_1h = 7);
        run.Stop();
        Assert.Contains("<entry name=\"Admin_Email\">admin@example.com</entry>", run.Read("BotFence.cfg"));
        // Start reuses the same folder, so the BotFence.cfg saved before is loaded again.
        run.Start();
        var config = run.Admin().LoadConfig();
        Assert.Equal("admin@example.com", config.Admin_Email);
        Assert.Equal(7, config.attack_trigger_1h);
        // Only the part of internals.log after the last OnStart, which is the second start, is
        // searched.
        Assert.DoesNotContain("error in validation", run.Read("internals.log").Substring(run.Read("internals.log").LastIndexOf("OnStart")));
      }
    }

    [Fact]
    public void Failed_Windows_and_SQL_Server_logins_in_the_event_log_are_logged()
    {
      using (var run = new ServiceRun().Start())
      {
        // Configure waits until the event-log watchers are set up, and the events are written only
        // after that.
        run.Configure();
        run.Write4625("administrator", "203.0.113.7");
        run.WriteEvent("Application", "MSSQLSERVER", 18456, "sa", "Reason: Password did not match", "[CLIENT: 198.51.100.9]");
        run.WaitForLog("Failed Windows login: account administrator from 203.0.113.7");
        run.WaitForLog("Failed SQL Server login: account sa from 198.51.100.9");
      }
    }

    [Fact]
    public void The_trial_starts_at_the_first_start_and_its_end_is_enforced()
    {
      using (var run = new ServiceRun().Start())
      {
        var config = run.Admin().LoadConfig();
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), config.Init);
        Assert.Equal(1, new Seldenix.Licensing("AUTOBLOK", config).Licensestate());
        Assert.Equal("", config.Activationcode);

        // Set to 31 days before today, then saved, and the service is restarted before the end of
        // the trial is awaited in the log.
        config.Init = DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        run.Admin().SaveConfig(config);
        run.Stop();
        run.Start();
        run.WaitForLog("The trial period has ended");
      }
    }
  }
}
