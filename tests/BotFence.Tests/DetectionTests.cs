using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using BotFenceService;
using Seldenix;
using Xunit;

namespace BotFence.Tests
{
  /// <summary>
  /// The service's jobs on input made here: the log sources, the never-block lists, blocking and
  /// unblocking in the firewall (the netsh stand-in's rule file), restart, outside reports and the
  /// licence.
  /// </summary>
  public class DetectionTests
  {
    private static string Rule(ServiceRun run)
    {
      string path = Path.Combine(run.RulesFolder, "BotFence");
      // A missing rule file counts as no blocks; Trim drops the trailing newline of the file.
      return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
    }

    [Fact]
    public void A_failed_PASS_in_an_IIS_FTP_log_is_a_failed_login_and_counts_once_after_a_restart()
    {
      using (var run = new ServiceRun().Start())
      {
        string folder = Path.Combine(run.Folder, "ftplogs");
        Directory.CreateDirectory(Path.Combine(folder, "FTPSVC2"));
        run.Configure(c => { c.FTP_Foldername = folder; c.attack_trigger_1h = 2; });
        // Timestamps are UTC in the IIS log's date and time fields: one attempt a minute ago and
        // one now, both inside the last hour.
        string before = DateTime.UtcNow.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // The log sits in a per-site FTPSVC2 subfolder of the configured folder.
        File.WriteAllLines(Path.Combine(folder, "FTPSVC2", "u_ex.log"), new[]
        {
          "#Fields: date time c-ip c-port cs-username s-ip s-port cs-method cs-uri-stem sc-status sc-win32-status",
          before + " 192.0.2.50 50123 - 10.0.0.1 21 USER ftpadmin 331 0",
          before + " 192.0.2.50 50123 - 10.0.0.1 21 PASS *** 530 1326",
          now + " 192.0.2.50 50123 - 10.0.0.1 21 USER ftpadmin 331 0",
          now + " 192.0.2.50 50123 - 10.0.0.1 21 PASS *** 530 1326",
          now + " 192.0.2.51 50124 - 10.0.0.1 21 USER good 331 0",
          now + " 192.0.2.51 50124 - 10.0.0.1 21 PASS *** 230 0",
        });
        run.WaitForLog("Failed FTP login: account ftpadmin from 192.0.2.50");
        Assert.DoesNotContain("192.0.2.51", run.Log);

        // The two attacks are saved with the block; after a restart the log is read again from
        // its start, and only the attack at the newest saved time is read twice.
        ServiceRun.Until(() => run.Read("attacks.xml").Split(new[] { "<AttackEntry>" }, StringSplitOptions.None).Length == 3, "the attacks in attacks.xml");
        run.Stop();
        run.Start();
        run.WaitForLog("Now checking new events.");
        ServiceRun.Until(() => run.Admin().getStatistics().NumAttacks1h > 2, "the attacks read at start");
        // 3 is the two saved attacks plus the newer one read a second time at start.
        Assert.Equal(3, run.Admin().getStatistics().NumAttacks1h);
      }
    }

    [Fact]
    public void A_wrong_password_in_the_FileZilla_log_is_a_failed_login()
    {
      using (var run = new ServiceRun().Start())
      {
        string file = Path.Combine(run.Folder, "FileZilla Server.log");
        // The file exists but is empty when monitoring is switched on; the attempt is written only
        // afterwards.
        File.WriteAllText(file, "");
        run.Configure(c => { c.Monitor_Filezilla = true; c.Filezilla_Filename = file; });
        // FileZilla lines carry local time in month/day/year form after the session number in
        // brackets.
        string now = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        File.WriteAllLines(file, new[]
        {
          "(000001)" + now + " - (not logged in) (192.0.2.60)> USER asterix",
          "(000001)" + now + " - (not logged in) (192.0.2.60)> PASS obelix",
          "(000001)" + now + " - (not logged in) (192.0.2.60)> 530 Login or password incorrect!",
        });
        // The account comes from the USER line and the failure from the 530 reply two lines later.
        run.WaitForLog("Failed Filezilla login: account asterix from 192.0.2.60");
      }
    }

    [Fact]
    public void A_denied_AUTH_LOGIN_in_an_Exchange_receive_log_is_a_failed_login()
    {
      using (var run = new ServiceRun().Start())
      {
        string folder = Path.Combine(run.Folder, "receive");
        Directory.CreateDirectory(folder);
        run.Configure(c => c.Exchange_Logfolder = folder);
        // Exchange receive log times are UTC with milliseconds and a Z.
        string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        File.WriteAllLines(Path.Combine(folder, "RECV2026121300-1.log"), new[]
        {
          "#Fields: date-time,connector-id,session-id,sequence-number,local-endpoint,remote-endpoint,event,data,context",
          now + ",EX\\Client,08D9,5,10.0.0.1:587,192.0.2.70:50123,*,,Inbound AUTH LOGIN failed because of LogonDenied",
          now + ",EX\\Client,08D9,6,10.0.0.1:587,192.0.2.70:50123,*,,User Name: mailuser",
        });
        // The address comes from the remote endpoint without its port, the account from the User
        // Name line after the denied AUTH LOGIN.
        run.WaitForLog("Failed Exchange login: account mailuser from 192.0.2.70");
      }
    }

    [Fact]
    public void Exchange_events_count_and_a_switched_off_source_is_not_read()
    {
      using (var run = new ServiceRun().Start())
      {
        run.Configure(c => c.Monitor_Windows = false);
        run.Write4625("administrator", "192.0.2.81");
        // Event 1035 in the Application log; its last string gives the address, and with no
        // account the log shows [not logged].
        run.WriteEvent("Application", "MSExchangeFrontEndTransport", 1035, "-", "-", "-", "192.0.2.80");
        run.WaitForLog("Failed Exchange login: account [not logged] from 192.0.2.80");
        Assert.DoesNotContain("192.0.2.81", run.Log);
      }
    }

    [Fact]
    public void Logins_from_a_never_blocked_range_or_on_a_never_blocked_account_are_excluded()
    {
      using (var run = new ServiceRun().Start())
      {
        run.Configure(c =>
        {
          c.attack_trigger_1h = 2;
          c.NeverBlock_IPranges = new List<cIPrange> { new cIPrange() { startIP = cIPrange.IPstr_to_long("192.0.2.0"), endIP = cIPrange.IPstr_to_long("192.0.2.127") } };
          c.NeverBlock_Accounts = new List<string> { "backup" };
        });
        // Each address fails twice, enough for the trigger of 2, so the empty rule shows both
        // exclusions held.
        run.Write4625("administrator", "192.0.2.10");
        run.Write4625("administrator", "192.0.2.10");
        run.Write4625("backup", "192.0.2.200");
        run.Write4625("backup", "192.0.2.200");
        run.WaitForLog("Failed Windows login: account administrator from the never-blocked address 192.0.2.10: excluded");
        run.WaitForLog("Failed Windows login of the never-blocked account backup from 192.0.2.200: excluded");
        Assert.Equal("", Rule(run));
      }
    }

    [Fact]
    public void Too_many_failed_logins_block_the_address_in_the_firewall_and_the_list()
    {
      using (var run = new ServiceRun().Start())
      {
        run.Configure(c => c.attack_trigger_1h = 3);
        // Three failures from one address reach the trigger of 3.
        for (int i = 0; i < 3; i++) run.Write4625("administrator", "198.51.100.30");
        run.WaitForLog("New block: 198.51.100.30");
        Assert.Equal("255.255.255.255,198.51.100.30", Rule(run));
        // BlockedIPs.xml stores the address as the number IPstr_to_long gives, not as dotted text.
        ServiceRun.Until(() => run.Read("BlockedIPs.xml").Contains("<IP>" + cIPrange.IPstr_to_long("198.51.100.30") + "</IP>"), "the address in BlockedIPs.xml");
      }
    }

    [Fact]
    public void Many_addresses_on_one_account_are_blocked_as_a_botnet()
    {
      using (var run = new ServiceRun().Start())
      {
        run.Configure(c => c.botnet_trigger_1h = 3);
        // One failure from each of three addresses on the same account: no single address reaches
        // a trigger, but three addresses reach the botnet trigger of 3.
        foreach (string ip in new[] { "198.51.100.41", "198.51.100.42", "198.51.100.43" }) run.Write4625("sharedadmin", ip);
        run.WaitForLog("in a botnet attack on account sharedadmin");
        // All three addresses are blocked, in the order they were written.
        ServiceRun.Until(() => Rule(run) == "255.255.255.255,198.51.100.41,198.51.100.42,198.51.100.43", "the three addresses in the rule");
      }
    }

    [Fact]
    public void After_a_restart_an_expired_block_is_lifted_and_an_address_only_in_the_rule_is_adopted()
    {
      using (var run = new ServiceRun().Start())
      {
        run.Configure();
        run.Stop();
        // Written while the service is stopped: a block listed 200 hours ago, well past the 24
        // hours after which a block is lifted.
        var old = new BlockedIP() { IP = cIPrange.IPstr_to_long("198.51.100.50"), when_listed = DateTime.Now.AddHours(-200), Target = "Windows login", User_notified = true };
        using (var writer = new StreamWriter(Path.Combine(run.ExeFolder, "BlockedIPs.xml")))
        {
          new XmlSerializer(typeof(List<BlockedIP>)).Serialize(writer, new List<BlockedIP> { old });
        }
        Directory.CreateDirectory(run.RulesFolder);
        // The rule holds the listed address .50 and .51, which is in no saved list.
        File.WriteAllText(Path.Combine(run.RulesFolder, "BotFence"), "255.255.255.255,198.51.100.50,198.51.100.51\n");
        run.Start();
        // Both addresses are counted as blocked at start before the old one is lifted.
        run.WaitForLog("2 addresses are blocked.");
        run.WaitForLog("Unblocking 198.51.100.50 after 24 hours.");
        ServiceRun.Until(() => Rule(run) == "255.255.255.255,198.51.100.51", "the lifted address out of the rule");
        ServiceRun.Until(() => run.Read("block_unblock_events.xml").Contains("<block>false</block>"), "the unblock event");
        // The address found only in the rule is kept blocked and added to BlockedIPs.xml.
        Assert.Contains("<IP>" + cIPrange.IPstr_to_long("198.51.100.51") + "</IP>", run.Read("BlockedIPs.xml"));
      }
    }

    [Fact]
    public void An_attack_reported_by_another_program_counts_like_any_other()
    {
      using (var run = new ServiceRun().Start())
      {
        run.Configure(c => c.attack_trigger_1h = 2);
        // No security on the binding; the address must match the endpoint the service opens.
        var factory = new ChannelFactory<IBotFenceWFCService>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://localhost:18732/BotFenceWFCService"));
        for (int i = 0; i < 2; i++)
        {
          // A new channel for each call; two reports reach the trigger of 2, just like logged
          // failures.
          factory.CreateChannel().AddAttack(new AttackEntry() { IP = cIPrange.IPstr_to_long("198.51.100.60"), timestamp = DateTime.Now, Target = "Web", Username = "webuser" });
        }
        run.WaitForLog("Failed Web login: account webuser from 198.51.100.60");
        run.WaitForLog("New block: 198.51.100.60");
      }
    }

    [Fact]
    public void With_the_trial_over_attacks_are_listed_but_the_firewall_is_not_changed_and_the_expiry_is_mailed_once()
    {
      using (var run = new ServiceRun(with_remote_services: true).Start())
      {
        run.Configure(c =>
        {
          c.attack_trigger_1h = 2;
          c.LicenseNotificationEmail = "licence@example.com";
          // A start 31 days back means the trial is over from the first check.
          c.Init = DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        });
        run.Write4625("administrator", "198.51.100.70");
        run.Write4625("administrator", "198.51.100.70");
        // The attack is still listed with its address even though the firewall is left alone.
        ServiceRun.Until(() => run.Read("BlockedIPs.xml").Contains("<IP>" + cIPrange.IPstr_to_long("198.51.100.70") + "</IP>"), "the address in BlockedIPs.xml");
        Assert.Equal("", Rule(run));
        Assert.DoesNotContain("New block", run.Log);
        // run.Mail holds the e-mails the notification service wrote, with their headers.
        Assert.Contains("Subject: BotFence: the licence has expired", run.Mail);
      }
    }

    [Fact]
    public void Statistics_after_a_restart_count_attacks_addresses_blocks_and_countries()
    {
      using (var run = new ServiceRun(with_remote_services: true).Start())
      {
        run.Configure(c => c.attack_trigger_1h = 2);
        run.Write4625("administrator", "203.0.113.7");
        run.Write4625("administrator", "203.0.113.7");
        // The country is filled in from the geolocation lookup of the remote services when the
        // block is saved.
        ServiceRun.Until(() => run.Read("BlockedIPs.xml").Contains("<Country>United States</Country>"), "the block in BlockedIPs.xml");
        run.Stop();
        run.Start();
        run.WaitForLog("Now checking new events.");
        var stats = run.Admin().getStatistics();
        // The history scan at start reads again the events at the newest saved time, as its
        // comment says, so the attack count can be above 2.
        Assert.True(stats.NumAttacks1h >= 2);
        // Both counts are equal because every attack happened within the last hour.
        Assert.Equal(stats.NumAttacks1h, stats.NumAttacks24h);
        // One address in the last hour, in the last day and blocked in all.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { stats.NumIPs1h, stats.NumIPs24h, stats.NumTotalIPsBlocked });
        Assert.Equal("United States", stats.Top10CountriesNames[0]);
        Assert.Equal(1, stats.Top10CountriesIPs[0]);
      }
    }

    [Fact]
    public void Daily_log_files_start_once_the_admin_has_loaded_the_settings_and_old_ones_are_removed()
    {
      using (var run = new ServiceRun().Start())
      {
        // A log file named as if written three days ago, matching DeleteLogfilesAfterNrDays below.
        string old = Path.Combine(run.ExeFolder, "BotFenceService" + DateTime.Now.AddDays(-3).ToString("yyyyMMdd") + ".log");
        File.WriteAllText(old, "old\n");
        run.Configure(c => { c.DailyLogfiles = true; c.DeleteLogfilesAfterNrDays = 3; });
        // A new event gives the service something to log once daily files are on.
        run.Write4625("administrator", "198.51.100.80");
        ServiceRun.Until(() => !File.Exists(old), "the old log file to be removed");
        // The file looked for carries the date of the day before today.
        Assert.True(File.Exists(Path.Combine(run.ExeFolder, "BotFenceService" + DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + ".log")));
      }
    }
  }
}
