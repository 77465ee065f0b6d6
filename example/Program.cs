// The example: does the engine's part for the game's scripts. It holds the scenes and prefabs in
// code, as the editor would, runs frames, takes the user's input from standard input and prints
// what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Starts the game from its launch scene and plays it from the commands typed, one a line.
/// </summary>
public static class Program
{
    static readonly GameObject star, shot, asteroid, ship;

    public static void Main(string[] args)
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Launch(args.Contains("-nographics"));
        for (string line; !quit && (line = Console.ReadLine()) != null;)
        {
            // A mistyped line or a button's exception is logged, as the engine logs it, and play goes on.
            try
            {
                string screen = Command(line);
                if (screen != null)
                {
                    Console.WriteLine(screen);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
            }
        }
    }

    /// <summary>
    /// Opens the launch scene and runs its first frame, in which Init loads the next scene.
    /// </summary>
    public static void Launch(bool nographics)
    {
        SystemInfo.graphicsDeviceType = nographics ? GraphicsDeviceType.Null : GraphicsDeviceType.OpenGLCore;
        SceneManager.LoadScene("Launch");
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// Carries out one line of input; after a wait, returns the screen.
    /// </summary>
    public static string Command(string line)
    {
        int equals = line.IndexOf('=');
        if (equals > 0)
        {
            GameObject.Find(line.Substring(0, equals).Trim()).GetComponent<InputField>().text = line.Substring(equals + 1);
            return null;
        }
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "click":
                click(words[1], words.Skip(2).Select(w => (object)int.Parse(w)).ToArray());
                return null;
            case "key":
                Input.keysDown.Add(Enum.Parse<KeyCode>(words[1]));
                return null;
            case "axis":
                Input.axes[words[1]] = float.Parse(words[2], CultureInfo.InvariantCulture);
                return null;
            case "wait":
                for (int frame = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Time.deltaTime); frame > 0; frame--)
                {
                    PlayerLoop.RunFrame();
                }
                return screen();
            default:
                Console.Error.WriteLine("unknown command: " + line);
                return null;
        }
    }

    // A button calls a public method of the scene's button script, as its OnClick is set up.
    static void click(string method, object[] arguments)
    {
        MonoBehaviour buttons = Object.FindObjectsOfType<MonoBehaviour>().First(s => s is MenuClickScript || s is SinglePlayerClick);
        buttons.GetType().GetMethod(method).Invoke(buttons, arguments);
    }

    static string screen()
    {
        var lines = new List<string> { "scene " + SceneManager.GetActiveScene().name };
        lines.AddRange(Object.FindObjectsOfType<InputField>().Select(f => f.name + ": " + f.text));
        lines.AddRange(Object.FindObjectsOfType<Text>().Select(t => t.name + ": " + string.Join(" / ", t.text.Split('\n', StringSplitOptions.RemoveEmptyEntries))));
        lines.AddRange(Object.FindObjectsOfType<Collider2D>().Select(c => string.Format(CultureInfo.InvariantCulture, "{0} at {1:0.0}, {2:0.0}", c.name, c.transform.position.x, c.transform.position.y)));
        return string.Join("\n", lines);
    }

    // The prefabs and scenes, as the editor holds them.
    static Program()
    {
        star = new GameObject("Star");
        star.AddComponent<SpriteRenderer>();

        shot = prefab<Collider2D>("Shot", "Bullet", 0.5f);
        var shotScript = shot.AddComponent<MPShotController>();
        shotScript.speed = 30;
        shotScript.lifetime = 2;

        asteroid = prefab<Collider2D>("Asteroid", "Asteroid", 1);
        var rock = asteroid.AddComponent<MPAsteroid>();
        rock.asteroid = asteroid;
        rock.numSplit = 2;
        rock.minPush = -3;
        rock.maxPush = 3;
        rock.minTorque = -30;
        rock.maxTorque = 30;

        ship = prefab<EdgeCollider2D>("Ship", "Player", 1);
        ship.GetComponent<Collider2D>().isTrigger = true;
        ship.GetComponent<Collider2D>().enabled = false;
        var pilot = ship.AddComponent<MPShipController>();
        GameObject label = child(ship, "Name");
        label.AddComponent<Canvas>();
        pilot.playerNameText = label.AddComponent<Text>();
        child(ship, "Shield");
        child(ship, "Sprite").AddComponent<SpriteRenderer>();
        pilot.rotateSpeed = 180;
        pilot.thrust = 600;
        pilot.boostThrust = 600;
        pilot.MPShot = shot;
        pilot.numPositionsToDisplay = 5;
        pilot.fireDelay = 0.25f;

        SceneManager.builders["Launch"] = () =>
        {
            var init = new GameObject("Init").AddComponent<Init>();
            init.menuSceneName = "MainMenu";
            init.multiplayerSceneName = "MultiplayerGame";
        };
        SceneManager.builders["MainMenu"] = () =>
        {
            var menu = new GameObject("Menu").AddComponent<MenuClickScript>();
            menu.serverIP = new GameObject("serverIP").AddComponent<InputField>();
            menu.serverPort = new GameObject("serverPort").AddComponent<InputField>();
            menu.hostPort = new GameObject("hostPort").AddComponent<InputField>();
            menu.playerName = new GameObject("playerName").AddComponent<InputField>();
        };
        SceneManager.builders["SingleplayerGame"] = () => new GameObject("Menu").AddComponent<SinglePlayerClick>();
        SceneManager.builders["MultiplayerGame"] = () =>
        {
            var network = new GameObject("NetworkManager");
            network.AddComponent<NetworkManager>().PlayerPrefab = ship;
            network.AddComponent<UNetTransport>();
            var controller = new GameObject("MPController").AddComponent<MPController>();
            controller.star = star;
            controller.Asteroid = asteroid;
            controller.minSize = 0.1f;
            controller.maxSize = 0.4f;
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraController>();
            GameObject canvas = child(camera, "Canvas");
            canvas.AddComponent<Canvas>();
            child(canvas, "DeathMessage").AddComponent<Text>();
            child(canvas, "Leaderboard").AddComponent<Text>();
            child(canvas, "Score").AddComponent<Text>().text = "Score: 0";
            var minimap = new GameObject("Minimap");
            minimap.AddComponent<Camera>();
            minimap.AddComponent<CameraController>();
        };
    }

    // Ships, shots and asteroids each have a body, a collider of their size and a network identity.
    static GameObject prefab<TCollider>(string name, string tag, float size) where TCollider : Collider2D
    {
        var obj = new GameObject(name) { tag = tag };
        obj.transform.localScale = Vector3.one * size;
        obj.AddComponent<Rigidbody2D>();
        obj.AddComponent<TCollider>();
        obj.AddComponent<NetworkObject>();
        return obj;
    }

    static GameObject child(GameObject parent, string name)
    {
        var obj = new GameObject(name);
        obj.transform.parent = parent.transform;
        return obj;
    }
}
