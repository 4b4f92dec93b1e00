/// <summary>
/// What made a card widget expand or shrink.
/// </summary>
public enum CardExpandSource
{
	Invalid = -1,
	CardPlay = 0,
	LongPressCard = 1,
	LongPressUnit = 2
}
