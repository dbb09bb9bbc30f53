using System;
using System.IO;
using System.Linq;
using Cinemachine;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The engine and Steam stand-ins are static: tests run one at a time, each in a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests : IDisposable
{
    /// <summary>
    /// Capture the console so tests can read the managers' Log output and check that no LogError
    /// was written.
    /// </summary>
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();

    public GameTests()
    {
        // A fixed local name keeps the SteamId and the "Kim:" chat prefix predictable. The name
        // table is static, so each name keeps its id across tests.
        SteamClient.Name = "Kim";
        Console.SetOut(output);
        Console.SetError(errors);
    }

    /// <summary>
    /// Quit destroys every object and clears the input, so no key or axis leaks into the next test.
    /// </summary>
    public void Dispose() => Application.Quit();

    public static TheoryData<Type> Managers => new TheoryData<Type> { typeof(SteamCallbacksManager), typeof(SteamCallBacksManager) };

    // The scene of the example, with its first frame run.
    static (Scene, dynamic) Play(Type managerType)
    {
        var scene = Scene.Build(managerType);
        // The first frame runs every script's Start before the test acts, as in Program.
        Application.RunFrame();
        return (scene, scene.Manager);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Application.RunFrame();
    }

    [Theory, MemberData(nameof(Managers))]
    public void HostingRunsTheHostInAFriendsOnlyJoinableLobbyOfFive(Type managerType)
    {
        var (scene, manager) = Play(managerType);
        manager.StartHost();
        LobbyState lobby = ((Lobby)manager.CurrentLobby).State;
        Assert.True(scene.Network.IsHost);
        Assert.Equal(new[] { SteamClient.SteamId }, lobby.Members);
        Assert.Equal(5, lobby.MaxMembers);
        Assert.Equal("Random Cool Lobby", lobby.Data["name"]);
        Assert.True(lobby.FriendsOnly && lobby.Joinable);
        Assert.Equal("", errors.ToString());
    }

    [Theory, MemberData(nameof(Managers))]
    public void AnAcceptedInviteJoinsTheFriendsLobbyAsClient(Type managerType)
    {
        var (scene, manager) = Play(managerType);
        var bob = SteamClient.User("Bob");
        var invite = SteamMatchmaking.Invite(bob, 5);
        // Invite opens a joinable lobby of five owned by Bob. Accepting raises the join request,
        // which the manager answers by joining as client and targeting Bob's id in the transport.
        SteamFriends.AcceptInvite(invite, bob);
        Assert.Equal(bob.Value, scene.Transport.targetSteamId);
        Assert.Contains(SteamClient.SteamId, invite.State.Members);
        Assert.True(scene.Network.IsClient && !scene.Network.IsHost);
        Assert.Equal(invite, (Lobby)manager.CurrentLobby);
        if (managerType == typeof(SteamCallBacksManager)) Assert.Contains($"Joining room hosted by {bob}", output.ToString());
    }

    [Theory, MemberData(nameof(Managers))]
    public void QuitLeavesTheLobbyAndShutsNetcodeDown(Type managerType)
    {
        var (scene, manager) = Play(managerType);
        manager.StartHost();
        LobbyState lobby = ((Lobby)manager.CurrentLobby).State;
        // The host was the lobby's only member, so an empty list shows the local user left.
        Application.Quit();
        Assert.Empty(lobby.Members);
        Assert.False(scene.Network.IsClient);
    }

    [Theory, MemberData(nameof(Managers))]
    public void ASecondManagerDestroysItselfAndHandlesNoCallbacks(Type managerType)
    {
        var (scene, manager) = Play(managerType);
        // The second manager is added after the first has started. A frame and a hosting later, it
        // must be destroyed, and Instance must still be the first manager.
        var copy = new GameObject().AddComponent(managerType);
        Application.RunFrame();
        manager.StartHost();
        // The copy is typed Component, so == uses Object's operator, which counts a destroyed
        // object as null.
        Assert.True(copy == null);
        Assert.Same(scene.Manager, managerType.GetProperty("Instance").GetValue(null));
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void LobbyEventsShowInTheSystemColour()
    {
        var (scene, manager) = Play(typeof(SteamCallbacksManager));
        manager.StartHost();
        var (alice, bob) = (SteamClient.User("Alice"), SteamClient.User("Bob"));
        SteamMatchmaking.Join(manager.CurrentLobby, alice);
        SteamMatchmaking.Leave(manager.CurrentLobby, alice);
        SteamFriends.AcceptInvite(SteamMatchmaking.Invite(bob, 5), bob);
        // Hosting gives the first two lines, Alice's join and leave the next two, and Bob's invite
        // the last three, ending with the join of his lobby.
        Assert.Equal(new[] { "Lobby has been created", "You joined the lobby", "Alice joined the lobby", "Alice Left the lobby",
            "Bob invited you to their lobby", $"{bob} is trying to connect to the lobby", "You joined the lobby" },
            scene.ChatLines().Select(line => line.text));
        Assert.All(scene.ChatLines(), line => Assert.Equal(Scene.SystemColor, line.color));
    }

    [Fact]
    public void EnterOpensTheChatFieldAndSendsItsTextToTheLobby()
    {
        var (scene, manager) = Play(typeof(SteamCallbacksManager));
        manager.StartHost();
        var field = scene.Field.gameObject;
        // Each press is followed by a frame, since a press counts only in the frame after it.
        void Enter()
        {
            Input.Press(KeyCode.Return);
            Application.RunFrame();
        }
        Enter();
        Assert.True(field.activeSelf);
        Assert.Same(field, EventSystem.current.currentSelectedGameObject);
        scene.Field.text = "hello";
        Enter();
        Assert.False(field.activeSelf);
        Assert.Null(EventSystem.current.currentSelectedGameObject);
        Assert.Equal("", scene.Field.text);
        // With the field empty, opening and closing it sends nothing, so the line after the two
        // hosting lines is still "Kim: hello".
        Enter();
        Enter();
        Assert.False(field.activeSelf);
        var alice = SteamClient.User("Alice");
        SteamMatchmaking.Join(manager.CurrentLobby, alice);
        SteamMatchmaking.Chat(manager.CurrentLobby, alice, "hi");
        var lines = scene.ChatLines().Skip(2).ToList();
        Assert.Equal(new[] { "Kim: hello", "Alice joined the lobby", "Alice: hi" }, lines.Select(line => line.text));
        Assert.Equal(new[] { Scene.PlayerColor, Scene.SystemColor, Scene.PlayerColor }, lines.Select(line => line.color));
    }

    [Fact]
    public void TheOwnedPlayerMovesRelativeToTheCameraAndKeepsItsFacing()
    {
        var (scene, manager) = Play(typeof(SteamCallbacksManager));
        // Spawned before the session runs, this player is not its owner and must stay still.
        var early = scene.SpawnPlayer().transform;
        // With the camera at yaw 90, forward input points along +x, which is what the position
        // check expects.
        scene.Camera.rotation = Quaternion.Euler(0, 90, 0);
        Input.Hold("Vertical", 1);
        Frames(10);
        Assert.Equal(default(Vector3), early.position);
        manager.StartHost();
        var player = scene.SpawnPlayer();
        Frames(30);
        var at = player.transform.position;
        Assert.True(at.x > 3 && Math.Abs(at.z) < 1 && at.y == 0, $"{at}");
        Assert.Equal(90, player.transform.eulerAngles.y, 0.5);
        Assert.Equal(100, player.GetComponent<CinemachineFreeLook>().Priority);
        // Right of a camera at yaw 90 is -z, so the player turns to face 180. With no input,
        // turning the camera back to 0 must leave that facing.
        Input.Hold("Horizontal", 1);
        Input.Hold("Vertical", 0);
        Frames(30);
        Input.Hold("Horizontal", 0);
        scene.Camera.rotation = Quaternion.Euler(0, 0, 0);
        Frames(10);
        Assert.Equal(180, player.transform.eulerAngles.y, 0.5);
    }

    [Fact]
    public void APlayerInTheAirFallsToTheFloorAndMovesOnlyOnceLanded()
    {
        var (scene, manager) = Play(typeof(SteamCallbacksManager));
        manager.StartHost();
        var player = scene.SpawnPlayer().transform;
        player.position = new Vector3(0, 2, 0);
        Input.Hold("Vertical", 1);
        // The loop is capped at 100 frames. While the player falls, z stays 0 even though Vertical
        // is held.
        for (int i = 0; i < 100 && player.position.y > 0; i++)
        {
            Assert.Equal(0, player.position.z);
            Application.RunFrame();
        }
        // Five more frames on the floor give the held input time to move the player forward.
        Frames(5);
        Assert.Equal(0, player.position.y);
        Assert.True(player.position.z > 0);
    }
}
