/*
 * Overrides the base class's two licence warnings to send them as HTML e-mail through the
 * notification service, since the service has no screen. Each returns whether the mail went out.
 * The base class sets its Warned flag only on true, so a failed mail is tried again at the next
 * check. The trial warning goes to Admin_Email. The expiry warning is sent only when
 * NotifyOnLicenseExpired is set.
 */
using System;
using BotFenceService.pcn;

namespace BotFenceService
{
  /// <summary>
  /// The service's licensing: its warnings go out by e-mail, as the service has no screen.
  /// </summary>
  public class Abs_Licensing : Seldenix.Licensing
  {
    private cAbsSettings Config;

    public Abs_Licensing(string product, cAbsSettings config)
      : base(product, config)
    {
      Config = config;
    }

    protected override bool Warn_about_5_days_trial_left(int days_left)
    {
      return Send(Config.Admin_Email, "BotFence: the trial ends in " + days_left + " days",
        "The trial of BotFence on " + Environment.MachineName + " ends in " + days_left + " days. After that, attacks are still recorded, but no address is blocked.");
    }

    protected override bool Warn_about_license_expired()
    {
      return Config.NotifyOnLicenseExpired && Send(Config.LicenseNotificationEmail, "BotFence: the licence has expired",
        "The licence of BotFence on " + Environment.MachineName + " has expired. Attacks are still recorded, but no address is blocked.");
    }

    private static bool Send(string to, string subject, string text)
    {
      // An empty address sends nothing and returns false, so the warning stays pending.
      if (to == "") return false;
      try
      {
        new InotificationsClient().Send_HTML_Email("info@botfence.example", to, subject, "<html><body><p>" + text + "</p></body></html>", new HTML_Email_Resource[0]);
        return true;
      }
      catch (Exception exc)
      {
        // Send failures are logged and count as not warned.
        AbsService.debuglog("Exception when sending licence warning: " + exc.ToString());
        return false;
      }
    }
  }
}
