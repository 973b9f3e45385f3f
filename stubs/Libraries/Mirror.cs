// Stand-in for Mirror: whether this game is the host, and who owns a networked object. The code that
// plays the host sets each value.
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; set; }
        public bool isOwned { get; set; }
    }
}
