// One test a job through the example's scene, in a fresh install folder reading the server's archives via file://
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time because they share the current directory, the console writer and
/// Engine's static state.
/// </summary>
public class LauncherTests : IDisposable
{
    /// <summary>
    /// On Unix, where the test scripts run, this path has no leading slash and is therefore
    /// relative, so it resolves inside the temporary folder the constructor makes current.
    /// </summary>
    const string Root = "C:/Users/Public/VelraRix";
    const string Game = Root + "/SpiritSanctuary/Spirit Sanctuary.exe", Package = Root + "/Temp/VelraRix-Test";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty folder.
    /// </summary>
    string dir = Directory.CreateTempSubdirectory().FullName;
    StringWriter screen = new StringWriter();

    public LauncherTests()
    {
        // The current directory is set first so that Root and the archive names all land in this
        // test's folder.
        Directory.SetCurrentDirectory(dir);
        Directory.CreateDirectory(Root + "/SpiritSanctuary");
        // Console output is captured so assertions can read what the stub engine printed.
        Console.SetOut(screen);
    }

    public void Dispose()
    {
        // The test leaves the folder before deleting it, so the folder being removed is not the
        // current directory.
        Directory.SetCurrentDirectory("/");
        Directory.Delete(dir, true);
    }

    // the shipped settings, the server's archives read from this folder
    (Player player, Launcher launcher, Controls controls, SpiritSanctuary game) Scene() =>
        Program.Scene(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "launcher.settings")).Select(l => l.Replace("http://localhost:8765", "file://" + dir)).ToArray());

    static void Zip(string zip, string file, string entry)
    {
        // Update mode creates the archive when it is missing and otherwise adds an entry, so two
        // calls on the same name build a two-entry archive.
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update)) archive.CreateEntryFromFile(file, entry);
    }

    static void ServerVersion(string version)
    {
        File.WriteAllText("version.txt", version);
        // The old archive is removed first, or Update mode would add a second version.txt entry
        // beside the first.
        File.Delete("Version.zip");
        Zip("Version.zip", "version.txt", "version.txt");
    }

    // a #! script that leaves a marker beside itself
    static void Script(string path)
    {
        File.WriteAllText(path, "#!/bin/sh\ntouch \"$0.ran\"\n");
        // Sets mode 755 (owner read, write and run; everyone else read and run), so the launcher
        // can execute it.
        File.SetUnixFileMode(path, (UnixFileMode)0b111_101_101);
    }

    /// <summary>
    /// $0 is the script's own path, so the marker is path + ".ran"; the script runs in another
    /// process, hence the wait of up to 5 seconds.
    /// </summary>
    static bool Ran(string path) => SpinWait.SpinUntil(() => File.Exists(path + ".ran"), 5000);

    [Fact]
    public void StartSavesTheFirstVersionAndComparesItWithTheServers()
    {
        var (_, launcher, _, _) = Scene();
        // With no Temp folder and no server archive, the launcher still writes Kb within 5
        // seconds.
        Engine.Run(() => launcher.Kb.text != null, 5);
        Assert.NotNull(launcher.Kb.text);

        Directory.CreateDirectory(Root + "/Temp");
        ServerVersion("0.0.1");
        (_, launcher, _, _) = Scene();
        // Button_Games appearing marks the end of the version check.
        Engine.Run(() => launcher.Button_Games.activeSelf, 10);
        Assert.Equal("0.0.1", SaveSystem.LoadPlayer().Version_Launcher);
        Assert.Equal(("0.0.1", "Current Version."), (launcher.Launcher_Version.text, launcher.Kb.text));
        Assert.False(Directory.Exists(Root + "/Temp"));
        Assert.Contains("SetResolution 960x540", screen.ToString());

        // A newer server version leaves the game button hidden, shows New_Version and turns
        // Loading away from its starting rotation within one second.
        ServerVersion("0.0.2");
        (_, launcher, _, _) = Scene();
        Engine.Run(() => false, 1);
        Assert.True(launcher.New_Version.activeSelf);
        Assert.False(launcher.Button_Games.activeSelf);
        Assert.NotEqual(Quaternion.Euler(0, 0, 0).Value, launcher.Loading.rotation.Value);
    }

    [Fact]
    public void StartDownloadUnpacksTheNewLauncherAndHandsOver()
    {
        ServerVersion("0.0.2");
        // The text file is reused as content because only the entry names matter.
        Zip("UnityDll.zip", "version.txt", "UnityPlayer.dll");
        Zip("resS.zip", "version.txt", "sharedassets0.assets.resS");
        Script("DeleteFiles.bat");
        var (_, launcher, _, _) = Scene();
        Engine.Run(() => launcher.New_Version.activeSelf, 10);
        // No VelraRix-Test.zip exists yet, so this first download fails; Kb is written and Loading
        // is hidden again.
        launcher.StartDownload();
        Engine.Run(() => launcher.Kb.text != null, 5);
        Assert.False(launcher.Loading.gameObject.activeSelf);

        // The package holds nested archives; the assertions below expect them unpacked in place
        // and the inner zips removed.
        Zip("VelraRix-Test.zip", "UnityDll.zip", "VelraRix-Test/UnityDll.zip");
        Zip("VelraRix-Test.zip", "resS.zip", "VelraRix-Test/VelraRixProgram_Data/sharedassets0.assets.resS.zip");
        launcher.StartDownload();
        Engine.Run(() => false, 10);

        Assert.True(Engine.Quitting);
        Assert.True(File.Exists(Package + "/UnityPlayer.dll") && File.Exists(Package + "/VelraRixProgram_Data/sharedassets0.assets.resS"));
        Assert.False(File.Exists(Package + "/UnityDll.zip") || File.Exists(Package + "/VelraRixProgram_Data/sharedassets0.assets.resS.zip"));
        PlayerData saved = SaveSystem.LoadPlayer();
        // Initial_Path is the folder the launcher ran from, which here is the current directory.
        Assert.Equal((true, "0.0.2", dir), (saved.New_Launcher, saved.Version_Launcher, saved.Initial_Path));
        Assert.True(Ran(dir + "/DeleteFiles.bat"));
    }

    [Fact]
    public void NextStartInstallsTheDownloadedLauncher()
    {
        Directory.CreateDirectory(Package + "/VelraRixProgram_Data");
        File.WriteAllText(Package + "/VelraRixProgram_Data/sharedassets0.assets.resS", "placeholder");
        Script(Package + "/RMLauncher.bat");
        var (player, _, _, _) = Scene();
        player.New_Launcher = true;
        player.Initial_Path = dir + "/install";
        // The flags are saved before the first frame runs, so Start already finds New_Launcher
        // set.
        player.SavePlayer();
        Engine.Run(() => false, 10);

        Assert.True(Engine.Quitting);
        Assert.True(File.Exists("install/VelraRixProgram_Data/sharedassets0.assets.resS"));
        Assert.False(SaveSystem.LoadPlayer().New_Launcher);
        Assert.True(Ran(dir + "/install/RMLauncher.bat"));
    }

    [Fact]
    public void LinkButtonOpensItsConfiguredUrl()
    {
        Scene().launcher.Discord();
        Assert.Contains("OpenURL https://discord.example/VelraRix", screen.ToString());
    }

    [Fact]
    public void ConnectionWatchFollowsTheMachinesNetwork()
    {
        // The expectation follows the machine's real state, so the test passes online or offline;
        // each value starts opposite to its expected end, so Controls must change all three.
        bool offline = Application.internetReachability == NetworkReachability.NotReachable;
        var (player, launcher, controls, _) = Scene();
        controls.Mex_Connection.SetActive(!offline);
        player.enabled = launcher.enabled = offline;
        int frames = 0;
        // done is checked before each frame, so exactly 3 frames run, with frames at 1, 2 and 3;
        // the fourth check gives 4 > 3 and stops the loop.
        Engine.Run(() => ++frames > 3);
        Assert.Equal((offline, !offline, !offline), (controls.Mex_Connection.activeSelf, player.enabled, launcher.enabled));
    }

    [Fact]
    public void DownloadInstallsTheGame()
    {
        var game = Scene().game;
        // SpiritSanctuary.zip does not exist yet, so the download fails and the button is expected
        // to be enabled again.
        game.Download();
        Engine.Run(() => game.Download_Button.enabled, 5);
        Assert.True(game.Download_Button.enabled);

        File.WriteAllText("game", "placeholder");
        Zip("SpiritSanctuary.zip", "game", "SpiritSanctuary/Spirit Sanctuary.exe");
        game.Download();
        Engine.Run(() => game.Play_Button.activeSelf && game.Delete_Button.activeSelf, 10);
        Assert.Equal(("Download Complete.", 1f, false), (game.Progress_Text.text, game.Progress_Bar.value, game.Download_Button.enabled));
        Assert.False(File.Exists(Root + "/SpiritSanctuary.zip"));
    }

    [Fact]
    public void StartGameRunsTheGame()
    {
        Script(Game);
        Scene().game.StartGame();
        Assert.True(Ran(Game));
    }

    [Fact]
    public void DeleteGameRemovesItAndOffersTheDownloadAgain()
    {
        File.WriteAllText(Game, "placeholder");
        var game = Scene().game;
        // The button is disabled first so that DeleteGame enabling it can be observed.
        game.Download_Button.enabled = false;
        Engine.Run(() => game.Play_Button.activeSelf, 5);
        game.DeleteGame();
        Engine.Run(() => game.Download_Button.enabled, 5);
        Assert.False(Directory.Exists(Root + "/SpiritSanctuary"));
        Assert.False(game.Play_Button.activeSelf || game.Delete_Button.activeSelf);
        Assert.Equal((0f, "Current Version : ", true), (game.Progress_Bar.value, game.Progress_Text.text, game.Download_Button.enabled));
    }

    // the round trip is in the tests above
    [Fact]
    public void SaveSystemGivesNothingWithoutAFileAndRefusesOtherTypes()
    {
        Assert.Null(SaveSystem.LoadPlayer());
        // A file holding a serialized Tuple under the save name must make LoadPlayer throw
        // SerializationException.
        using (FileStream file = File.Create(Root + "/player.rzz")) new BinaryFormatter().Serialize(file, Tuple.Create(1));
        Assert.Throws<SerializationException>(() => SaveSystem.LoadPlayer());
    }
}
