// Stand-in for Netcode for GameObjects and its Facepunch transport. No network runs: the session is
// this process alone, so every networked object is the local player's.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        void Awake() => Singleton = this;
        public void StartHost() => Begin(true);
        public void StartClient() => Begin(false);
        // As in Netcode, a session that runs cannot be started again.
        void Begin(bool host)
        {
            if (IsClient) Debug.LogError("Cannot start a session while one is running");
            else (IsHost, IsClient) = (host, true);
        }
        public void Shutdown(bool discardMessageQueue = false) => IsHost = IsClient = false;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner => NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient;
    }
}

namespace Netcode.Transports.Facepunch
{
    public class FacepunchTransport : MonoBehaviour
    {
        public ulong targetSteamId;
    }
}
