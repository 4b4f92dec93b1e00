/// <summary>
/// Abstract base for card definitions holding the base ID, an inventory visibility flag and the
/// asset info; AssetInfo is virtual so subclasses can load it lazily or set it from data.
/// </summary>
public abstract class CardDefinitionBase {
    public const string CARD_ASSETS_PATH = "Cards/";

    protected CardAssetInfo m_asset_info;
    private string m_base_id;
    private bool m_show_in_inventory;

    public string BaseID {
        get {
            return this.m_base_id;
        }
        set {
            this.m_base_id = value;
        }
    }

    public bool ShowInInventory {
        get {
            return this.m_show_in_inventory;
        }
        protected set {
            this.m_show_in_inventory = value;
        }
    }

    public virtual CardAssetInfo AssetInfo {
        get {
            return this.m_asset_info;
        }
    }
}
