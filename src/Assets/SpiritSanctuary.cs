/*
 * Manages one downloadable game. Each frame, the play and delete buttons are shown only while the
 * game's executable exists at a fixed path. Download starts two coroutines at once: DownloadGame
 * saves the zip to disk, extracts it into the shared folder and sets the bar to full, while
 * Patching slowly raises the bar in the meantime. DeleteGame removes the game folder at once, and
 * the bar animation that follows only shows progress before the download button is restored.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SpiritSanctuary : MonoBehaviour
{
    private string File_Path = "C:/Users/Public/VelraRix/SpiritSanctuary/Spirit Sanctuary.exe";
    public GameObject Play_Button;
    public Slider Progress_Bar;
    public Text Progress_Text;
    public Button Download_Button;
    public GameObject Delete_Button;
    public string Download_Url = "URL_DEI_FILE_PROGRAMMA";

    void Update()
    {
        if (File.Exists(File_Path))
        {
            Play_Button.SetActive(true);
            Delete_Button.SetActive(true);
        }
        else
        {
            Play_Button.SetActive(false);
            Delete_Button.SetActive(false);
        }
    }

    public void Download()
    {
        Download_Button.enabled = false;
        Progress_Bar.value = 0;
        Progress_Text.text = "Download Game : ";
        StartCoroutine(DownloadGame());
        StartCoroutine(Patching());
    }

    public void StartGame()
    {
        System.Diagnostics.Process.Start(File_Path);
    }

    IEnumerator DownloadGame()
    {
        UnityWebRequest www = UnityWebRequest.Get(Download_Url);
        string Zip_Path = "C:/Users/Public/VelraRix/SpiritSanctuary.zip";
        www.downloadHandler = new DownloadHandlerFile(Zip_Path);
        yield return www.SendWebRequest();
        if (www.error != null)
        {
            Download_Button.enabled = true;
            Progress_Bar.value = Progress_Bar.maxValue;
            Progress_Text.text = www.error;
            yield break;
        }
        ZipFile.ExtractToDirectory(Zip_Path, "C:/Users/Public/VelraRix");
        File.Delete(Zip_Path);
        Progress_Bar.value = Progress_Bar.maxValue;
        Progress_Text.text = "Download Complete.";
    }

    IEnumerator Patching()
    {
        // Adds 0.01 each second and runs again by starting a new coroutine. It stops once the bar
        // is within 0.05 of the maximum. With a maximum of 1, starting from 0, it stops near 0.95
        // after about 95 seconds, unless the download fills the bar first.
        if (Progress_Bar.value < Progress_Bar.maxValue - 0.05f)
        {
            yield return new WaitForSeconds(1);
            Progress_Bar.value += 0.01f;
            StartCoroutine(Patching());
        }
    }

    public void DeleteGame()
    {
        Progress_Bar.value = 0;
        Progress_Text.text = "Delete Game : ";
        StartCoroutine(StartDeleteGame());
        Directory.Delete("C:/Users/Public/VelraRix/SpiritSanctuary", true);
    }

    IEnumerator StartDeleteGame()
    {
        // Adds 0.1 every tenth of a second. With a maximum of 1 it takes about ten steps before
        // the reset branch runs.
        if (Progress_Bar.value < Progress_Bar.maxValue)
        {
            yield return new WaitForSeconds(0.1f);
            Progress_Bar.value += 0.1f;
            StartCoroutine(StartDeleteGame());
        }
        else
        {
            Download_Button.gameObject.SetActive(true);
            Download_Button.enabled = true;
            Progress_Bar.value = 0;
            Progress_Text.text = "Current Version : ";
        }
    }
}
