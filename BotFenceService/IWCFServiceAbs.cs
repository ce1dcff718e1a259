using System;
using System.ServiceModel;

namespace BotFenceService
{
  /// <summary>
  /// What the admin program asks of the service.
  /// </summary>
  [ServiceContract]
  public interface IWCFServiceAbs
  {
    [OperationContract]
    cAbsSettings LoadConfig();

    [OperationContract]
    void SaveConfig(cAbsSettings config);

    [OperationContract]
    String getVersion();

    [OperationContract]
    String getNextLogLine();

    [OperationContract]
    void Reconnect_to_log();

    [OperationContract]
    IPA_Stats getStatistics();
  }
}
