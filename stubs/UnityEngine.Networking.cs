// Stand-in for UnityEngine.Networking, which PopupController.cs imports and calls nothing of:
// the namespace exists; the game's requests go through UnityEngine.WWW.
namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}
