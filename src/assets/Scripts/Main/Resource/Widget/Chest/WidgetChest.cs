/*
 * Spawns a chest model for a chest type under a UI anchor and recolors its glow particles by card
 * rarity. create asks ChestManager for the chest's resource, has ResourceManager instantiate it,
 * and gives it the anchor's layer. set_glow writes one rarity entry's colors onto the glow
 * particle materials, and OnEnable resets them to the Invalid-rarity entry each time the model is
 * enabled.
 */
using System.Linq;
using UnityEngine;


public class WidgetChest : ResourceBase
{
    [System.Serializable]
    class GlowData
    {
        public CardRarity m_card_rarity = CardRarity.Invalid;
        public Color m_base_color;
        public Color m_tint_color;
    }

#pragma warning disable CS0649 // Unassigned serialize fields
    [SerializeField]
    ParticleSystem[] m_particle_system_glow = null;
    [SerializeField]
    GlowData[] m_glow_data = null;
#pragma warning restore CS0649

    const string BASE_COLOR = "_BaseColor";
    const string TINT_COLOR = "_TintColor";

    public static WidgetChest create(ChestType chest_type, Transform anchor)
    {
        ResourceID resource_id = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_resource_id(chest_type);
        // Callers get null when the chest type has no valid resource, so every caller must handle
        // a null result.
        if (resource_id == null || !resource_id.IsValid)
        {
            return null;
        }

        WidgetChest instance = ResourceManager.create<WidgetChest>(resource_id, anchor, true);
        instance.gameObject.name = "Chest";
        NGUITools.SetLayer(instance.gameObject, anchor.gameObject.layer);
        NGUITools.SetActive(instance, true);
        return instance;
    }

    public void set_glow(CardRarity card_rarity)
    {
        // Takes the first entry whose rarity matches, so a later entry with a duplicate rarity is
        // ignored.
        GlowData data = m_glow_data.FirstOrDefault(x => x.m_card_rarity == card_rarity);

        for (int i = 0; i < m_particle_system_glow.Length; ++i)
        {
            ParticleSystemRenderer psr = m_particle_system_glow[i].GetComponent<ParticleSystemRenderer>();

            // Reading material rather than sharedMaterial gives each renderer its own material
            // instance, so other objects sharing the asset are not recolored.
            psr.material.SetColor(BASE_COLOR, data.m_base_color);
            psr.material.SetColor(TINT_COLOR, data.m_tint_color);
        }
    }

    void OnEnable()
    {
        set_glow(CardRarity.Invalid);
    }
}
