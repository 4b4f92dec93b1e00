/*
 * Card definition whose asset info is loaded from a serialized ResourceID on first access and then
 * cached in m_asset_info.
 */
using System;
using UnityEngine;

[Serializable]
public class CardDefinitionInternal : CardDefinitionBase {
    [SerializeField]
    private ResourceID m_resource_id_asset_info;

    public override CardAssetInfo AssetInfo {
        get {
            if (this.m_asset_info == null) {
                this.m_asset_info = ResourceManager.load<CardAssetInfo>(this.m_resource_id_asset_info);
            }
            return this.m_asset_info;
        }
    }
}
