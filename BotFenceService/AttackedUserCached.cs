/*
 * Pairs a username with a list of IPs stored as longs.
 */
using System.Collections.Generic;

namespace BotFenceService
{
  public class AttackedUserCached
  {
    public string Username;
    public List<long> AttackingIPs;
  }
}
