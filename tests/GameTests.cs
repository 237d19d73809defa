/*
 * Xunit tests drive the game only through Host commands and read back the info text, the screen
 * line and block positions. The constructor gives each test its own temporary folder as
 * persistentDataPath, resets the GameControl counters and builds a scene with one frame run, and
 * Dispose deletes the folder. Expected values are worked out from the Camera mapping: at size 5,
 * one pixel spans 1/60 of a world unit.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scripts' statics are shared: all tests stay in this class, each from a fresh scene.
public class GameTests : IDisposable
{
    /// <summary>
    /// A folder per test keeps the version and log files of one test from leaking into another.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private GameControl game;

    public GameTests()
    {
        Application.persistentDataPath = folder;
        NewScene();
    }

    public void Dispose() => Directory.Delete(folder, true);

    private void NewScene()
    {
        // These counters are static and BuildScene leaves them alone, so a fresh scene would
        // otherwise start from the previous test's totals.
        GameControl.blockCount = GameControl.blockTotal = 0;
        game = Host.BuildScene();
        // One frame runs every Start method, just as Main does before its first print.
        PlayerLoop.Frame(Host.FrameTime);
    }

    /// <summary>
    /// Every command must be one Host knows; a false result fails the test.
    /// </summary>
    private void Run(params string[] commands) => Assert.All(commands, c => Assert.True(Host.Command(game, c)));

    private string Info => game.infoText.text;

    private static GameObject[] Blocks => Host.Blocks.ToArray();

    /// <summary>
    /// Positions come in scene order, so index 0 is the first block instantiated.
    /// </summary>
    private static Vector3[] Places => Blocks.Select(b => b.transform.position).ToArray();

    // Drags block i from its pixel while the camera is at (0, 0) with size 5.
    private void Drag(int i, string to) => Run($"press {400f + Places[i].x * 60f} {300f + Places[i].y * 60f}", "move " + to, "release");

    [Fact]
    public void StartScreenWaitsAndTheVersionComesFromItsFile()
    {
        // Before the start click, waiting six seconds and pressing minus still leave no blocks and
        // the camera at size 5, (0, 0).
        Run("wait 6", "key minus");
        Assert.Equal("[Start]  |  | camera 5 (0.00, 0.00) | blocks:", Host.Screen(game));
        // The file is written before the new scene, and its text ends the info line after start;
        // with no file, the info line shows "(v?)".
        File.WriteAllText(Path.Combine(folder, "heap_version.txt"), "v1.2");
        NewScene();
        Run("click start");
        Assert.EndsWith("(v1.2)", Info);
    }

    [Fact]
    public void StartBuildsTheStackPlaysMusicAndLogsEachSession()
    {
        Run("click start");
        // Eight blocks stand at the whole heights 5 to 12, each with x between -5 and -3.
        Assert.Equal(Enumerable.Range(5, 8), Places.Select(p => (int)p.y));
        Assert.All(Places, p => Assert.InRange(p.x, -5f, -3f));
        Assert.Equal("Quit", game.quitButtonText.text);
        Assert.True(game.GetComponent<AudioSource>().isPlaying);
        string log = Path.Combine(folder, "heap_log.txt");
        // Each start appends one timestamp line, so a second session makes two.
        Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d$", Assert.Single(File.ReadAllLines(log)));
        NewScene();
        Run("click start");
        Assert.Equal(2, File.ReadAllLines(log).Length);
    }

    [Fact]
    public void InfoLine()
    {
        Run("click start", "wait 1.1");
        Assert.Equal("Blocks: 8(8) / 8  Time: 199  Height: 0  (v?)", Info);
    }

    [Fact]
    public void NewBlockEveryFiveSeconds()
    {
        Run("click start", "wait 4.9");
        Assert.Equal(8, Blocks.Length);
        Run("wait 0.2");
        // Five seconds in, a ninth block appears at height 10.
        Assert.Equal(10f, Places[8].y);
        Run("wait 5");
        Assert.Equal(10, Blocks.Length);
    }

    [Fact]
    public void CountdownEndsInGameOverWhileBlocksStillCome()
    {
        // 205 seconds is past the countdown, yet 10 more seconds still add two blocks to the
        // total.
        Run("click start", "wait 205");
        Assert.Equal("Game Over !", game.gameOverText.text);
        int total = GameControl.blockTotal;
        Run("wait 10");
        Assert.Contains("Time: 0 ", Info);
        Assert.Equal(total + 2, GameControl.blockTotal);
    }

    [Fact]
    public void QuitButtonInAGameAndEscapeAtAnyTime()
    {
        Run("key escape");
        Assert.True(PlayerLoop.quit);
        NewScene();
        Run("click start");
        Assert.False(PlayerLoop.quit);
        Run("click quit");
        Assert.True(PlayerLoop.quit);
    }

    [Fact]
    public void ZoomButtonsAndKeys()
    {
        Run("click minus", "click start", "key minus");
        // The camera's y follows its size as 0.67 × (size − 5): size 7 gives 1.34, and size 1
        // gives −2.68.
        Assert.Contains("camera 7 (0.00, 1.34)", Host.Screen(game));
        Run(Enumerable.Repeat("click plus", 7).Prepend("key equals").ToArray());
        Assert.Contains("camera 1 (0.00, -2.68)", Host.Screen(game));
    }

    [Fact]
    public void DraggingMovesOnlyTheGrabbedBlockUntilGameOver()
    {
        // Pixel (790, 442.2) maps to world (6.5, 2.37), an empty spot, so pressing there moves no
        // block.
        Run("click start", "press 790 442.2", "move 700 100", "release");
        Vector3[] before = Places;
        Assert.All(before, p => Assert.True(p.x < 0f));
        Drag(0, "790 442.2");
        // A move with no button held leaves the dropped block at (6.5, 2.37).
        Run("move 100 100");
        Assert.Equal(6.5f, Places[0].x, 3);
        Assert.Equal(2.37f, Places[0].y, 3);
        Assert.Equal(before.Skip(1), Places.Skip(1));
        // After game over, a drag leaves block 1 where it was.
        Run("wait 205");
        Drag(1, "790 442.2");
        Assert.Equal(before[1], Places[1]);
    }

    [Fact]
    public void BlockBelowTheLimitIsCountedOutOnceSoundsAndGoes()
    {
        Run("click start");
        GameObject block = Blocks[0];
        // Pixel y −10 maps to world y (−10 − 300) / 60 ≈ −5.17, below the limit that the test
        // relies on.
        Drag(0, "400 -10");
        Run("wait 0.5");
        Assert.StartsWith("Blocks: 7(8) / 8 ", Info);
        Assert.Equal(new[] { true, false }, new[] { block, Blocks[1] }.Select(b => b.GetComponent<AudioSource>().isPlaying));
        Assert.Contains(block, Blocks);
        // At 0.5 seconds the block is still in the scene; by 1.1 seconds it has gone, and the
        // count stays at 7.
        Run("wait 0.6");
        Assert.DoesNotContain(block, Blocks);
        Assert.StartsWith("Blocks: 7(8) / 8 ", Info);
    }

    [Fact]
    public void HeightProbeFindsTheTopBlockAtItsColumn()
    {
        Run("click start");
        // These two drags stack block 1 under block 0 at x 6.5; the drags that follow move both
        // blocks to x −5, and the height reads the same.
        Drag(0, "790 442.2");
        Drag(1, "790 320");
        Run("wait 1.1");
        Assert.Contains("Height: 5.8 ", Info);
        Drag(0, "100 100");
        Drag(1, "100 160");
        Run("wait 1.1");
        Assert.Contains("Height: 5.8 ", Info);
    }
}
