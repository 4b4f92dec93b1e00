/*
 * Card widget that also exposes a player resource type set in the inspector.
 */
using UnityEngine;

public class WidgetCardCurrency : WidgetCardBase
{
    [SerializeField]
    PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;

    public PlayerResourceType PlayerResourceType { get { return m_player_resource_type; } }
}
