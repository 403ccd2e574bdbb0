// Stand-in for Unity's social API (UnityEngine.SocialPlatforms and the UnityEngine.Social class):
// the local user is not signed in, and sign-in and achievement reports answer false.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                LaterFrame.Run(() => callback(false));
            }
        }

        private static readonly ILocalUser _localUser = new LocalUser();

        public static ILocalUser localUser { get { return _localUser; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            LaterFrame.Run(() => callback(false));
        }
    }
}
