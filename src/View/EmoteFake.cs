//! Dummy emote used for testing.
public class EmoteFake : EmoteBase
{
	/// <summary>
	/// The ID is stored exactly as given. get_emote never finds these, because it only routes IDs
	/// starting with "i_" or "t_".
	/// </summary>
	public EmoteFake(string id)
	{
		m_id = id;
	}

	public override string IdPrefix { get { return "TEST_"; } }
	public override PlaySoundData[] PlaySoundData { get { return null; } }
}
