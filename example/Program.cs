// Does Unity's part of starting the game: builds the two scenes as their scene files would, opens
// MenuScene and runs frames of 1/50 s, as many and with the keys that each input line asks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Program
{
    /// <summary>
    /// One frame is 0.02 s, so 50 frames make one second of game time. The tests step by the same
    /// value, so their per-second figures hold, such as 9.8 / 50 for gravity per frame.
    /// </summary>
    public const float FRAME = 1 / 50f;

    /// <summary>
    /// The ground block and the death cube are created before any scene opens. The first
    /// Engine.Frame opens MenuScene, which replaces the scene's object list, so these two belong to
    /// no scene. They serve only as originals for clones, and GameScene's builder passes their
    /// transforms to the PlayerManager.
    /// </summary>
    public static void SetUpScenes()
    {
        BoxCollider block = new GameObject("GroundBlock").AddComponent<BoxCollider>();
        block.size = new Vector3(5, 1, 5);
        BoxCollider cube = new GameObject("FlyingDeathCube").AddComponent<BoxCollider>();
        cube.size = new Vector3(1, 1, 1);
        cube.isTrigger = true;
        // A scene's builder runs each time that scene opens, so every return to GameScene makes a
        // fresh player at (0, 2, 0).
        SceneManager.AddScene("MenuScene", () => new GameObject("Menu").AddComponent<MenuGameManager>());
        SceneManager.AddScene("GameScene", () =>
        {
            new GameObject("Camera").AddComponent<Camera>();
            GameObject player = new GameObject("Player");
            player.transform.localPosition = new Vector3(0, 2, 0);
            player.AddComponent<CharacterController>();
            PlayerManager manager = player.AddComponent<PlayerManager>();
            manager.groundBlock = block.transform;
            manager.deathBall = cube.transform;
            manager.currentScore = new GameObject("Score").AddComponent<Text>();
            manager.displayChallenge = new GameObject("Challenges").AddComponent<Text>();
        });
        // This only records the scene name. The menu's objects are built at the start of the first
        // Engine.Frame, not here.
        SceneManager.LoadScene("MenuScene");
    }

    static void Main()
    {
        SetUpScenes();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // For example, "30 W" runs 30 frames with W held, "5" runs 5 frames with no keys, and
            // an empty line runs one frame with no keys. A negative count runs no frames, but the
            // screen is still printed.
            List<string> words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            int frames = 1;
            if (int.TryParse(words.FirstOrDefault(), out int count))
            {
                frames = count;
                words.RemoveAt(0);
            }
            // Words are checked against the KeyCode names ignoring case, so "w" and "SPACE" both
            // pass. Numeric text such as a second count is not a name and is refused. One bad word
            // skips the whole line before any frame runs.
            string wrong = words.FirstOrDefault(w => !Enum.GetNames<KeyCode>().Contains(w, StringComparer.OrdinalIgnoreCase));
            if (wrong != null)
            {
                Console.WriteLine("not a number or a key, line skipped: " + wrong);
                continue;
            }
            KeyCode[] keys = words.Select(w => Enum.Parse<KeyCode>(w, true)).ToArray();
            // The same keys are held in every frame of the run. GetKeyDown compares with the
            // previous frame, so it fires only in the first frame of the run.
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame(FRAME, keys);
            }
            // The screen is printed once, after the last frame of the line.
            PrintScreen();
        }
    }

    /// <summary>
    /// The menu is recognised by the absence of an object named Player. In GameScene this prints
    /// the position to two decimals and the fog density to four, then the score and challenge texts
    /// as the scripts last set them.
    /// </summary>
    static void PrintScreen()
    {
        GameObject player = GameObject.Find("Player");
        if (player == null)
        {
            Console.WriteLine("MenuScene: press and release space to play");
            return;
        }
        PlayerManager manager = player.GetComponent<PlayerManager>();
        Vector3 p = player.transform.localPosition;
        Console.WriteLine($"player ({p.x:0.00}, {p.y:0.00}, {p.z:0.00})  fog density {RenderSettings.fogDensity:0.0000}");
        Console.WriteLine(manager.currentScore.text);
        Console.WriteLine(manager.displayChallenge.text);
    }
}
