// instantiating one of these will be grouped with other popup xp resource flyoffs
public class FlyoffPopupXP00 : FlyoffPlayerResource {}
