/*
 * Authorization request whose JSON body carries a caller-set unique id plus the device's operating
 * system, model and name, and whose reply is handled by ToClient.Authorize.
 */
using UnityEngine;
using MinimalJson;
using WebProtocol;
using WebProtocol.ToClient;

namespace WebProtocol.ToServer
{
	public class Authorize : Request
	{
		//------------------------------------------
		// Fields
		//------------------------------------------
		public string unique_id = System.String.Empty;

		// Constructor
		public Authorize() : base()
		{
		}

		public override JsonObject GetRequestData()
		{
			JsonObject body = new JsonObject();
			// Set unique_id before this runs; otherwise an empty string, not null, is sent.
			body.add("unique_id", this.unique_id);
			body.add("os", SystemInfo.operatingSystem);
			body.add("device_model", SystemInfo.deviceModel);
			body.add("device_name", SystemInfo.deviceName);

			return body;
		}

		public override Response GetResponseInstance()
		{
			return new WebProtocol.ToClient.Authorize();
		}
	}
}
