/*
 * Manages one lobby and network session that persists across scene loads, and later copies destroy
 * themselves. StartHost creates a Steam lobby for up to five members, and the OnLobbyCreated
 * callback then starts Netcode as host and opens the lobby. A friend's join request points the
 * Facepunch transport at the host's SteamId and joins the lobby, after which OnLobbyEntered starts
 * Netcode as a client.
 */
using UnityEngine;
using Unity.Netcode;
using Steamworks;
using Steamworks.Data;
using Netcode.Transports.Facepunch;
using System;


public class SteamCallBacksManager : MonoBehaviour
{
    private FacepunchTransport transport;
    public static SteamCallBacksManager Instance { get; private set; }
    public Lobby? CurrentLobby { get; private set; }

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
    }
    private void OnEnable()
    {
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;      
    }
    private void OnDisable()
    {
        SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
        SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequested;
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }
    /// <summary>
    /// The awaited lobby is stored in CurrentLobby, while hosting itself starts from the
    /// OnLobbyCreated callback.
    /// </summary>
    public async void StartHost()
    {
        CurrentLobby = await SteamMatchmaking.CreateLobbyAsync(5);
    }
    public void StartClient(Lobby lobby,SteamId id )
    {
        if (transport == null) transport = NetworkManager.Singleton.GetComponent<FacepunchTransport>();
        // This must be set before the lobby is entered, because OnLobbyEntered starts the client,
        // which connects to this SteamId.
        transport.targetSteamId = id;
        Debug.Log($"Joining room hosted by {transport.targetSteamId}", this);
        lobby.Join();
    }

    public void Disconnect()
    {
        CurrentLobby?.Leave();
        // The lobby is left first, and this check covers a NetworkManager that no longer exists,
        // such as during quit.
        if (NetworkManager.Singleton == null) return;
        NetworkManager.Singleton.Shutdown();
    }
    private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id)
    {
        StartClient(lobby,id);
    }
    private void OnLobbyEntered(Lobby lobby)
    {
        // The host also receives this callback for its own lobby, so this check keeps it from
        // starting a client as well.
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

        NetworkManager.Singleton.StartHost();
        lobby.SetFriendsOnly();
        lobby.SetData("name", "Random Cool Lobby");
        lobby.SetJoinable(true);
    }
}
