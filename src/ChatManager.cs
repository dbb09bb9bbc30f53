/*
 * Shows a chat log for a Steam lobby by turning Steam matchmaking and friends callbacks into
 * colored text lines, each a clone of a text prefab placed under a container. Joins, leaves,
 * invites, join requests and lobby creation go through SendSystemMessage, and lobby chat goes
 * through SendPlayerMessage. Update polls the Return key, which alternates between opening the
 * input field and sending its text to the lobby stored by OnLobbyEntered, so sending relies on
 * that callback having run first.
 */
using TMPro;
using UnityEngine;
using Unity.Netcode;
using Steamworks;
using Steamworks.Data;
using UnityEngine.EventSystems;

public class ChatManager : MonoBehaviour
{
    [SerializeField] private GameObject _messagesContainer;    
    [SerializeField] private TMP_InputField _messageInputField;
    [SerializeField] private Color32 _systemTextcolor;
    [SerializeField] private Color32 _playerTextcolor;
    [SerializeField] GameObject _messagePrefab;
    Netcode.Transports.Facepunch.FacepunchTransport transport;
    private Lobby currentLobby;


    /// <summary>
    /// Each subscription here has a matching removal in OnDisable, so a disabled or destroyed chat
    /// stops receiving Steam callbacks.
    /// </summary>
    private void OnEnable()
    {
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;
        SteamMatchmaking.OnLobbyInvite += OnLobbyInvite;
        SteamMatchmaking.OnChatMessage += OnGameMessageReceived;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;
    }
    private void OnDisable()
    {
        SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
        SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
        SteamMatchmaking.OnLobbyInvite -= OnLobbyInvite;
        SteamMatchmaking.OnChatMessage -= OnGameMessageReceived;
        SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequested;
    }

    private void Start()
    {
        transport = NetworkManager.Singleton.GetComponent<Netcode.Transports.Facepunch.FacepunchTransport>();
        // Blanks the prefab's text so clones start empty before SendSystemMessage or
        // SendPlayerMessage fill them.
        _messagePrefab.GetComponent<TextMeshProUGUI>().text = ""; 
        // The input stays hidden until the first Return press opens it.
        _messageInputField.gameObject.SetActive(false);
    }

    private void SendSystemMessage(string msg)
    {
        GameObject newMessage = Instantiate(_messagePrefab, _messagesContainer.transform);
        newMessage.GetComponent<TextMeshProUGUI>().text = msg;
        newMessage.GetComponent<TextMeshProUGUI>().color = _systemTextcolor;
    }
    private void SendPlayerMessage(string msg, Friend friend)
    {
        GameObject newMessage = Instantiate(_messagePrefab, _messagesContainer.transform);
        // The sender's Steam name prefixes the line, so a friend named P1 sending hi shows as "P1:
        // hi".
        newMessage.GetComponent<TextMeshProUGUI>().text = friend.Name + ": " + msg;
        newMessage.GetComponent<TextMeshProUGUI>().color = _playerTextcolor;
    }
    private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id)
    {
        SendSystemMessage(id + " is trying to connect to the lobby");
    }
    private void OnGameMessageReceived(Lobby lobby, Friend friend, string msg)
    {
        SendPlayerMessage(msg, friend);
    }
    private void OnLobbyInvite(Friend friend, Lobby lobby)
    {
        SendSystemMessage(friend.Name + " invited you to their lobby");
    }
    private void OnLobbyMemberLeave(Lobby lobby, Friend friend)
    {
        SendSystemMessage(friend.Name + " Left the lobby");
    }
    private void OnLobbyMemberJoined(Lobby lobby, Friend friend)
    {
        SendSystemMessage(friend.Name + " joined the lobby");
    }
    private void OnLobbyEntered(Lobby lobby)
    {
        // ToggleChatMessages sends chat to the lobby stored here.
        currentLobby = lobby;
        SendSystemMessage("You joined the lobby");
    }
    private void OnLobbyCreated(Result result, Lobby lobby)
    {
        // A failed creation shows no system line.
        if (result != Result.OK)
        {
            return;
        }
        SendSystemMessage("Lobby has been created");
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            ToggleChatMessages();
        }
    }
    private void ToggleChatMessages()
    {
        if (_messageInputField.gameObject.activeSelf)
        {
            // Empty input only closes the field without sending, but whitespace-only text still
            // counts as a message.
            if(_messageInputField.text != null && !_messageInputField.text.Equals(""))
            {
                currentLobby.SendChatString(_messageInputField.text);
                _messageInputField.text = "";
            }            
            _messageInputField.gameObject.SetActive(false);
            // Clearing the selection takes keyboard focus off the hidden field, so typed keys stop
            // going into it.
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }
        _messageInputField.gameObject.SetActive(true);        
        // Selecting the field gives it keyboard focus so typing can start at once.
        EventSystem.current.SetSelectedGameObject(_messageInputField.gameObject);
    }
}
