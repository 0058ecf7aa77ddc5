// Stand-in for the game's server, in process: keeps what each player last sent.
using System.Collections.Generic;

public static class GameServer
{
    public static Dictionary<string, string> users = new Dictionary<string, string>();

    public static void Save(string userId, string data) => users[userId] = data;
}
