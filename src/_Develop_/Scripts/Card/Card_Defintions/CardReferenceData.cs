using System;
using System.Collections;

/// <summary>
/// The server's name for a card at a level ({ "base_id": "U1001", "card_level": 1 }), as spawn effects and battle data
/// carry it; CardManager.get_card_reference turns it into a CardReferenceBase.
/// </summary>
public class CardReferenceData
{
	#region Constants
	private const string KEY_BASE_ID = "base_id";
	private const string KEY_CARD_LEVEL = "card_level";
	#endregion

	#region Properties
	public string BaseID { get; private set; }
	public int CardLevel { get; private set; }
	#endregion

	#region Constructors
	public CardReferenceData(IDictionary data)
	{
		CardLevel = 1;
		if (data == null)
		{
			return;
		}

		string base_id;
		if (DictHelper.try_get_object(data, KEY_BASE_ID, out base_id, true))
		{
			BaseID = base_id;
		}

		if (data.Contains(KEY_CARD_LEVEL) && data[KEY_CARD_LEVEL] != null)
		{
			CardLevel = Convert.ToInt32(data[KEY_CARD_LEVEL]);
		}
	}
	#endregion
}
