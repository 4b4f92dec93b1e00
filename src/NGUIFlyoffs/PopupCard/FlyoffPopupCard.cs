// instantiating one of these will be grouped with other popup card resource flyoffs
public class FlyoffPopupCard : FlyoffPlayerResource {}
