/*
 * Carries one block or unblock notice; the copy constructor always yields a block event (block =
 * true) and copies seven fields from a BlockedIP, leaving out User_notified and BlockReason.
 */
using System;

namespace BotFenceService
{
  public class Block_unblock_event
  {
    public bool block;
    public long IP;
    public DateTime when_listed;
    public string Target;
    public string Username;
    public int Count;
    public string Location;
    public string Country;

    public Block_unblock_event()
    {
    }

    public Block_unblock_event(BlockedIP copyfrom)
    {
      block = true;
      IP = copyfrom.IP;
      when_listed = copyfrom.when_listed;
      Target = copyfrom.Target;
      Username = copyfrom.Username;
      Count = copyfrom.Count;
      Location = copyfrom.Location;
      Country = copyfrom.Country;
    }
  }
}
