// The start: plays the engine for the scripts. Each command from standard input runs as one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

// The first argument names the local user. SteamClient.SteamId is looked up from this name, so it
// has to be set before any lobby or chat event uses it.
if (args.Length > 0) SteamClient.Name = args[0];
var scene = Scene.Build(typeof(SteamCallbacksManager));
var manager = (SteamCallbacksManager)scene.Manager;
// The player stays null until the session runs, then holds the spawned player's transform. The
// invite and inviter keep the last "invites" so that "accept" can answer it.
Transform player = null;
Lobby invite = default;
SteamId inviter = default;
// Shown counts the chat lines already printed, and session holds the last printed summary, so each
// frame prints only what changed.
int shown = 0;
string session = "";

// Builds a one-line summary whose role is host when hosting, else client, else off. With no lobby,
// or a default one, State is null and only the role is shown.
string Session()
{
    string role = scene.Network.IsHost ? "host" : scene.Network.IsClient ? "client" : "off";
    var state = manager.CurrentLobby?.State;
    if (state == null) return $"session: {role}, no lobby";
    string Name(SteamId id) => new Friend(id).Name;
    return $"session: {role}, lobby of {Name(state.Owner)}, {state.Members.Count}/{state.MaxMembers} members " +
        $"({string.Join(", ", state.Members.Select(Name))}), name \"{state.Data.GetValueOrDefault("name")}\", " +
        $"{(state.FriendsOnly ? "friends-only" : "public")}, {(state.Joinable ? "joinable" : "not joinable")}";
}

void Report()
{
    // Skips the lines printed before and marks each new one as system or player by the colour the
    // chat gave it.
    foreach (var line in scene.ChatLines().Skip(shown)) Console.WriteLine($"[{(line.color.Equals(Scene.SystemColor) ? "system" : "player")}] {line.text}");
    shown = scene.Lines.childCount;
    if (Session() is var now && now != session) Console.WriteLine(session = now);
}

void Frame()
{
    // Position and yaw from before the frame, compared afterwards so that a player who did not
    // move prints nothing.
    var before = player == null ? default : (player.position, player.eulerAngles.y);
    Application.RunFrame();
    Report();
    if (player != null && !(player.position, player.eulerAngles.y).Equals(before))
        Console.WriteLine($"player: {player.position} facing {player.eulerAngles.y:F0}");
    // A host is a client too, so hosting also spawns the player here, after the frame in which the
    // session started. Its Start runs in the next frame.
    if (player == null && scene.Network.IsClient) player = scene.SpawnPlayer().transform;
}

// The scene runs its first frame before anything can be clicked.
Frame();
string input;
while ((input = Console.ReadLine()) != null && input.Trim() != "quit")
{
    // Splits only once, so "says Bob hello there" gives the command and "Bob hello there".
    var words = input.Trim().Split(' ', 2);
    string rest = words.Length > 1 ? words[1] : "";
    // With no lobby, the default handle has a null State, so joins, leaves and says change
    // nothing.
    var lobby = manager.CurrentLobby ?? default;
    int frames = 1;
    try
    {
        switch (words[0])
        {
            case "host": SteamCallbacksManager.Instance.StartHost(); break;
            // A press counts only for the next frame, since each frame clears the keys.
            case "enter": Input.Press(KeyCode.Return); break;
            case "type": if (scene.Field.gameObject.activeSelf) scene.Field.text = rest; break;
            case "move":
                var axes = rest.Split(' ');
                // Held axes stay in force over later frames until another move sets them.
                Input.Hold("Horizontal", float.Parse(axes[0]));
                Input.Hold("Vertical", float.Parse(axes[1]));
                break;
            case "camera": scene.Camera.rotation = Quaternion.Euler(0, float.Parse(rest), 0); break;
            // A count of 0 or less runs no frame at all.
            case "wait": frames = int.Parse(rest); break;
            case "joins": SteamMatchmaking.Join(lobby, SteamClient.User(rest)); break;
            case "leaves": SteamMatchmaking.Leave(lobby, SteamClient.User(rest)); break;
            case "says":
                var said = rest.Split(' ', 2);
                SteamMatchmaking.Chat(lobby, SteamClient.User(said[0]), said.Length > 1 ? said[1] : "");
                break;
            case "invites": invite = SteamMatchmaking.Invite(inviter = SteamClient.User(rest), 5); break;
            // Without an earlier invite this case does not match and falls through to the usage
            // message.
            case "accept" when invite.State != null: SteamFriends.AcceptInvite(invite, inviter); break;
            default: throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException or IndexOutOfRangeException)
    {
        Console.WriteLine("usage: host | enter | type TEXT | move H V | camera YAW | wait N | joins/leaves NAME | says NAME TEXT | invites NAME | accept | quit");
        continue;
    }
    for (int i = 0; i < frames; i++) Frame();
}
// Quitting sends OnApplicationQuit and destroys every object, and the last Report prints whatever
// that produced.
Application.Quit();
Report();
