/*
 * Pairs an IP string with a rule name; the parameterless constructor sets both to empty strings,
 * not null.
 */
namespace BotFenceService
{
  public class IPinFirewall
  {
    public string IP;
    public string Rulename;

    public IPinFirewall()
    {
      IP = "";
      Rulename = "";
    }
    public IPinFirewall(string iIP, string iRulename)
    {
      IP = iIP;
      Rulename = iRulename;
    }
  }
}
