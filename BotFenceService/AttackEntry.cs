/*
 * Plain record of one event: IP stored as a long, time, instance, target and username.
 */
using System;

namespace BotFenceService
{
  public class AttackEntry
  {
    public long IP;
    public DateTime timestamp;
    public long InstanceId;
    public string Target;
    public string Username;
  }
}
