/*
 * Friendly battle replay message: after base population, the message text is decoded as JSON and
 * turned into a `BattleInfo` held in `Data`.
 */
using System.Collections;
using System.Collections.Generic;

public class ChatMessageBattleFriendly : ChatMessageBase
{
	public BattleInfo Data {get; private set;}

	public ChatMessageBattleFriendly()
	{
	}

	public override void populate(IDictionary data)
	{
		base.populate(data);

		IDictionary json_data = JSONUtility.decode_json(Message, false) as IDictionary;
		Data = BattleInfo.create(json_data, true);
	}
}
