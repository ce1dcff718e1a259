using System.ServiceModel;

namespace BotFenceService.pcn
{
  /// <summary>
  /// Client of the notification service that sends the e-mails. Its endpoint is in the .config.
  /// </summary>
  [ServiceContract]
  public interface Inotifications
  {
    [OperationContract]
    void Send_HTML_Email(string from, string to, string subject, string html, HTML_Email_Resource[] resources);
  }

  /// <summary>
  /// A part of the e-mail that its HTML shows inline as "cid:" + contentID.
  /// </summary>
  public class HTML_Email_Resource
  {
    public string contentID;
    public byte[] bytes;
    public string mediatype;
  }

  public class InotificationsClient : ClientBase<Inotifications>, Inotifications
  {
    public void Send_HTML_Email(string from, string to, string subject, string html, HTML_Email_Resource[] resources)
    {
      Channel.Send_HTML_Email(from, to, subject, html, resources);
    }
  }
}
