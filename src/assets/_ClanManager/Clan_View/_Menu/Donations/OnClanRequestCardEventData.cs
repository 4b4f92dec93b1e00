/// <summary>
/// Carries the result of a card request: error code, success flag and the request.
/// </summary>
public class OnClanRequestCardEventData
{
  public RESTfulServerCallBase.ErrorCode ErrorCode { get; set; }
  public bool Success { get; set; }
  public CardRequest CardRequest { get; set; }
}
