namespace BotFenceService
{
  /// <summary>
  /// Why an address was blocked: too many failed logins from it, or one of many addresses trying
  /// the same account.
  /// </summary>
  public enum eBlockReason
  {
    LimitPerIP,
    LimitPerUsername
  }
}
