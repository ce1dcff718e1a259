/*
 * Counters for the last hour and day, a total, and two top-ten country arrays.
 */
namespace BotFenceService
{
  public class IPA_Stats
  {
    public int NumAttacks1h;
    public int NumAttacks24h;
    public int NumTotalIPsBlocked;
    public string[] Top10CountriesNames;
    public int[] Top10CountriesIPs;
    public int NumIPs1h;
    public int NumIPs24h;
  }
}
