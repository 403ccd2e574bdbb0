/*
 * Reply type paired with the test request; it ignores the JSON.
 */
using UnityEngine;
using MinimalJson;

namespace WebProtocol.ToClient
{
	public class Test : Response 
	{
		public Test()
		{

		}

		public override void ProcessResponse(JsonObject response)
		{

		}
	}
}
