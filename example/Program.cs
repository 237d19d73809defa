// The start plays the host's part: it builds the scene, runs frames, passes on commands, prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Every command advances time in steps of this size: "wait 1.1" gives Math.Round(55) = 55
    /// frames, and any other command runs one frame.
    /// </summary>
    public const float FrameTime = 0.02f;

    public static GameControl BuildScene()
    {
        // With the invariant culture, float.TryParse reads "1.1" with a dot, and Screen prints its
        // F2 and F1 numbers with dots on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Camera camera = new GameObject().AddComponent<Camera>();
        camera.orthographicSize = 5f;
        camera.transform.position = new Vector3(0f, 0f, -10f);
        GameObject control = new GameObject();
        control.AddComponent<AudioSource>();
        GameControl game = control.AddComponent<GameControl>();
        game.mainCamera = camera;
        game.gameOverText = new TextMeshProUGUI();
        game.infoText = new TextMeshProUGUI();
        game.quitButtonText = new TextMeshProUGUI();
        // Each public GameObject field of GameControl gets its own fresh prefab. The prefabs never
        // enter the scene list, so Blocks and Physics2D do not see them.
        foreach(FieldInfo field in typeof(GameControl).GetFields().Where(f => f.FieldType == typeof(GameObject)))
        {
            field.SetValue(game, Prefab());
        }
        Camera.main = camera;
        PlayerLoop.scene = new List<GameObject> { camera.gameObject, control };
        // quit is reset because a scene built earlier in the same process may already have quit.
        PlayerLoop.quit = false;
        return game;
    }

    // A block prefab, kept out of the scene. There is no art: shapes mean nothing to the stand-in.
    private static GameObject Prefab()
    {
        GameObject block = new GameObject();
        block.AddComponent<Collider2D>();
        block.AddComponent<AudioSource>();
        block.AddComponent<SquareControl>();
        return block;
    }

    // Runs a command and its frames; false for a command it does not know, which changes nothing.
    public static bool Command(GameControl game, string line)
    {
        float seconds = FrameTime;
        // Empty entries are dropped, so extra spaces are harmless; each list pattern also fixes
        // the number of words.
        switch(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // Both words click the same button, the one whose label Screen prints in brackets.
            case ["click", "start" or "quit"]: game.QuitButtonClicked(); break;
            case ["click", "plus"]: game.PlusButtonClicked(); break;
            case ["click", "minus"]: game.MinusButtonClicked(); break;
            // Enum.TryParse also accepts numbers, so IsDefined turns away values such as "7" that
            // name no key.
            case ["key", string name] when Enum.TryParse(name, true, out KeyCode key) && Enum.IsDefined(key): Input.keysDown.Add(key); break;
            // Both coordinates must parse, or the line falls to default. "move" sets buttonDown to
            // false, so it only moves the pointer.
            case [string verb and ("press" or "move"), string x, string y] when float.TryParse(x, out float px) & float.TryParse(y, out float py):
                Input.mousePosition = new Vector3(px, py, 0f);
                Input.buttonDown = verb == "press";
                break;
            case ["release"]: Input.buttonUp = true; break;
            case ["wait", string s] when float.TryParse(s, out seconds): break;
            default: return false;
        }
        // Math.Round rounds half to even, so "wait 0.01" (0.5 frames) runs no frame. The loop
        // stops as soon as a frame quits.
        for(int i = 0; i < Math.Round(seconds / FrameTime) && !PlayerLoop.quit; i++)
        {
            PlayerLoop.Frame(FrameTime);
        }
        return true;
    }

    public static IEnumerable<GameObject> Blocks => PlayerLoop.scene.Where(o => o.GetComponent<SquareControl>() != null);

    /// <summary>
    /// A fresh scene prints "[Start]  |  | camera 5 (0.00, 0.00) | blocks:", with blocks listed in
    /// scene order.
    /// </summary>
    public static string Screen(GameControl game)
    {
        Vector3 camera = game.mainCamera.transform.position;
        return $"[{game.quitButtonText.text}] {game.infoText.text} | {game.gameOverText.text} | camera {game.mainCamera.orthographicSize} ({camera.x:F2}, {camera.y:F2}) | blocks:"
            + string.Concat(Blocks.Select(o => $" ({o.transform.position.x:F1}, {o.transform.position.y:F1})"));
    }

    public static void Main()
    {
        GameControl game = BuildScene();
        // One frame first, so every Start method has run before the first print.
        PlayerLoop.Frame(FrameTime);
        Console.WriteLine(Screen(game));
        string line;
        // The loop ends when the game quits or the input runs out.
        while(!PlayerLoop.quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Command(game, line) ? Screen(game) : "unknown command: " + line);
        }
    }
}
