// instantiating one of these will be grouped with others popup card resource flyoffs
public class FlyoffPopupCardLootDrop : FlyoffPlayerResource {}
