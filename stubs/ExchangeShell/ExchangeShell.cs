// Stand-in for the Exchange management shell (System.Management.Automation, remote PowerShell),
// which cannot be had off Windows: only the members that the admin uses. "Get-TransportServer |
// Select-Object ReceiveProtocolLogPath" answers @{ReceiveProtocolLogPath=<folder>} with the
// folder that the environment variable EXCHANGE_RECEIVE_LOG_PATH names; without it, opening the
// connection fails, as with an Exchange server that cannot be reached. Other commands answer
// nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Management.Automation
{
  public class PSCredential
  {
    public static readonly PSCredential Empty = new PSCredential();
  }

  public class PSObject
  {
    private readonly string text;

    public PSObject(string text)
    {
      this.text = text;
    }

    public override string ToString()
    {
      return text;
    }
  }
}

namespace System.Management.Automation.Runspaces
{
  public enum AuthenticationMechanism
  {
    Default,
    Basic,
    Negotiate,
    Kerberos
  }

  public class WSManConnectionInfo
  {
    /// <summary>
    /// All three arguments are ignored, so no address or credential is checked.
    /// </summary>
    public WSManConnectionInfo(Uri connectionUri, string shellUri, PSCredential credential)
    {
    }

    public AuthenticationMechanism AuthenticationMechanism { get; set; }
  }

  public static class RunspaceFactory
  {
    public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo)
    {
      return new Runspace();
    }
  }

  public class Runspace : IDisposable
  {
    internal string ReceiveLogPath;

    public void Open()
    {
      ReceiveLogPath = Environment.GetEnvironmentVariable("EXCHANGE_RECEIVE_LOG_PATH");
      if (string.IsNullOrEmpty(ReceiveLogPath))
      {
        throw new InvalidOperationException("Connecting to the Exchange server failed: it cannot be reached.");
      }
    }

    public Pipeline CreatePipeline()
    {
      return new Pipeline(this);
    }

    /// <summary>
    /// Closes nothing, where the real Runspace closes its connection.
    /// </summary>
    public void Dispose()
    {
    }
  }

  public class Pipeline
  {
    private readonly Runspace runspace;

    internal Pipeline(Runspace runspace)
    {
      this.runspace = runspace;
      Commands = new CommandCollection();
    }

    public CommandCollection Commands { get; private set; }

    public Collection<PSObject> Invoke()
    {
      var result = new Collection<PSObject>();
      Command last = Commands.LastOrDefault();
      // The commands are not run: only the names of the first and last are compared, and
      // parameters other than Property are ignored.
      if (Commands.First().CommandText == "Get-TransportServer" && last.CommandText == "Select-Object")
      {
        string property = (string)last.Parameters.First(p => p.Name == "Property").Value;
        result.Add(new PSObject("@{" + property + "=" + runspace.ReceiveLogPath + "}"));
      }
      return result;
    }
  }

  public class Command
  {
    public Command(string command)
    {
      CommandText = command;
      Parameters = new CommandParameterCollection();
    }

    public string CommandText { get; private set; }
    public CommandParameterCollection Parameters { get; private set; }
  }

  public class CommandCollection : Collection<Command>
  {
  }

  public class CommandParameter
  {
    public string Name;
    public object Value;
  }

  public class CommandParameterCollection : Collection<CommandParameter>
  {
    public void Add(string name, object value)
    {
      Add(new CommandParameter() { Name = name, Value = value });
    }
  }
}
