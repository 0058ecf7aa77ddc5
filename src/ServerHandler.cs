/*
 * Uploads player data as JSON under the account name.
 */
using System;
using System.Text.Json;
using UnityEngine;

public class ServerHandler : MonoBehaviour
{
    public string userId = Environment.UserName;

    public void SaveUserData(PlayerData data)
    {
        // IncludeFields is needed because PlayerData has only fields, which System.Text.Json skips
        // by default.
        GameServer.Save(userId, JsonSerializer.Serialize(data, new JsonSerializerOptions { IncludeFields = true }));
    }
}
