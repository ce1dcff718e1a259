/*
 * Pairs an IP stored as a long with an integer attack count.
 */
namespace BotFenceService
{
  public class AttackIPcached
  {
    public long IP;
    public int numAttacks;
  }
}
