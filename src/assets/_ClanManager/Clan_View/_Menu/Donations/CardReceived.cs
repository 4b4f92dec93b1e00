/*
 * Holds one record of cards received from a clan member, filled from a server dictionary by
 * apply_data. apply_data resolves the card ID through the given CardManager, then reads the count,
 * display name and player tag. It returns false at the first missing key or unresolved card.
 * Fields are assigned only after every read succeeds, so a failed call leaves the object as it
 * was. For sorting, the player tag is the name and the received count is the weight.
 */
using System.Collections;

public class CardReceived : ISortable
{
    public CardDefinitionExternalBase Card { get; set; }
    
	public int NumReceived { get; set; }

	public string DisplayName { get; set; }

	public string PlayerTag { get; set; }

	public string ObjectName
	{
		get { return PlayerTag; }
	}

	public int SortWeight
	{
		get { return NumReceived; }
	}

	public bool apply_data(IDictionary data, CardManager card_manager)
	{
		string str;
		if (!DictHelper.try_get_object(data, KEY_CARD_ID, out str)) { return false; }
		CardDefinitionExternalBase card_def = card_manager.get_definition_external(str);
		if (card_def == null) { return false; }

		int num_received;
		if (!DictHelper.try_get_int(data, KEY_CARDS_DONATED, out num_received)) { return false; }

		string displayname;
		if (!DictHelper.try_get_object(data, KEY_DISPLAY_NAME, out displayname)) { return false; }

		string player_tag;
		if (!DictHelper.try_get_object(data, KEY_PLAYER_TAG, out player_tag)) { return false; }

		// Assigned only here, after all four reads have passed.
		this.Card = card_def;
		this.NumReceived = num_received;
		this.DisplayName = displayname;
		this.PlayerTag = player_tag;

		return true;
	}

	public const string KEY_CARD_ID = "card_id";
	public const string KEY_CARDS_DONATED = "cards_donated";
	public const string KEY_DISPLAY_NAME = "display_name";
	public const string KEY_ID = "id";
	public const string KEY_PLAYER_TAG = "player_tag";
}
