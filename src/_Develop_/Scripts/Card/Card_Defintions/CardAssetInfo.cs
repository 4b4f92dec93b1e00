/*
 * Holds a card's presentation data as a Unity asset: localization keys for names and descriptions,
 * a portrait material, resource IDs for projectile, play and target effects, timing values and a
 * tile flash setting. Only the portrait, projectile, projectile-per-target flag, play effect and
 * target effect have setters. Everything else comes from the asset's serialized values. The Has*
 * properties treat a resource as present only when its ResourceID is non-null and reports IsValid.
 */
using UnityEngine;

/// <summary>
/// Adds a "Card" entry to Unity's asset creation menu, naming new assets "New Card".
/// </summary>
[CreateAssetMenu(menuName = "Card", fileName = "New Card")]
public class CardAssetInfo: ScriptableObject {
    public const string EDITOR_MATERIAL_PATH_FORMAT = "Assets/Art/Materials/Cards/{0}.mat";
    public const string PROJECILE_PREFIX = "WorldObjects/Projectiles/Projectile";

    /// <summary>
    /// Zero-length default shared by all instances for the display abilities list.
    /// </summary>
    public static CardAbilityType[] EMPTY_CARD_ABILITY_TYPE_ARRAY = new CardAbilityType[] { };

    [SerializeField]
    private CardAbilityType[] m_display_abilities = CardAssetInfo.EMPTY_CARD_ABILITY_TYPE_ARRAY;

    /// <summary>
    /// These hold localization keys, not display text. CardDefinitionExternalBase.localize_strings
    /// resolves them and turns a missing translation into an empty string.
    /// </summary>
    [SerializeField]
    private string m_key_display_name = string.Empty;
    [SerializeField]
    private string m_key_description_primary = string.Empty;
    [SerializeField]
    private string m_key_description_secondary = string.Empty;
    [SerializeField]
    private string m_key_description_primary_short = string.Empty;
    [SerializeField]
    private string m_key_description_secondary_short = string.Empty;
    [SerializeField]
    private string m_key_flavor_text = string.Empty;

    [SerializeField]
    private Material m_portrait;

    /// <summary>
    /// An unset or invalid ResourceID here makes HasProjectile false.
    /// </summary>
    [SerializeField]
    private ResourceID m_projectile;
    [SerializeField]
    private bool m_projectile_per_target;

    [SerializeField]
    private ResourceID m_play_effect;
    [SerializeField]
    private float m_serial_delay;
    [SerializeField]
    private SerialType m_serial_type;

    [SerializeField]
    private float m_target_delay;
    [SerializeField]
    private ResourceID m_target_effect;

    /// <summary>
    /// Invalid means no flash: CardActionPlay.trigger_sub_events returns early, and HasVisualEffect
    /// does not count it.
    /// </summary>
    [SerializeField]
    private VisualEffectTileFlashType m_tile_flash_type = VisualEffectTileFlashType.Invalid;
    [SerializeField]
    private float m_tile_flash_delay;

    public string KeyDisplayName {
        get {
            return this.m_key_display_name;
        }
    }

    public string KeyDescriptionPrimary {
        get {
            return this.m_key_description_primary;
        }
    }

    public string KeyDescriptionSecondary {
        get {
            return this.m_key_description_secondary;
        }
    }

    public string KeyDescriptionPrimaryShort {
        get {
            return m_key_description_primary_short;
        }
    }

    public string KeyDescriptionSecondaryShort {
        get {
            return m_key_description_secondary_short;
        }
    }

    public CardAbilityType[] DisplayAbilities {
        get {
            return this.m_display_abilities;
        }
    }

    public string KeyFlavorText {
        get {
            return this.m_key_flavor_text;
        }
    }

    public bool HasProjectile {
        get {
            return this.m_projectile != null && this.m_projectile.IsValid;
        }
    }

    public bool HasPlayEffect {
        get {
            return this.m_play_effect != null && this.m_play_effect.IsValid;
        }
    }

    public bool HasTargetEffect {
        get {
            return this.m_target_effect != null && this.m_target_effect.IsValid;
        }
    }

    /// <summary>
    /// True if a play effect, a target effect or a tile flash is set; a projectile alone does not
    /// count.
    /// </summary>
    public bool HasVisualEffect {
        get {
            return (this.HasPlayEffect || this.HasTargetEffect || this.m_tile_flash_type != VisualEffectTileFlashType.Invalid);
        }
    }

    public Material Portrait {
        get {
            return this.m_portrait;
        }
        set {
            this.m_portrait = value;
        }
    }

    public ResourceID Projectile {
        get {
            return this.m_projectile;
        }
        set {
            this.m_projectile = value;
        }
    }

    public bool ProjectilePerTarget {
        get {
            return this.m_projectile_per_target;
        }
        set {
            this.m_projectile_per_target = value;
        }
    }

    public ResourceID PlayEffect {
        get {
            return this.m_play_effect;
        }
        set {
            this.m_play_effect = value;
        }
    }

    public float SerialDelay {
        get {
            return this.m_serial_delay;
        }
    }

    public SerialType SerialType {
        get {
            return this.m_serial_type;
        }
    }

    public float TargetDelay {
        get {
            return this.m_target_delay;
        }
    }

    public ResourceID TargetEffect {
        get {
            return this.m_target_effect;
        }
        set {
            this.m_target_effect = value;
        }
    }

    /// <summary>
    /// Passed along with the flash type to the board manager's flash_tiles call.
    /// </summary>
    public float TileFlashDelay {
        get {
            return m_tile_flash_delay;
        }
    }

    public VisualEffectTileFlashType TileFlashType {
        get {
            return m_tile_flash_type;
        }
    }
}
