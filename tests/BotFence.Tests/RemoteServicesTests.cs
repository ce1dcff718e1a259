/*
 * Starts the service with the remote-services process and checks what a block gets from it: its
 * location in the log and in BlockedIPs.xml, and the admin's e-mail, read back from the mail
 * folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BotFence.Tests
{
  /// <summary>
  /// The service with the stand-ins of its remote services: locations and e-mails of blocks.
  /// </summary>
  public class RemoteServicesTests
  {
    [Fact]
    public void A_blocked_address_carries_its_location_and_one_in_no_range_an_empty_one()
    {
      using (var run = new ServiceRun(with_remote_services: true).Start())
      {
        // With a trigger of 2, the two failed logins written below for each address are enough to
        // block it.
        run.Configure(c => c.attack_trigger_1h = 2);
        foreach (string ip in new[] { "203.0.113.7", "203.0.113.7", "233.252.0.9", "233.252.0.9" })
        {
          run.Write4625("administrator", ip);
        }
        run.WaitForLog("New block: 203.0.113.7 (United States, California, San Jose)");
        run.WaitForLog("New block: 233.252.0.9 ()");
        // Read returns an empty string while the file is missing, so this wait also covers the
        // file's creation.
        ServiceRun.Until(() => run.Read("BlockedIPs.xml").Contains("<Location>United States, California, San Jose</Location>"), "the location in BlockedIPs.xml");
        Assert.Contains("<Country>United States</Country>", run.Read("BlockedIPs.xml"));
      }
    }

    [Fact]
    public void The_e_mail_for_a_block_is_the_filled_report_with_the_picture_inline()
    {
      using (var run = new ServiceRun(with_remote_services: true).Start())
      {
        run.Configure(c => c.attack_trigger_1h = 2);
        run.Write4625("administrator", "198.51.100.20");
        run.Write4625("administrator", "198.51.100.20");
        // Mail reads the file with Single, so exactly one .eml file must be there when it is read.
        ServiceRun.Until(() => Directory.Exists(run.MailFolder) && Directory.GetFiles(run.MailFolder, "*.eml").Any(), "an e-mail");
        string mail = run.Mail;
        Assert.Contains("To: admin@example.com", mail);
        Assert.Contains("Subject: BotFence blocked 198.51.100.20", mail);
        Assert.Contains("Location: Canada, Ontario, Toronto", mail);
        Assert.DoesNotContain("$", mail);
        Assert.Contains("content-ID: <bkgjpgID>", mail);
        Assert.Contains("content-type: image/jpeg", mail);
      }
    }
  }
}
