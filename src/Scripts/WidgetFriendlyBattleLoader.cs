/// <summary>
/// Creates the table row for one friendly battle. Data that is not FriendlyBattleData yields null;
/// otherwise FriendlyBattleManager chooses the resource, which is created under this loader's
/// transform, activated and then populated.
/// </summary>
public class WidgetFriendlyBattleLoader : WidgetTableLoader
{
    #region METHODS

    protected override WidgetTableScrollable create_widget_visual(ISortable data)
    {
        // check that type is valid
        FriendlyBattleData friendly_battle = data as FriendlyBattleData;
        if (friendly_battle == null)
        {
            return null;
        }

        // make the widget
        ResourceID unit_id = MonoBehaviourSingleton<FriendlyBattleManager>.Instance.get_resource_id(friendly_battle);
        WidgetFriendlyBattleBase widget = ResourceManager.create<WidgetFriendlyBattleBase>(unit_id, Transform);
        widget.gameObject.SetActive(true);
        widget.populate(friendly_battle);
        return widget;
    }

    #endregion
}
