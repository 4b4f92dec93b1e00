/*
 * Common shape of one parsed pack content entry: its type, setup from data, and an optional
 * resource change.
 */
using System.Collections.Generic;

public abstract class PackContentBase
{
	public abstract PackContentType ContentType
	{
		get;
	}

	public abstract bool get_change_data(out PlayerResourceChangeData change_data);

	public abstract void setup(PackContentType content_type, Dictionary<string, object> data);
}
