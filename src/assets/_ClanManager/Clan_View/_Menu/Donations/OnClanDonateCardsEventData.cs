using System.Collections.Generic;

/// <summary>
/// Carries the result of a card donation: error code, success flag, the request, rewards and
/// amount.
/// </summary>
public class OnClanDonateCardsEventData
{
  public RESTfulServerCallBase.ErrorCode ErrorCode { get; set; }
  public bool Success { get; set; }
  public CardRequest CardRequest { get; set; }
  public List<PlayerResourceChangeData> Rewards { get; set; }
  public int Amount { get; set; }
}
