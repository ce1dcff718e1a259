using System.ServiceProcess;

namespace BotFenceService
{
  /// <summary>
  /// Runs the service under the Windows service control manager.
  /// </summary>
  static class Program
  {
    /// <summary>
    /// Der Haupteinstiegspunkt für die Anwendung.
    /// </summary>
    static void Main()
    {
      ServiceBase[] ServicesToRun;
      ServicesToRun = new ServiceBase[] 
			{ 
				new BotFenceService.AbsService() 
			};
      ServiceBase.Run(ServicesToRun);
    }
  }
}
