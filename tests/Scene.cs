using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine's scene is static, so every test shares one collection. Each test gets its own save
/// folder and starts the game as the example does.
/// </summary>
[CollectionDefinition("Scene", DisableParallelization = true)]
public class SceneCollection { }

[Collection("Scene")]
public abstract class SceneTest : IDisposable
{
    readonly string saveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        Application.persistentDataPath = saveFolder;
        Time.timeScale = 1;
        Application.isPlaying = true;
        Host.errors.Clear();
    }

    public void Dispose()
    {
        if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
        Assert.Empty(Host.errors);
    }

    protected static GameControl Game => World.gameControl;
    protected static PlayerControl Player => World.playerControl;
    protected static SaveControl Save => SaveControl.control;
    protected static float Fade => Game.fadeObject.GetComponent<Image>().color.a;

    /// Types a line into the running game, as at the start's prompt.
    protected static string Type(string line) => Program.Enter(line);

    protected static void Launch() => Program.Start();

    /// Writes a continued save through SaveControl and relaunches into the start menu.
    protected static void LaunchFromSave(Vector3 at, Action<SaveControl> edit = null)
    {
        Launch();
        Save.gameContinue = true;
        Save.playerPosition = at;
        edit?.Invoke(Save);
        Save.Save(false);
        Launch();
    }

    /// Launches from a continued save and plays from there.
    protected static void Continue(Vector3 at, Action<SaveControl> edit = null)
    {
        LaunchFromSave(at, edit);
        Type("click Start");
        Type("5");
        Assert.True(Player.inputAble);
    }

    protected static void Walk(string line, Func<bool> until, float limit = 20)
    {
        for (float t = 0; t < limit && !until(); t += Program.FrameTime) Type(line);
        Assert.True(until(), "never reached: " + Program.Status());
    }
}
