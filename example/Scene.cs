// The engine's part: the scene as the Unity editor would hold it, and the local player that Netcode
// spawns once the session runs.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using Netcode.Transports.Facepunch;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class Scene
{
    /// <summary>
    /// The chat is given these two colours, so callers tell system lines from player lines by
    /// comparing against SystemColor.
    /// </summary>
    public static readonly Color32 SystemColor = new Color32(255, 210, 0, 255), PlayerColor = new Color32(255, 255, 255, 255);
    public NetworkManager Network;
    public FacepunchTransport Transport;
    public MonoBehaviour Manager;
    public TMP_InputField Field;
    public Transform Camera, Lines;

    // Fills a [SerializeField] as the editor does.
    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);

    /// <summary>
    /// Each AddComponent of a script runs its Awake and OnEnable at once, so the chat's fields are
    /// filled only after those have run. They are in place by the first frame's Start. The
    /// manager's type is a parameter so that either manager class can be built.
    /// </summary>
    public static Scene Build(System.Type manager)
    {
        var scene = new Scene();
        var network = new GameObject();
        scene.Network = network.AddComponent<NetworkManager>();
        scene.Transport = network.AddComponent<FacepunchTransport>();
        scene.Manager = (MonoBehaviour)new GameObject().AddComponent(manager);
        scene.Camera = new GameObject { tag = "MainCamera" }.transform;
        scene.Lines = new GameObject().transform;
        scene.Field = new GameObject().AddComponent<TMP_InputField>();
        var prefab = new GameObject();
        // Given to the chat as its message prefab, and ChatLines reads the TextMeshProUGUI from
        // each line under Lines.
        prefab.AddComponent<TextMeshProUGUI>();
        var chat = new GameObject().AddComponent<ChatManager>();
        Set(chat, "_messagesContainer", scene.Lines.gameObject);
        Set(chat, "_messageInputField", scene.Field);
        Set(chat, "_systemTextcolor", SystemColor);
        Set(chat, "_playerTextcolor", PlayerColor);
        Set(chat, "_messagePrefab", prefab);
        return scene;
    }

    /// <summary>
    /// The CharacterController is added first so that it is present when the script wakes. The
    /// camera field is filled after Awake, before the first frame's Start.
    /// </summary>
    public PlayerScript SpawnPlayer()
    {
        var player = new GameObject();
        player.AddComponent<CharacterController>();
        var script = player.AddComponent<PlayerScript>();
        Set(script, "myCamera", player.AddComponent<CinemachineFreeLook>());
        return script;
    }

    /// <summary>
    /// Reads the lines in the order they sit under Lines. A child without a text component gives
    /// null.
    /// </summary>
    public List<TextMeshProUGUI> ChatLines() =>
        Enumerable.Range(0, Lines.childCount).Select(i => Lines.GetChild(i).GetComponent<TextMeshProUGUI>()).ToList();
}
