using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BotFenceService;
using Seldenix;
using Xunit;

namespace BotFence.Tests
{
  /// <summary>
  /// The service's jobs that wait for a time of day or for an hour, run by its own code in this
  /// process (beside whose exe it keeps its files), so that the tests need not wait. The main
  /// loop's step sends the daily report at hour 0, at the minute drawn when the service starts:
  /// here the time zone makes it hour 0 and the drawn minute is set to this one. The weekly report
  /// waits for Monday 06:xx, which no time zone gives on every day, so it is sent directly. The
  /// reports go to the stand-in of the notification service.
  /// </summary>
  public class TimedJobTests
  {
    private static readonly DateTime Long_ago = new DateTime(2000, 1, 1);

    private static FieldInfo Private(string name)
    {
      return typeof(AbsService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
    }

    /// <summary>
    /// The service's settings and licence, and two blocks: one of 2 hours ago without a location
    /// (as imported ones are), one of 3 days ago.
    /// </summary>
    private static void Service_state(int trial_days_used)
    {
      AbsService.Config = new cAbsSettings() { Admin_Email = "admin@example.com", Last_daily_email = Long_ago, Last_weekly_email = Long_ago };
      AbsService.Config.Init = DateTime.Today.AddDays(-trial_days_used).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
      AbsService.License = new Abs_Licensing("AUTOBLOK", AbsService.Config);
      var events = (List<Block_unblock_event>)Private("Block_unblock_events").GetValue(null);
      events.Clear();
      events.Add(new Block_unblock_event() { block = true, IP = cIPrange.IPstr_to_long("198.51.100.91"), when_listed = DateTime.Now.AddHours(-2), Target = "Windows login", Count = 5 });
      events.Add(new Block_unblock_event() { block = true, IP = cIPrange.IPstr_to_long("192.0.2.92"), when_listed = DateTime.Now.AddDays(-3), Target = "SQL Server login", Count = 7, Country = "Germany", Location = "Germany, Berlin" });
    }

    /// <summary>
    /// Runs the main loop's step twice at hour 0 (in a time zone chosen for that) at the drawn minute.
    /// </summary>
    private static void Execute_at_the_daily_reports_minute(int trial_days_used)
    {
      string zone = Environment.GetEnvironmentVariable("TZ");
      int hour = DateTime.UtcNow.Hour;
      Environment.SetEnvironmentVariable("TZ", hour <= 12 ? "Etc/GMT+" + hour : "Etc/GMT-" + (24 - hour));
      TimeZoneInfo.ClearCachedData();
      try
      {
        Service_state(trial_days_used);
        Private("random_minute").SetValue(null, DateTime.Now.Minute);
        new AbsService().Execute();
        new AbsService().Execute();
      }
      finally
      {
        Environment.SetEnvironmentVariable("TZ", zone);
        TimeZoneInfo.ClearCachedData();
      }
    }

    [Fact]
    public void The_daily_report_goes_out_once_after_midnight_with_the_last_days_blocks()
    {
      using (var run = new ServiceRun(with_remote_services: true))
      {
        Execute_at_the_daily_reports_minute(trial_days_used: 0);
        Assert.NotEqual(Long_ago, AbsService.Config.Last_daily_email);
        string mail = run.Mail;
        Assert.Contains("Subject: BotFence daily report for " + Environment.MachineName, mail);
        Assert.Contains("198.51.100.91 (Canada, Ontario, Toronto), 5 failed logins on Windows login", mail);
        Assert.DoesNotContain("192.0.2.92", mail);
      }
    }

    [Fact]
    public void The_weekly_report_has_the_weeks_blocks_and_leaves_the_daily_reports_time_alone()
    {
      using (var run = new ServiceRun(with_remote_services: true))
      {
        Service_state(trial_days_used: 0);
        typeof(AbsService).GetMethod("Send_Weekly_Email", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        Assert.NotEqual(Long_ago, AbsService.Config.Last_weekly_email);
        Assert.Equal(Long_ago, AbsService.Config.Last_daily_email);
        string mail = run.Mail;
        Assert.Contains("Subject: BotFence weekly report for " + Environment.MachineName, mail);
        Assert.Contains("198.51.100.91 (Canada, Ontario, Toronto), 5 failed logins on Windows login", mail);
        Assert.Contains("192.0.2.92 (Germany, Berlin), 7 failed logins on SQL Server login", mail);
      }
    }

    [Fact]
    public void With_the_trial_over_the_report_is_the_expired_licence_one()
    {
      using (var run = new ServiceRun(with_remote_services: true))
      {
        Execute_at_the_daily_reports_minute(trial_days_used: 31);
        string mail = run.Mail;
        Assert.Contains("the licence has expired", mail);
        Assert.Contains("Addresses that would have been blocked: 1", mail);
      }
    }

    [Fact]
    public void Once_the_admin_has_loaded_the_settings_the_log_is_trimmed_to_its_newest_lines_an_hour_after_the_last_trim()
    {
      new cAbsSettings() { MaxLogfileLines = 10, DailyLogfiles = false }.SaveSettings();
      new AbsService().LoadConfig();
      string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BotFenceService.log");
      File.WriteAllLines(path, Enumerable.Range(1, 50).Select(n => "line " + n));
      Private("last_time_shortened").SetValue(null, DateTime.Now.AddHours(-2));
      AbsService.log("newest");
      string[] lines = File.ReadAllLines(path);
      Assert.Equal(10, lines.Length);
      Assert.Equal("line 42", lines[0]);
      Assert.EndsWith("newest", lines[9]);
    }
  }
}
