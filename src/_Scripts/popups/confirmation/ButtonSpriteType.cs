/// <summary>
/// The colours of a confirmation popup's buttons (see PopupConfirmation.get_sprite_name).
/// </summary>
public enum ButtonSpriteType
{
	Green = 0,
	Red = 1,
	Yellow = 2
}
