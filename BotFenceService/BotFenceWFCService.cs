using System.ServiceModel;

namespace BotFenceService
{
  /// <summary>
  /// Lets other programs report attacks that they saw themselves.
  /// </summary>
  [ServiceContract]
  public interface IBotFenceWFCService
  {
    [OperationContract]
    void AddAttack(AttackEntry entry);
  }

  public class BotFenceWFCService : IBotFenceWFCService
  {
    public void AddAttack(AttackEntry entry)
    {
      AbsService.AddAttack(entry);
    }
  }
}
