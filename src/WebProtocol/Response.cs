/*
 * Base for server replies: it holds a status code and message, and subclasses override the empty
 * hooks to read parsed JSON or the raw WWW result.
 */
using UnityEngine;
using MinimalJson;

namespace WebProtocol
{
	public class Response
	{
		//--------------------------------
		// Fields
		//--------------------------------
		public int code;
		public string message = System.String.Empty;

		public Response()
		{

		}

		public virtual void ProcessResponse(JsonObject response)
		{
			// override this
		}

		public virtual void ProcessWWW(WWW www)
		{
			// override this
		}
	}
}
