// Stand-in for Facepunch.Steamworks and the Steam service behind it: lobbies live in this process,
// and other users act through Join, Leave, Chat, Invite and AcceptInvite.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks;

public struct SteamId
{
    public ulong Value;
    public static implicit operator ulong(SteamId id) => id.Value;
    public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
    public override string ToString() => Value.ToString();
}

public struct Friend
{
    public SteamId Id;
    public Friend(SteamId id) => Id = id;
    public string Name => SteamClient.names[Id];
}

public enum Result { None, OK }

public static class SteamClient
{
    internal static readonly Dictionary<ulong, string> names = new();
    public static string Name = "Player";
    public static SteamId SteamId => User(Name);
    // The id of the user with that name, made on first use.
    public static SteamId User(string name)
    {
        foreach (var pair in names) if (pair.Value == name) return pair.Key;
        ulong id = 76561198000000000UL + (ulong)names.Count;
        names[id] = name;
        return id;
    }
}

public static class SteamMatchmaking
{
    public static event Action<Result, Lobby> OnLobbyCreated;
    public static event Action<Lobby> OnLobbyEntered;
    public static event Action<Lobby, Friend> OnLobbyMemberJoined;
    public static event Action<Lobby, Friend> OnLobbyMemberLeave;
    public static event Action<Friend, Lobby> OnLobbyInvite;
    public static event Action<Lobby, Friend, string> OnChatMessage;

    static Lobby Open(SteamId owner, int maxMembers) =>
        new Lobby(new LobbyState { Owner = owner, MaxMembers = maxMembers, Members = { owner } });
    static bool LocalIn(LobbyState state) => state?.Members.Contains(SteamClient.SteamId) == true;

    public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 250)
    {
        var lobby = Open(SteamClient.SteamId, maxMembers);
        OnLobbyCreated?.Invoke(Result.OK, lobby);
        OnLobbyEntered?.Invoke(lobby);
        return Task.FromResult<Lobby?>(lobby);
    }

    // A lobby that is full or not joinable refuses the join, with no event.
    public static void Join(Lobby lobby, SteamId user)
    {
        var state = lobby.State;
        if (state == null || !state.Joinable || state.Members.Count >= state.MaxMembers || state.Members.Contains(user)) return;
        state.Members.Add(user);
        if (user == SteamClient.SteamId) OnLobbyEntered?.Invoke(lobby);
        else if (LocalIn(state)) OnLobbyMemberJoined?.Invoke(lobby, new Friend(user));
    }

    public static void Leave(Lobby lobby, SteamId user)
    {
        if (lobby.State?.Members.Remove(user) == true && LocalIn(lobby.State)) OnLobbyMemberLeave?.Invoke(lobby, new Friend(user));
    }

    public static void Chat(Lobby lobby, SteamId user, string text)
    {
        if (LocalIn(lobby.State) && lobby.State.Members.Contains(user)) OnChatMessage?.Invoke(lobby, new Friend(user), text);
    }

    // A friend opens a joinable lobby of their own and invites the local user to it.
    public static Lobby Invite(SteamId friend, int maxMembers)
    {
        var lobby = Open(friend, maxMembers);
        lobby.State.Joinable = true;
        OnLobbyInvite?.Invoke(new Friend(friend), lobby);
        return lobby;
    }
}

public static class SteamFriends
{
    public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;
    // The local user accepts a friend's invite in the Steam overlay.
    public static void AcceptInvite(Lobby lobby, SteamId friend) => OnGameLobbyJoinRequested?.Invoke(lobby, friend);
}
