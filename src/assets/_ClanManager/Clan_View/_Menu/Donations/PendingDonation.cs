/*
 * A coroutine wait that lasts until unscaled time reaches ExpireTime, carrying the request and
 * amount.
 */
using UnityEngine;

public class PendingDonation : CustomYieldInstruction
{
	public CardRequest CardRequest { get; set; }
	public int Amount { get; set; }
	public float ExpireTime { get; set; }

	public override bool keepWaiting
	{
		// Unscaled time keeps counting even when Time.timeScale is 0.
		get { return Time.unscaledTime < ExpireTime; }
	}
}
