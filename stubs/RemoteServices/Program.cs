// Stand-in for the maker's remote services, which cannot be had here: one program that hosts, on
// localhost at the addresses in its .config,
// - the geolocation service (atz): looks an address up in locations.csv beside the exe;
// - the notification service (pcn): writes each e-mail as an .eml file (a MIME message with its
//   inline parts) into the folder that the setting MailFolder names;
// - the licence server: always refuses.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.Threading;
using BotFenceService.atz;
using BotFenceService.pcn;
using Seldenix;

namespace RemoteServices
{
  public static class Program
  {
    public static void Main()
    {
      foreach (Type service in new[] { typeof(Geolocation), typeof(Notifications), typeof(LicenseServer) })
      {
        new ServiceHost(service).Open();
      }
      Console.WriteLine("Geolocation, notifications and licence server stand-ins are running.");
      Thread.Sleep(Timeout.Infinite);
    }

    public static string Beside_exe(string path)
    {
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
    }
  }

  /// <summary>
  /// Each line of locations.csv: first address, last address, country, ISO code, region, city.
  /// </summary>
  public class Geolocation : Iatz
  {
    private static readonly List<string[]> Table = File.ReadAllLines(Program.Beside_exe("locations.csv"))
      .Where(line => line.Trim() != "" && !line.StartsWith("#"))
      .Select(line => line.Split(','))
      .ToList();

    public sLocation GetMyLocationData(string ip)
    {
      long n = cIPrange.IPstr_to_long(ip);
      string[] row = Table.FirstOrDefault(r => cIPrange.IPstr_to_long(r[0]) <= n && n <= cIPrange.IPstr_to_long(r[1]));
      if (n == 0 || row == null) return null;
      return new sLocation() { Country = row[2], ISO = row[3], Region = row[4], City = row[5] };
    }
  }

  public class Notifications : Inotifications
  {
    public void Send_HTML_Email(string from, string to, string subject, string html, HTML_Email_Resource[] resources)
    {
      string folder = Program.Beside_exe(ConfigurationManager.AppSettings["MailFolder"] ?? "mail");
      Directory.CreateDirectory(folder);
      using (var message = new MailMessage(from, to, subject, ""))
      using (var smtp = new SmtpClient() { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder })
      {
        AlternateView view = AlternateView.CreateAlternateViewFromString(html, null, "text/html");
        foreach (HTML_Email_Resource resource in resources ?? new HTML_Email_Resource[0])
        {
          view.LinkedResources.Add(new LinkedResource(new MemoryStream(resource.bytes), resource.mediatype) { ContentId = resource.contentID });
        }
        message.AlternateViews.Add(view);
        smtp.Send(message);
      }
    }
  }

  public class LicenseServer : ILicenseServer
  {
    public string[] ValidateLicense(string product, string ID, string Code)
    {
      return null;
    }
  }
}
