using System;
using System.IO;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using Xunit;

// The engine and Steam stand-ins are static: tests run one at a time, each in a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests : IDisposable
{
    readonly StringWriter errors = new StringWriter();

    public GameTests()
    {
        SteamClient.Name = "Kim";
        Console.SetError(errors);
    }

    public void Dispose() => Application.Quit();

    // The scene of the example, with its first frame run.
    static (Scene, dynamic) Play(Type managerType)
    {
        var scene = Scene.Build(managerType);
        Application.RunFrame();
        return (scene, scene.Manager);
    }

    [Theory, InlineData(typeof(SteamCallbacksManager)), InlineData(typeof(SteamCallBacksManager))]
    public void HostingRunsTheHostInAFriendsOnlyJoinableLobbyOfFive(Type managerType)
    {
        var (scene, manager) = Play(managerType);
        manager.StartHost();
        LobbyState lobby = ((Lobby?)manager.CurrentLobby).Value.State;
        Assert.True(scene.Network.IsHost);
        Assert.Equal(new[] { SteamClient.SteamId }, lobby.Members);
        Assert.Equal(5, lobby.MaxMembers);
        Assert.Equal("Random Cool Lobby", lobby.Data["name"]);
        Assert.True(lobby.FriendsOnly && lobby.Joinable);
        Assert.Equal("", errors.ToString());
    }
}
