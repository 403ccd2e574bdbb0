/*
 * Test request that adds no fields, keeps the base request data, and only names ToClient.Test as
 * its reply.
 */
using UnityEngine;
using MinimalJson;

using WebProtocol;
using WebProtocol.ToClient;

namespace WebProtocol.ToServer
{
	public class Test : Request
	{
		// Constructor
		public Test() : base()
		{

		}

		public override Response GetResponseInstance()
		{
			return new WebProtocol.ToClient.Test();
		}
	}
}
