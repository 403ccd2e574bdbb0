/*
 * Base request whose defaults give an empty body, no response object and an empty URL;
 * isReceivedCookie decides whether the manager hands the raw WWW to the response.
 */
using MinimalJson;

namespace WebProtocol
{
    public class Request
    {
        public bool isReceivedCookie = true;
        public int api_version = 1;

        public Request()
        {

        }

        public virtual JsonObject GetRequestData()
        {
            JsonObject data = new JsonObject();
            return data;
        }

        public virtual Response GetResponseInstance()
        {
            return null;
        }

        public virtual string GetURL()
        {
            return string.Empty;
        }
    }
}
