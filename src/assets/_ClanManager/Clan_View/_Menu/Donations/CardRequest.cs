/*
 * Models a clan card request built from server data. Donation counts are split into
 * server-reported (Actual) parts and locally predicted parts, and Donated and DonatedPersonally
 * add the two together. apply_server_data fills each field from a dictionary and uses null, zero,
 * false or an empty string when a key is missing. It resolves the card, emblem, player tag and
 * display name through a DonationManager. copy_server_data takes the server-sourced fields from
 * another request and leaves the predicted counts and the emblem untouched.
 */
using System.Collections;

public class CardRequest : ISortable
{
	public CardReferenceBase Card { get; set; }

	public int CardLimit { get; set; }

	public string DisplayName { get; set; }

	public int ID { get; set; }

	public bool PlayersOwnRequest { get; set; }

	public string Token { get; set; }

	public string PlayerTag { get; set; }

	public string PlayerEmblemID { get; set; }

	public int DonatedActual { get; set; }
	
	public int DonatedPersonallyActual { get; set; }
	
	public int DonatedPredicted { get; set; }
	
	public int DonatedPersonallyPredicted { get; set; }

	/// <summary>
	/// For example, 3 reported plus 2 predicted gives 5.
	/// </summary>
	public int Donated 
	{
		get { return DonatedActual + DonatedPredicted; }
	}

	public int DonatedPersonally 
	{
		get { return DonatedPersonallyActual + DonatedPersonallyPredicted; }
	}

	public DonationManager DonationManager
	{
		// Uses the manager passed to apply_server_data when there was one, otherwise the
		// singleton; the field is null until then.
		get { return m_donation_manager ?? MonoBehaviourSingleton<DonationManager>.Instance; }
	}

	public bool IsValid
	{
		// Card is null when apply_server_data found no card_id.
		get { return Card != null; }
	}

	public string ObjectName
	{
		get { return DisplayName; }
	}

	public int SortWeight
	{
		// The server ID doubles as the sort weight; a missing ID gives 0.
		get { return ID; }
	}

	public int get_donation_limit()
	{
		// The limit depends on the card's rarity, so Card must be non-null here; check IsValid
		// first.
		return DonationManager.get_donation_limit(Card.Rarity);
	}

	/// <summary>
	/// The predicted counts and PlayerEmblemID are not copied and keep their current values.
	/// </summary>
	public void copy_server_data(CardRequest request)
	{
		Card = request.Card;
		CardLimit = request.CardLimit;
		DisplayName = request.DisplayName;
		DonatedActual = request.DonatedActual;
		DonatedPersonallyActual = request.DonatedPersonallyActual;
		ID = request.ID;
		PlayersOwnRequest = request.PlayersOwnRequest;
		Token = request.Token;
		PlayerTag = request.PlayerTag;
	}

	public void apply_server_data(IDictionary data, DonationManager donation_manager = null)
	{
		// Stored first so the DonationManager property used below resolves to this manager, or to
		// the singleton when null is passed.
		m_donation_manager = donation_manager;

		// The emblem is taken from the current clan, not from the data; it is empty when there is
		// no clan or no emblem.
		Clan current_clan = DonationManager.ClanManager.CurrentClan;
		if (current_clan != null && current_clan.ClanEmblem != null)
		{
			this.PlayerEmblemID = current_clan.ClanEmblem.ID;
		}
		else
		{
			this.PlayerEmblemID = string.Empty;
		}

		string card_id;
		if (DictHelper.try_get_object(data, KEY_CARD_ID, out card_id))
		{
			Card = DonationManager.CardManager.get_card_reference(card_id);
		}
		else
		{
			Card = null;
		}

		int card_limit;
		if (DictHelper.try_get_int(data, KEY_CARD_LIMIT, out card_limit))
		{
			CardLimit = card_limit;
		}
		else
		{
			CardLimit = 0;
		}

		int donated_actual;
		if (DictHelper.try_get_int(data, KEY_DONATED, out donated_actual))
		{
			DonatedActual = donated_actual;
		}
		else
		{
			DonatedActual = 0;
		}

		int donated_personally_actual;
		if (DictHelper.try_get_int(data, KEY_DONATED_PERSONALLY, out donated_personally_actual))
		{
			DonatedPersonallyActual = donated_personally_actual;
		}
		else
		{
			DonatedPersonallyActual = 0;
		}

		bool players_own_request;
		if (DictHelper.try_get_bool(data, KEY_PLAYERS_OWN_REQUEST, out players_own_request))
		{
			PlayersOwnRequest = players_own_request;
		}
		else
		{
			PlayersOwnRequest = false;
		}

		string player_tag;
		// For the player's own request the tag comes from the local profile rather than from the
		// data.
		if (players_own_request)
		{
			PlayerTag = DonationManager.PlayerProfileManager.LocalProfile.Tag;
		}
		else if (DictHelper.try_get_object(data, KEY_PLAYER_TAG, out player_tag))
		{
			PlayerTag = player_tag;
		}
		else
		{
			PlayerTag = string.Empty;
		}

		// Matching PlayerProfileManager.PlayerTag shows the localized "you" label instead of the
		// server's display name.
		if (PlayerTag == DonationManager.PlayerProfileManager.PlayerTag)
		{
			DisplayName = Localization.Get("LABEL_YOU");
		}
		else
		{
			string display_name;
			if (DictHelper.try_get_object(data, KEY_DISPLAY_NAME, out display_name))
			{
				DisplayName = display_name;
			}
			else
			{
				DisplayName = string.Empty;
			}
		}

		string token;
		// A missing token becomes an empty string rather than null.
		if (DictHelper.try_get_object(data, KEY_TOKEN, out token))
		{
			Token = token;
		}
		else
		{
			Token = string.Empty;
		}

		int id;
		if (DictHelper.try_get_int(data, KEY_ID, out id))
		{
			ID = id;
		}
		else
		{
			ID = 0;
		}
	}

	public const string KEY_CARD_ID = "card_id";
	public const string KEY_CARD_LIMIT = "card_limit";
	public const string KEY_DISPLAY_NAME = "display_name";
	public const string KEY_DONATED = "donated";
	public const string KEY_DONATED_PERSONALLY = "donated_personally";
	public const string KEY_ID = "id";
	public const string KEY_PLAYER_TAG = "player_tag";
	public const string KEY_PLAYERS_OWN_REQUEST = "players_own_request";
	public const string KEY_TOKEN = "token";

	private DonationManager m_donation_manager = null;
}
