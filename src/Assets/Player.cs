/*
 * Holds the launcher's saved state (version, pending-update flag, install path) and starts the
 * launcher. When no save file exists at the fixed path, Start first writes defaults (version
 * 0.0.1, no pending update) and then calls AfterStart. LoadPlayer copies the three fields back
 * from SaveSystem's data.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    private Launcher _launcher;
    public GameObject Target;
    public string Version_Launcher;
    public bool New_Launcher;
    public string Initial_Path;

    void Start()
    {
        _launcher = Target.GetComponent<Launcher>();

        if (!File.Exists("C:/Users/Public/VelraRix/player.rzz"))
        {
            Version_Launcher = "0.0.1";
            New_Launcher = false;
            SavePlayer();
            _launcher.AfterStart();
        }
        else
        {
            _launcher.AfterStart();
        }
    }

    public void SavePlayer()
    {
        SaveSystem.SavePlayer(this);
    }

    public void LoadPlayer()
    {
        PlayerData data = SaveSystem.LoadPlayer();
        Version_Launcher = data.Version_Launcher;
        New_Launcher = data.New_Launcher;
        Initial_Path = data.Initial_Path;
    }
}
