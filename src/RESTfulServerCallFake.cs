/*
 * Test double whose reply method feeds a hand-built response dictionary straight into the base
 * response processing, with no network.
 */
using System.Collections.Generic;
using UnityEngine;

public class RESTfulServerCallFake : RESTfulServerCallBase
{
	public RESTfulServerCallFake(RESTfulActionType action, Dictionary<string, object> additional_data = null) : base(action, additional_data)
	{
	}

	public void reply(Dictionary<string, object> response)
	{
		process_server_response(response);
	}
}
