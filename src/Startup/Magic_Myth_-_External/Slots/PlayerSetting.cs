/// <summary>
/// Setting key with a mutable value; IsDirty starts false on creation.
/// </summary>
public class PlayerSetting
{
	public PlayerSetting(string key, object value)
	{
		Key = key;
		Value = value;
		IsDirty = false;
	}

	public bool IsDirty { get; set; }
	public string Key { get; private set; }
	public object Value { get; set; }
}
