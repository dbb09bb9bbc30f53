// Stand-in for Facepunch.Steamworks' lobby handle, and the state that Steam keeps for each lobby.
using System.Collections.Generic;

namespace Steamworks.Data;

public class LobbyState
{
    public SteamId Owner;
    public int MaxMembers;
    public List<SteamId> Members = new();
    public Dictionary<string, string> Data = new();
    public bool FriendsOnly, Joinable;
}

// A handle on a lobby of the service; default(Lobby) is a lobby nobody is in.
public struct Lobby
{
    public readonly LobbyState State;
    internal Lobby(LobbyState state) => State = state;
    public void Join() => SteamMatchmaking.Join(this, SteamClient.SteamId);
    public void Leave() => SteamMatchmaking.Leave(this, SteamClient.SteamId);
    public void SetFriendsOnly() => State.FriendsOnly = true;
    public void SetData(string key, string value) => State.Data[key] = value;
    public void SetJoinable(bool joinable) => State.Joinable = joinable;
    public void SendChatString(string text) => SteamMatchmaking.Chat(this, SteamClient.SteamId, text);
}
