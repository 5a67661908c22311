// The start: builds and wires the launcher's scene from launcher.settings and runs the frame loop until
// Application.Quit; each line typed names the button's method to call.
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class Program
{
    public static void Main()
    {
        // Only the launcher and the game are targets for typed names, so the player and the
        // controls are discarded; the settings file is read from the program's own folder, not the
        // current one.
        var (_, launcher, _, game) = Scene(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "launcher.settings")));
        // Console input is read on a background thread so the frame loop below keeps running while
        // it waits; the loop ends when input ends and ReadLine gives null.
        Task.Run(() =>
        {
            for (string name; (name = Console.ReadLine()?.Trim()) != null;)
            {
                // Only public parameterless methods match, and Launcher is searched first, so a
                // name both classes declare calls the launcher's.
                var button = typeof(Launcher).GetMethod(name, Type.EmptyTypes) ?? typeof(SpiritSanctuary).GetMethod(name, Type.EmptyTypes);
                if (button == null) Console.WriteLine("No button calls " + name);
                else Engine.Calls.Enqueue(() => button.Invoke(button.DeclaringType == typeof(Launcher) ? launcher : game, null));
            }
        });
        // done never turns true, so only Application.Quit ends the program.
        Engine.Run(() => false);
    }

    // the scene, in the state the launcher's window starts in; settings lines are Script.Field=value
    public static (Player, Launcher, Controls, SpiritSanctuary) Scene(string[] settings)
    {
        // Clears behaviours, queued calls and coroutines of any scene built earlier, since a
        // process can build several scenes.
        Engine.Reset();
        Player player = new GameObject("Player").AddComponent<Player>();
        Launcher launcher = new GameObject("Launcher").AddComponent<Launcher>();
        Controls controls = new GameObject("Controls").AddComponent<Controls>();
        SpiritSanctuary game = new GameObject("SpiritSanctuary").AddComponent<SpiritSanctuary>();
        player.Target = launcher.gameObject;
        launcher.Target = player.gameObject;
        launcher.Progress_Bar = new GameObject("Progress_Bar").AddComponent<Slider>();
        launcher.Kb = new GameObject("Kb").AddComponent<Text>();
        // The second argument false starts an object hidden, so New_Version, Loading,
        // Button_Games, Mex_Connection, Play_Button and Delete_Button begin inactive.
        launcher.New_Version = new GameObject("New_Version", false);
        launcher.Loading = new GameObject("Loading", false).transform;
        launcher.Launcher_Version = new GameObject("Launcher_Version").AddComponent<Text>();
        launcher.Button_Games = new GameObject("Button_Games", false);
        controls.Player_Target = player.gameObject;
        controls.Launcher_Target = launcher.gameObject;
        controls.Mex_Connection = new GameObject("Mex_Connection", false);
        game.Play_Button = new GameObject("Play_Button", false);
        game.Progress_Bar = new GameObject("Game_Progress_Bar").AddComponent<Slider>();
        game.Progress_Text = new GameObject("Progress_Text").AddComponent<Text>();
        game.Download_Button = new GameObject("Download_Button").AddComponent<Button>();
        game.Delete_Button = new GameObject("Delete_Button", false);
        foreach (string line in settings)
        {
            // The line is split at its first '=' only, so "Launcher.X=a=b" sets X to "a=b"; each
            // line needs a dot before its '='.
            string[] pair = line.Split('=', 2), field = pair[0].Split('.');
            // Any prefix other than SpiritSanctuary goes to the launcher.
            MonoBehaviour script = field[0] == "SpiritSanctuary" ? game : launcher;
            // The value is set as a string, so the named field must be a public string field.
            script.GetType().GetField(field[1]).SetValue(script, pair[1]);
        }
        return (player, launcher, controls, game);
    }
}
