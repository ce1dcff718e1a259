using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BotFenceService.Resources;

namespace BotFenceService
{
  /// <summary>
  /// The inbound block rule in the Windows firewall, driven through "netsh advfirewall firewall".
  /// The rule always holds 255.255.255.255, since an empty list of remote addresses would block
  /// every address. The addresses that BotFence put into a rule are also kept in
  /// IPsInFirewall.xml beside the exe, so that they are known when netsh fails.
  /// </summary>
  public class cBotFenceFirewall
  {
    private static object IPsinFirewall_lock = new object();
    private static List<IPinFirewall> IPsinFirewall = new List<IPinFirewall>();

    public static void Add_IP_to_Firewall_Rule(string description, string ip)
    {
      lock (IPsinFirewall_lock)
      {
        if (!IPsinFirewall.Exists(f => f.IP == ip))
        {
          IPsinFirewall.Add(new IPinFirewall(ip, description));
        }
        Write_rule(description);
      }
    }

    public static void Remove_IP_from_Firewall_Rule(string ip)
    {
      lock (IPsinFirewall_lock)
      {
        IPinFirewall entry = IPsinFirewall.Find(f => f.IP == ip);
        IPsinFirewall.RemoveAll(f => f.IP == ip);
        Write_rule(entry != null ? entry.Rulename : Strings.strFirewallRuleDescription);
      }
    }

    /// <summary>
    /// The addresses in the block rule, as strings. Those not yet in our own list are added to it.
    /// If netsh fails, our own list answers.
    /// </summary>
    public static ArrayList Read_blocked_IPs_from_Firewall_Rule()
    {
      ArrayList ips = new ArrayList();
      string rulename = Strings.strFirewallRuleDescription;
      string output;
      lock (IPsinFirewall_lock)
      {
        if (!netsh("advfirewall firewall show rule name=\"" + rulename + "\"", out output))
        {
          ips.AddRange(IPsinFirewall.Select(f => f.IP).ToList());
          return ips;
        }
        foreach (string line in output.Split('\n').Where(l => l.StartsWith("RemoteIP:")))
        {
          foreach (string part in line.Substring("RemoteIP:".Length).Split(','))
          {
            string ip = part.Trim();
            if (ip.EndsWith("/32")) ip = ip.Substring(0, ip.Length - 3);
            if (ip == "" || ip == "Any") continue;
            ips.Add(ip);
            if (ip != "255.255.255.255" && !IPsinFirewall.Exists(f => f.IP == ip))
            {
              IPsinFirewall.Add(new IPinFirewall(ip, rulename));
            }
          }
        }
        Write_IPsinFirewall_to_file();
      }
      return ips;
    }

    public static List<IPinFirewall> Read_IPsinFirewall_from_file()
    {
      lock (IPsinFirewall_lock)
      {
        try
        {
          if (File.Exists(IPsinFirewall_filename()))
          {
            XmlSerializer deserializer = new XmlSerializer(typeof(List<IPinFirewall>));
            using (TextReader reader = new StreamReader(IPsinFirewall_filename()))
            {
              IPsinFirewall = (List<IPinFirewall>)deserializer.Deserialize(reader);
            }
          }
        }
        catch (Exception exc)
        {
          AbsService.debuglog("Exception in Read_IPsinFirewall_from_file: " + exc.ToString());
        }
        return IPsinFirewall;
      }
    }

    private static string IPsinFirewall_filename()
    {
      return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\IPsInFirewall.xml";
    }

    private static void Write_IPsinFirewall_to_file()
    {
      try
      {
        XmlSerializer serializer = new XmlSerializer(typeof(List<IPinFirewall>));
        using (TextWriter writer = new StreamWriter(IPsinFirewall_filename()))
        {
          serializer.Serialize(writer, IPsinFirewall);
        }
      }
      catch (Exception exc)
      {
        AbsService.debuglog("Exception in Write_IPsinFirewall_to_file: " + exc.ToString());
      }
    }

    /// <summary>
    /// Sets the rule's remote addresses to our list for it, and creates the rule if it is missing.
    /// </summary>
    private static void Write_rule(string rulename)
    {
      string remoteips = "255.255.255.255" + string.Concat(IPsinFirewall.Where(f => f.Rulename == rulename).Select(f => "," + f.IP));
      string output;
      if (!netsh("advfirewall firewall set rule name=\"" + rulename + "\" new remoteip=" + remoteips, out output))
      {
        netsh("advfirewall firewall add rule name=\"" + rulename + "\" dir=in action=block remoteip=" + remoteips, out output);
      }
      Write_IPsinFirewall_to_file();
    }

    private static bool netsh(string arguments, out string output)
    {
      output = "";
      try
      {
        ProcessStartInfo psi = new ProcessStartInfo("netsh", arguments);
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        psi.CreateNoWindow = true;
        using (Process p = Process.Start(psi))
        {
          output = p.StandardOutput.ReadToEnd();
          p.WaitForExit();
          if (p.ExitCode != 0)
          {
            AbsService.debuglog("netsh " + arguments + ": " + output);
          }
          return p.ExitCode == 0;
        }
      }
      catch (Exception exc)
      {
        AbsService.debuglog("Exception running netsh " + arguments + ": " + exc.ToString());
        return false;
      }
    }
  }
}
