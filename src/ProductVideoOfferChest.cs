using System.Collections.Generic;

/// <summary>
/// A video offer of a chest ("category": "chest", "type": the chest type, "arena": the arena whose chest it is).
/// </summary>
public class ProductVideoOfferChest : ProductVideoOfferBase
{
	#region Fields
	private int m_arena;
	private ChestType m_chest_type = ChestType.Invalid;
	#endregion

	#region Properties
	public ChestDefinition Chest { get; private set; }

	public override bool IsAvailable
	{
		get { return base.IsAvailable && Chest != null; }
	}
	#endregion

	#region Public
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		if (!DictHelper.try_get_enum(product_data, KEY_TYPE, ChestBase.CHEST_TYPES, out m_chest_type, true))
		{
			m_chest_type = ChestType.Invalid;
		}
		if (!DictHelper.try_get_int(product_data, KEY_ARENA, out m_arena, true))
		{
			m_arena = 0;
		}
		base.setup(index, product_data, widget_id);
	}

	/// <summary>Finds the chest's definition for its arena (the chest data may load after the shop).</summary>
	public override void refresh()
	{
		base.refresh();
		Chest = m_chest_type == ChestType.Invalid ? null : MonoBehaviourSingleton<ChestManager>.Instance.get_chest_definition(m_arena, m_chest_type);
	}

	public override void localize_strings()
	{
		base.localize_strings();
		if (string.IsNullOrEmpty(m_display_name_localized) && Chest != null)
		{
			m_display_name_localized = Chest.DisplayName;
		}
	}
	#endregion
}
