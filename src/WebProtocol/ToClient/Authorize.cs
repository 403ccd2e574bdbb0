/*
 * Response that takes the auth cookie from a reply's headers and stores it in the shared Cookie
 * store, whose contents the manager sends as headers on later requests.
 */
using UnityEngine;

namespace WebProtocol.ToClient
{
    public class Authorize : Response
    {
        private const string _cookieWWWResponseHeaderKey = "SET-COOKIE";
        private const string _cookieIdentifier = "auth";

        public string test = string.Empty;

        public Authorize()
        {

        }

        public override void ProcessWWW(WWW www)
        {
            try
            {
                // auth 쿠키 키 제거
                Cookie.GetSharedInstance().ClearCookie();

                char[] pivot = { ';' };

                // A reply without this exact header key throws, is logged below, and leaves the
                // store as ClearCookie left it.
                if (!www.responseHeaders.ContainsKey(_cookieWWWResponseHeaderKey))
                {
                    throw new UnityException("don't recevied cookie");
                }

                string[] cookieList = www.responseHeaders[_cookieWWWResponseHeaderKey].Split(pivot);
                foreach (string entry in cookieList)
                {
                    if (string.IsNullOrEmpty(entry))
                    {
                        continue;
                    }

                    // Matches an entry whose first four characters, lower-cased, are "auth";
                    // shorter entries are skipped, and no whitespace is trimmed, so text after a
                    // "; " separator begins with a space.
                    if (entry.Length >= 4 && entry.Substring(0, 4).ToLower().Equals(_cookieIdentifier))
                    {
                        // The whole entry is stored. The loop stops at the first match.
                        Cookie.GetSharedInstance().SetCookie(entry);
                        break;
                    }
                }
            }
            catch (UnityException e)
            {
                Debug.LogError(e.Message);
            }
        }
    }
}
