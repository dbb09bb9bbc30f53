/*
 * Runs the same lobby and Netcode flow as the other callbacks manager, but Steam callbacks are
 * subscribed once in Start and removed only in OnDestroy, so they stay active while the object is
 * disabled. The transport is also fetched in Start, so StartClient relies on Start having run.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Netcode;
using Steamworks;
using Steamworks.Data;
using Netcode.Transports.Facepunch;

public class SteamCallbacksManager : MonoBehaviour
{
    [SerializeField] private GameObject _messagesContainer;
    public static SteamCallbacksManager Instance { get; private set; }
    public Lobby? CurrentLobby { get; private set; }
    /// <summary>
    /// Starts empty with an initial capacity of 100 entries.
    /// </summary>
    public List<Lobby> Lobbies { get; private set; } = new List<Lobby>(100);

    FacepunchTransport transport;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            // A duplicate destroys its whole GameObject and returns before DontDestroyOnLoad, so
            // only the first instance persists.
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
    }

    private void Start()
    {

        transport = NetworkManager.Singleton.GetComponent<FacepunchTransport>();
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;

    }


    private void OnDestroy()
    {
        SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
        SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequested;
        if (NetworkManager.Singleton == null) return;

    }

    public async void StartHost()
    {
        CurrentLobby = await SteamMatchmaking.CreateLobbyAsync(5);
    }
    public void StartClient(Lobby lobby, SteamId id)
    {
        // This must come before Join, because OnLobbyEntered starts the Netcode client toward this
        // SteamId.
        transport.targetSteamId = id;
        lobby.Join();
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }


    public void Disconnect()
    {
        CurrentLobby?.Leave();

        if (NetworkManager.Singleton == null) return;

        // Passing false keeps pending messages instead of discarding them during shutdown.
        NetworkManager.Singleton.Shutdown(false);
    }
    private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id)
    {
        StartClient(lobby, id);
    }
    private void OnLobbyEntered(Lobby lobby)
    {
        // The host enters its own lobby too and is already running, so only joining clients start
        // here.
        if (NetworkManager.Singleton.IsHost) return;
        NetworkManager.Singleton.StartClient();
        CurrentLobby = lobby;

    }
    private void OnLobbyCreated(Result result, Lobby lobby)
    {



        if (result != Result.OK)
        {
            Debug.LogError($"Lobby couldn't be created!, {result}", this);
            return;
        }

        // Hosting starts only after Steam confirms the lobby, and then the lobby is made
        // friends-only, named and opened for joining.
        NetworkManager.Singleton.StartHost();
        lobby.SetFriendsOnly();
        lobby.SetData("name", "Random Cool Lobby");
        lobby.SetJoinable(true);



    }
}
