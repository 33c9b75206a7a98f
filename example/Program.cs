using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: loads the scene, reads typed input a line at a time, runs frames of 1/60 s and
/// prints what the screen would show. A line names held buttons, axes as Name=value (_ for a space)
/// and a number of seconds to hold them; "click NAME" presses a menu button that is on screen.
/// </summary>
public static class Program
{
    public const float FrameTime = 1f / 60;
    static bool quit;
    static readonly string[] animStates = { "Grounded_Tree", "Gliding_Tree", "Climbing_Tree", "Wake", "CutsceneFlying", "Lantern_Equip", "Astrolabe_Equip" };

    public static void Main()
    {
        Start();
        Console.WriteLine(Status());
        string line;
        while (!quit && (line = Console.ReadLine()) != null) Console.WriteLine(Enter(line));
    }

    public static void Start()
    {
        World.Register();
        Host.Load(World.SceneName);
        Input.Hold(new string[0], new Dictionary<string, float>());
        Run(0.5f);
    }

    /// Runs one typed line and returns the status line.
    public static string Enter(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        var buttons = new List<string>();
        var axes = new Dictionary<string, float>();
        float seconds = FrameTime;
        if (words.Length == 2 && words[0] == "click")
        {
            if (!Click(words[1])) return "not on screen: " + words[1];
        }
        else
        {
            foreach (string word in words)
            {
                string[] pair = word.Split('=');
                if (pair.Length == 2)
                {
                    if (!float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return "not a number: " + word;
                    axes[pair[0].Replace('_', ' ')] = value;
                }
                else if (float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float s)) seconds = s;
                else buttons.Add(word);
            }
        }
        Input.Hold(buttons, axes);
        Run(seconds);
        return Status();
    }

    public static void Run(float seconds)
    {
        for (int i = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i > 0; i--) Host.Frame(FrameTime);
    }

    /// Presses a menu button as the scene wires it, only while its menu is on screen.
    static bool Click(string button)
    {
        GameControl game = World.gameControl;
        GameObject menu = button == "Start" ? game.startupMenu : game.pauseMenu;
        if (!menu.activeInHierarchy) return false;
        switch (button)
        {
            case "Start":
                game.startupMenu.SetActive(false);
                game.StartButton();
                break;
            case "Resume":
                game.Unpause();
                break;
            case "Astrolabe":
                game.AstrolabeUse();
                break;
            case "Controls":
                game.rebindMenu.SetActive(!game.rebindMenu.activeSelf);
                break;
            case "Quit":
                game.SaveGame(true);
                quit = true;
                break;
            default:
                return false;
        }
        return true;
    }

    public static string Status()
    {
        PlayerControl p = World.playerControl;
        GameControl game = World.gameControl;
        string Flag(bool on, string name) => on ? " " + name : "";
        AnimatorStateInfo state = p.playerModel.transform.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        string anim = animStates.FirstOrDefault(state.IsName) ?? "-";
        var menus = new[] { game.startupMenu, game.continueMenu, game.newMenu, game.pauseMenu, game.rebindMenu, p.telescopeOverlay, p.staminaBar.transform.parent.gameObject }
            .Where(m => m.activeInHierarchy).Select(m => m.name);
        int menuCamera = Array.FindIndex(game.menuCameras, c => c.activeSelf);
        Text text = World.dialogBox.GetComponentInChildren<Text>(true);
        bool shown = World.dialogBox.activeSelf && World.dialogBox.GetComponent<Image>().color.a > 0 && text.enabled;
        Light lantern = p.lanternObject.GetComponentInChildren<Light>(true);
        return string.Format(CultureInfo.InvariantCulture,
            "t={0:0.00} pos={1}{2}{3}{4}{5} anim={6} cam={7}{8} fov={9:0} fade={10:0.00} day={11:0.000} ambient={12} lantern={13}:{14:0.0} menus=[{15}]{16} gui=[{17}]",
            Time.time, p.transform.position, Flag(p.isGrounded, "grounded"), Flag(p.isGliding, "gliding"), Flag(p.isClimbing, "climbing"),
            Flag(p.inputAble, "input"), anim, p.cameraMode, menuCamera >= 0 ? "/menu" + menuCamera : "", Camera.main.fieldOfView,
            game.fadeObject.GetComponent<Image>().color.a, game.timeOfDay, p.ambientClips[p.currentAmbient].name,
            p.lanternObject.transform.parent.name, lantern.range, string.Join(",", menus),
            shown ? " dialog=\"" + text.text + "\"" : "", string.Join(" | ", GUI.labels));
    }
}
