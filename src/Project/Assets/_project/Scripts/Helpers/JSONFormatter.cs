using System.Globalization;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Pretty-prints JSON text: one member or element a line, indented by depth.
/// </summary>
public static class JSONFormatter
{
	private const int INDENTATION = 4;

	/// <summary>The JSON text laid out with line breaks and indentation; null when the text is not JSON.</summary>
	public static string format(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}

		try
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Decimal;
				writer.Formatting = Formatting.Indented;
				writer.Indentation = INDENTATION;

				if (!reader.Read())
				{
					return null;
				}

				writer.WriteToken(reader);
				if (reader.Read())
				{
					return null;
				}
			}
			return text.ToString();
		}
		catch (JsonException)
		{
			return null;
		}
	}
}
