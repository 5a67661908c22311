/*
 * A serializable copy of the Player's three saved fields, taken at construction, for SaveSystem's
 * binary format.
 */
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public string Version_Launcher;
    public bool New_Launcher;
    public string Initial_Path;

    public PlayerData(Player player)
    {
        Version_Launcher = player.Version_Launcher;
        New_Launcher = player.New_Launcher;
        Initial_Path = player.Initial_Path;
    }
}
