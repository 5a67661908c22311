/*
 * Runs the launcher's self-update flow. Player.Start calls AfterStart, which reloads the saved
 * state. If the saved New_Launcher flag is set, the unpacked update in the temp folder is copied
 * into the saved install path, the flag is cleared and saved, a batch file is run and the app
 * quits. Otherwise the temp folder is removed, and a zipped version text is fetched and compared
 * with the saved version, which either shows the update prompt or enables the games button.
 * StartDownload fetches and unpacks the update archive, saves the install path and the new version
 * with the flag set, runs another batch file and quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;
using System.IO.Compression;

public class Launcher : MonoBehaviour
{
    [Header("Launcher")]
    public string Version_Url = "URL_DEL_FILE_VERSIONE";
    public string Download_Url = "URL_DEI_FILE_PROGRAMMA";
    public string Temp_Path = "URL_DEL_TEMP_FILES";
    [Header("EXTRA")]
    private Player _player;
    public GameObject Target;
    private string Latest_Version;
    public Slider Progress_Bar;
    public Text Kb;
    public GameObject New_Version;
    public Transform Loading;
    bool Start_Loading;
    public Text Launcher_Version;
    public GameObject Button_Games;

    #region EXTRA LINK
    [Header("Extra Link")]
    public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;
    #endregion

    void Start()
    {
        Resolution resolution = Screen.currentResolution;
        // Opens a window at half the display size, not fullscreen: for example, a 1920x1080
        // display gives a 960x540 window.
        Screen.SetResolution(resolution.width / 2, resolution.height / 2, false);

        _player = Target.GetComponent<Player>();
    }

    /// <summary>
    /// Player.Start calls this only after it has made sure a save file was written, so the
    /// LoadPlayer call in ControlVersion has data to read.
    /// </summary>
    public void AfterStart()
    {
        StartCoroutine(ControlVersion());
    }

    void Update()
    {
        if (Start_Loading == true)
        {
            // Turns the spinner one degree about z each frame, so its speed follows the frame
            // rate: at 60 fps it turns 60 degrees per second.
            Loading.transform.rotation *= Quaternion.Euler(0, 0, -1);
        }
    }

    IEnumerator ControlVersion()
    {
        yield return new WaitForSeconds(0.1f);
        _player.LoadPlayer();
        Launcher_Version.text = _player.Version_Launcher;
        // New_Launcher becomes true only in DownloadAndUpdate, just before the app quits, so this
        // branch runs on the first start after an update was downloaded.
        if (_player.New_Launcher == true)
        {
            if (!Directory.Exists(_player.Initial_Path))
            {
                Directory.CreateDirectory(_player.Initial_Path);
            }
            // This counts files in every subfolder and uses that count as the progress bar's
            // maximum.
            int Total_Files = Directory.GetFiles(Temp_Path + "/VelraRix-Test", "*.*", SearchOption.AllDirectories).Length;
            Progress_Bar.maxValue = Total_Files;
            int Copied_Files = 0;
            // This loop copies only the top-level files and overwrites existing ones. It yields
            // after each file so the bar and text refresh once per frame.
            foreach (string file in Directory.GetFiles(Temp_Path + "/VelraRix-Test"))
            {
                string NewFilePath = Path.Combine(_player.Initial_Path, Path.GetFileName(file));
                File.Copy(file, NewFilePath, true);
                Copied_Files += 1;
                Progress_Bar.value = Copied_Files;
                Kb.text = "Download : " + Copied_Files + " / " + Total_Files;
                yield return null;
            }
            // The returned paths begin with the same prefix string that was passed in, so Replace
            // maps each subfolder onto the install path. The tree must exist before the nested
            // copy below writes into it.
            foreach (string dir in Directory.GetDirectories(Temp_Path + "/VelraRix-Test", "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(Temp_Path + "/VelraRix-Test", _player.Initial_Path));
            }
            foreach (string file in Directory.GetFiles(Temp_Path + "/VelraRix-Test", "*.*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(Temp_Path + "/VelraRix-Test", _player.Initial_Path), true);
                Copied_Files += 1;
                Progress_Bar.value = Copied_Files;
                Kb.text = "Download : " + Copied_Files + " / " + Total_Files;
                yield return null;
            }
            // The flag is cleared before saving so that the next start takes the version-check
            // branch and does not copy again.
            _player.New_Launcher = false;
            _player.SavePlayer();
            System.Diagnostics.Process.Start(Path.Combine(_player.Initial_Path, "RMLauncher.bat"));
            Application.Quit();
        }
        else
        {
            // On a normal start this removes anything left in the temp folder, so a later download
            // extracts into a fresh folder.
            if (Directory.Exists(Temp_Path))
            {
                Directory.Delete(Temp_Path, true);
            }
            StartCoroutine(CheckVersion());
        }
    }

    IEnumerator CheckVersion()
    {
        UnityWebRequest versionRequest = UnityWebRequest.Get(Version_Url);
        yield return versionRequest.SendWebRequest();
        // On a request error the message is shown and the method stops, so neither the update
        // prompt nor the games button appears.
        if (versionRequest.error != null)
        {
            Kb.text = versionRequest.error;
            yield break;
        }
        // The version response is a zip that is read in memory. Each .txt entry overwrites
        // Latest_Version, so the last one enumerated wins. If there is none, the field keeps its
        // earlier value, which is null at first.
        using (var zipStream = new MemoryStream(versionRequest.downloadHandler.data))
        using (var zipArchive = new ZipArchive(zipStream))
        {
            foreach (var entry in zipArchive.Entries)
            {
                if (entry.FullName.EndsWith(".txt", System.StringComparison.OrdinalIgnoreCase))
                {
                    using (var reader = new StreamReader(entry.Open()))
                    {
                        Latest_Version = reader.ReadToEnd().Trim();
                    }
                }
            }
        }
        // This is a plain string comparison. For example, "0.0.2" against a saved "0.0.1" shows
        // the prompt, and so does any other difference, including an older version.
        if (Latest_Version != _player.Version_Launcher)
        {
            New_Version.SetActive(true);
            Start_Loading = true;
        }
        else
        {
            Start_Loading = false;
            Kb.text = "Current Version.";
            Button_Games.SetActive(true);
        }
    }

    public void StartDownload()
    {
        Loading.gameObject.SetActive(true);
        StartCoroutine(DownloadAndUpdate());
    }

    IEnumerator DownloadAndUpdate()
    {
        Directory.CreateDirectory(Temp_Path);
        UnityWebRequest www = UnityWebRequest.Get(Download_Url);
        string temporaryFilePath = Path.Combine(Temp_Path, "VelraRix-Test.zip");
        www.downloadHandler = new DownloadHandlerFile(temporaryFilePath);
        yield return www.SendWebRequest();
        if (www.error != null)
        {
            Loading.gameObject.SetActive(false);
            Kb.text = www.error;
            yield break;
        }
        // The main archive holds a folder that contains two more zips. Each one is unpacked in
        // place and then deleted, leaving the finished tree that ControlVersion copies.
        ZipFile.ExtractToDirectory(temporaryFilePath, Temp_Path);
        string RmTest_Path = Temp_Path + "/VelraRix-Test";
        string RmDll_Path = Temp_Path + "/VelraRix-Test/VelraRixProgram_Data";
        ZipFile.ExtractToDirectory(RmTest_Path + "/UnityDll.zip", RmTest_Path);
        File.Delete(RmTest_Path + "/UnityDll.zip");
        ZipFile.ExtractToDirectory(RmDll_Path + "/sharedassets0.assets.resS.zip", RmDll_Path);
        File.Delete(RmDll_Path + "/sharedassets0.assets.resS.zip");
        // The current working directory is saved as the install path. On the next start,
        // ControlVersion copies the update there and runs a batch file from it.
        _player.Initial_Path = Directory.GetCurrentDirectory();
        _player.New_Launcher = true;
        _player.Version_Launcher = Latest_Version;
        _player.SavePlayer();
        System.Diagnostics.Process.Start(_player.Initial_Path + "/DeleteFiles.bat");
        Application.Quit();
    }

    public void WebSite()
    {
        Application.OpenURL(Web_Site);
    }

    public void News1()
    {
        Application.OpenURL(News_1);
    }

    public void News2()
    {
        Application.OpenURL(News_2);
    }

    /// <summary>
    /// Opens Social_1. Discord and Youtube below open Social_2 and Social_3.
    /// </summary>
    public void Facebook()
    {
        Application.OpenURL(Social_1);
    }

    public void Discord()
    {
        Application.OpenURL(Social_2);
    }

    public void Youtube()
    {
        Application.OpenURL(Social_3);
    }
}
