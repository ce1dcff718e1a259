using System.ServiceModel;

namespace BotFenceService.atz
{
  /// <summary>
  /// Client of the geolocation service: where an address is. Its endpoint is in the .config.
  /// </summary>
  [ServiceContract]
  public interface Iatz
  {
    /// <summary>
    /// The location of the address, or null when it is not known.
    /// </summary>
    [OperationContract]
    sLocation GetMyLocationData(string ip);
  }

  public class sLocation
  {
    public string Country;
    public string ISO;
    public string Region;
    public string City;
  }

  public class IatzClient : ClientBase<Iatz>, Iatz
  {
    public sLocation GetMyLocationData(string ip)
    {
      return Channel.GetMyLocationData(ip);
    }
  }
}
