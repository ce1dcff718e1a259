using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BotFenceService;

namespace BotFence.Tests
{
  /// <summary>
  /// The service started the README's way, under mono-service, from a folder of its own with its
  /// own event log, firewall rules and registry, on ports 187xx so that a running service is not
  /// disturbed; with the stand-ins of the remote services if asked; and the admin's WCF calls.
  /// </summary>
  public class ServiceRun : IDisposable
  {
    public static readonly string Repo = FindRepo();
    public readonly string Folder;
    public readonly string ExeFolder;
    private int pid;
    private Process remote;
    private IWCFServiceAbs admin;

    public ServiceRun(bool with_remote_services = false)
    {
      Folder = Path.Combine(Path.GetTempPath(), "botfence-test-" + Guid.NewGuid().ToString("N"));
      ExeFolder = Path.Combine(Folder, "svc");
      Directory.CreateDirectory(ExeFolder);
      foreach (string pattern in new[] { "BotFenceService.exe", "Seldenix.dll", "ccXML.dll", "*.html", "bkg.jpg" })
      {
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, pattern))
        {
          File.Copy(file, Path.Combine(ExeFolder, Path.GetFileName(file)));
        }
      }
      string config = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BotFenceService.exe.config"));
      File.WriteAllText(Path.Combine(ExeFolder, "BotFenceService.exe.config"), config.Replace("localhost:87", "localhost:187"));
      if (with_remote_services)
      {
        Start_remote_services();
      }
    }

    /// <summary>
    /// The stand-in of the geolocation, notification and licence servers, mailing into MailFolder.
    /// </summary>
    private void Start_remote_services()
    {
      string built = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "BotFence.Tests"), Path.Combine("stubs", "RemoteServices"));
      string folder = Path.Combine(Folder, "remote");
      Directory.CreateDirectory(folder);
      foreach (string file in new[] { "RemoteServices.exe", "Seldenix.dll", "ccXML.dll", "locations.csv" })
      {
        File.Copy(Path.Combine(built, file), Path.Combine(folder, file));
      }
      string config = File.ReadAllText(Path.Combine(built, "RemoteServices.exe.config"));
      File.WriteAllText(Path.Combine(folder, "RemoteServices.exe.config"), config.Replace("localhost:87", "localhost:187").Replace("value=\"mail\"", "value=\"" + MailFolder + "\""));
      remote = Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "RemoteServices.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
      remote.StandardOutput.ReadLine();
    }

    public string MailFolder { get { return Path.Combine(Folder, "mail"); } }

    /// <summary>
    /// The one e-mail sent, its long lines joined again (quoted-printable breaks them with "=").
    /// </summary>
    public string Mail { get { return File.ReadAllText(Directory.GetFiles(MailFolder, "*.eml").Single()).Replace("=\r\n", ""); } }

    public string EventLogFolder { get { return Path.Combine(Folder, "eventlog"); } }
    public string RulesFolder { get { return Path.Combine(Folder, "rules"); } }
    public string Log { get { return Read("BotFenceService.log"); } }

    public string Read(string filename)
    {
      string path = Path.Combine(ExeFolder, filename);
      if (!File.Exists(path)) return "";
      using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
      {
        return reader.ReadToEnd();
      }
    }

    public ServiceRun Start()
    {
      string lockfile = Path.Combine(Folder, "service.lock");
      var psi = new ProcessStartInfo("mono-service", "-l:" + lockfile + " -d:" + ExeFolder + " BotFenceService.exe");
      psi.UseShellExecute = false;
      psi.EnvironmentVariables["MONO_IOMAP"] = "all";
      psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
      psi.EnvironmentVariables["NETSH_RULES"] = RulesFolder;
      psi.EnvironmentVariables["HOME"] = Folder;
      psi.EnvironmentVariables["PATH"] = Path.Combine(Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
      Process.Start(psi).WaitForExit();
      Until(() => File.Exists(lockfile) && File.ReadAllText(lockfile).Trim() != "", "the service's lock file");
      pid = int.Parse(File.ReadAllText(lockfile).Trim());
      Until(() => Answers(), "the service to answer");
      return this;
    }

    public void Stop()
    {
      if (pid == 0) return;
      admin = null;
      Process.Start("kill", "-TERM " + pid).WaitForExit();
      Until(() => !Directory.Exists("/proc/" + pid), "the service to stop");
      File.Delete(Path.Combine(Folder, "service.lock"));
      pid = 0;
    }

    /// <summary>
    /// The admin's connection, one for the run: the service takes only a few sessions at a time,
    /// and under Mono a closed session stops its listener.
    /// </summary>
    public IWCFServiceAbs Admin()
    {
      if (admin == null) admin = New_channel();
      return admin;
    }

    private static IWCFServiceAbs New_channel()
    {
      var factory = new ChannelFactory<IWCFServiceAbs>(new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 16777216 },
        new EndpointAddress("net.tcp://localhost:18731/BotFenceService"));
      return factory.CreateChannel();
    }


    /// <summary>
    /// Saves an admin e-mail address and the changes through the admin's call, and waits until
    /// the service watches for new events, its event-log watchers included.
    /// </summary>
    public cAbsSettings Configure(Action<cAbsSettings> change = null)
    {
      cAbsSettings config = Admin().LoadConfig();
      config.Admin_Email = "admin@example.com";
      if (change != null) change(config);
      Admin().SaveConfig(config);
      WaitForLog("Now checking new events.");
      // The event-log watchers are set up right after that line.
      Until(() => Read("internals.log").Contains("(Re-)creating log watchers"), "the event-log watchers");
      Thread.Sleep(1000);
      return config;
    }

    public void WaitForLog(string text, int seconds = 30)
    {
      Until(() => Log.Contains(text), "\"" + text + "\" in the log", seconds);
    }

    /// <summary>
    /// Writes an event as Windows would, into the service's event log (the stand-in's folder).
    /// </summary>
    public void WriteEvent(string log, string source, long id, params object[] values)
    {
      Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
      if (!EventLog.SourceExists(source))
      {
        EventLog.CreateEventSource(source, log);
      }
      EventLog.WriteEvent(source, new EventInstance(id, 0), values);
    }

    public void Write4625(string user, string ip)
    {
      var values = new object[21];
      for (int i = 0; i < values.Length; i++) values[i] = "-";
      values[5] = user;
      values[19] = ip;
      WriteEvent("Security", "Microsoft-Windows-Security-Auditing", 4625, values);
    }

    public void Dispose()
    {
      Stop();
      if (remote != null)
      {
        remote.Kill();
        remote.WaitForExit();
      }
      Directory.Delete(Folder, true);
    }

    private bool Answers()
    {
      try
      {
        return New_channel().getVersion() != null;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static void Until(Func<bool> condition, string what, int seconds = 30)
    {
      DateTime end = DateTime.Now.AddSeconds(seconds);
      while (!condition())
      {
        if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what);
        Thread.Sleep(200);
      }
    }

    private static string FindRepo()
    {
      string dir = AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(dir, "BotFence.sln")))
      {
        dir = Path.GetDirectoryName(dir.TrimEnd('/'));
      }
      return dir;
    }
  }
}
