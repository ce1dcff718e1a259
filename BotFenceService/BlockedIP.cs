/*
 * Holds one blocked IP with its listing time, target, user, count, location, country, notification
 * flag and reason.
 */
using System;
using ccXML;

namespace BotFenceService
{
  public class BlockedIP
  {
    public long IP;
    public DateTime when_listed;
    public string Target;
    public string Username;
    public int Count;
    public string Location;
    public string Country;
    public bool User_notified;
    public eBlockReason BlockReason;

    /// <summary>
    /// Defaults are the creation time, empty strings rather than null, zero IP and count, not
    /// notified, and reason LimitPerIP.
    /// </summary>
    public BlockedIP()
    {
      this.IP = 0;
      this.when_listed = DateTime.Now;
      this.Target = "";
      this.Username = "";
      this.Count = 0;
      this.Location = "";
      this.Country = "";
      this.User_notified = false;
      this.BlockReason = eBlockReason.LimitPerIP;
    }

  }
}
