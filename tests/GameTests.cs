/*
 * Plays the game through text commands passed to Program.Command, which set input fields, click
 * buttons, press keys, hold input axes and advance simulated time. Each test then checks the
 * active scene, found objects, UI text, captured error output and static option state. The
 * constructor resets the statics the tests touch and routes Console error output into a per-test
 * writer. Helpers wrap the common steps: run feeds command lines in order, host starts a hosted
 * game from the menu, and spawn places a motionless asteroid. The assembly attribute stops tests
 * from running in parallel, because they share static and scene state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Sizes = MPAsteroid.Sizes;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each feature played through the example as a user types it, then the rules that the features rest on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Collects everything written to Console.Error during one test; xUnit builds a new class
    /// instance per test, so each log starts empty.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    // The game keeps its state in statics, so each test starts from a fresh one.
    public GameTests()
    {
        // Redirected before any launch so the start-up messages checked later land in this test's
        // log.
        Console.SetError(log);
        Options.Menu.Clear();
        Options.initialized = false;
        MPController.players.Clear();
        // Counting from zero again keeps ids such as the "player 0" checked in the hosting test
        // independent of earlier tests.
        MPController.playerJoins = 0;
        // Axes held by an earlier test would otherwise keep steering the ship.
        Input.axes.Clear();
    }

    /// <summary>
    /// Runs every line in order but returns only the screen from the last one; with no lines it
    /// returns null.
    /// </summary>
    static string run(params string[] lines)
    {
        string screen = null;
        foreach (string line in lines)
        {
            screen = Program.Command(line);
        }
        return screen;
    }

    static string scene => SceneManager.GetActiveScene().name;

    static GameObject find(string name) => GameObject.Find(name);

    /// <summary>
    /// Throws when the object or its Text is missing, so absence checks use find instead.
    /// </summary>
    static string text(string name) => find(name).GetComponent<Text>().text;

    static MPShotController[] shots() => Object.FindObjectsOfType<MPShotController>();

    // Hosts a game as " Ann " and returns the screen after its first frames.
    static string host(int corner = 0, string port = "7777")
    {
        // Launch(false) opens the menu with graphics, the padded name exercises trimming, and the
        // 0.1 s wait lets the host start before the screen is read.
        Program.Launch(false);
        // The corner picks the "Multiplayer n" button; the tests map 0 to (-50, 50), 1 to (50,
        // 50), 2 to (-50, -50) and 3 to (50, -50).
        return run("playerName= Ann ", "hostPort=" + port, "click Host", "click Multiplayer " + corner, "wait 0.1");
    }

    /// <summary>
    /// The first ship found, which is the host's own ship while it is the only one.
    /// </summary>
    static MPShipController ship => Object.FindObjectsOfType<MPShipController>().First();

    // Spawns an asteroid from the game's prefab as MPAsteroid does, started and held still.
    static MPAsteroid spawn(Sizes size, Vector3 at)
    {
        // The prefab comes from the scene's MPController, so a game must already be hosted.
        GameObject obj = Object.Instantiate(find("MPController").GetComponent<MPController>().Asteroid, at, Quaternion.identity);
        // Set before Spawn so the asteroid starts out with this size.
        obj.GetComponent<MPAsteroid>().Size.Value = size;
        obj.GetComponent<NetworkObject>().Spawn();
        // One frame lets the asteroid start up; zeroing its velocity afterwards keeps it at the
        // exact spot the test chose.
        PlayerLoop.RunFrame();
        obj.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        return obj.GetComponent<MPAsteroid>();
    }

    [Fact]
    public void LaunchWithGraphicsOpensTheMenu()
    {
        Program.Launch(false);
        Assert.Equal("MainMenu", scene);
    }

    [Fact]
    public void MenuShowsStoredValuesAndStoresTrimmedInput()
    {
        Options.Menu["serverPort"] = "7000";
        Program.Launch(false);
        Assert.Equal("7000", find("serverPort").GetComponent<InputField>().text);
        // Values are typed with leading and trailing spaces, and the assertions below expect them
        // stored trimmed.
        run("serverIP= 127.0.0.1 ", "serverPort= 7001", "hostPort=7002 ", "playerName=  Ann  ", "click Host", "click Connect");
        Assert.Equal(("127.0.0.1", "7001", "7002"), (Options.Menu["serverIP"], Options.Menu["serverPort"], Options.Menu["hostPort"]));
        Assert.False(Options.Menu.ContainsKey("isHost"));
        run("click Multiplayer 2");
        // The spawn location is stored as a float, so corner 2 compares as 2f.
        Assert.Equal(("Ann", 2f, Options.gameModes.Multiplayer), (Options.Menu["playerName"], Options.Multiplayer["spawnLocation"], Options.gameMode));
    }

    [Fact]
    public void HostingStartsTheCentralAsteroidStarsAndTheOwnShip()
    {
        string screen = host(corner: 1, port: "7002");
        Assert.Contains("StartHost: listening on port 7002", log.ToString());
        Assert.Contains("BigChungus at 0.0, 0.0", screen);
        // Corner 1 puts the ship at (50, 50), and after the constructor's reset it gets id 0.
        Assert.Contains("player 0 at 50.0, 50.0", screen);
        Assert.Contains("Name: Ann", screen);
        MPAsteroid chungus = find("BigChungus").GetComponent<MPAsteroid>();
        // The central asteroid has scale 5, 1000 health and a frozen position, so hits cannot push
        // it.
        Assert.Equal((5f, 1000, RigidbodyConstraints2D.FreezePosition), (chungus.transform.localScale.x, chungus.Health.Value, chungus.GetComponent<Rigidbody2D>().constraints));
        Assert.Equal(200, Object.FindObjectsOfType<SpriteRenderer>().Count(s => s.name == "Star(Clone)"));
    }

    [Fact]
    public void HostingWithAnEmptyPortEndsInIntParse()
    {
        // An empty port makes integer parsing throw, so no host and no central asteroid should
        // follow.
        host(port: "");
        Assert.Contains("FormatException", log.ToString());
        Assert.False(NetworkManager.Singleton.IsHost);
        Assert.Null(find("BigChungus"));
    }

    [Fact]
    public void ShipsSpawnAtTheChosenCorner()
    {
        foreach (var (corner, x, y) in new[] { (0, -50f, 50f), (2, -50f, -50f), (3, 50f, -50f) })
        {
            // Each round hosts again inside one test, without the constructor's reset in between.
            host(corner);
            Assert.Equal((x, y), (ship.transform.position.x, ship.transform.position.y));
        }
    }

    [Fact]
    public void JoiningStartsAClientForTheTypedAddress()
    {
        Program.Launch(false);
        run("serverIP=127.0.0.1", "serverPort=7778", "playerName=Bob", "click Connect", "click Multiplayer 0", "wait 0.1");
        Assert.Contains("StartClient: transport at 127.0.0.1:7778", log.ToString());
        Assert.False(NetworkManager.Singleton.IsServer);
        Assert.Equal("Bob", ship.playerNameText.text);
    }

    [Fact]
    public void LaunchWithoutGraphicsRunsADedicatedServer()
    {
        // With true the game runs without graphics, and half a second is allowed for the server
        // scene to load.
        Program.Launch(true);
        run("wait 0.5");
        Assert.Equal("MultiplayerGame", scene);
        Assert.Contains("Server Started", log.ToString());
        Assert.True(NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsHost);
        Assert.NotNull(find("BigChungus"));
    }

    [Fact]
    public void FlyingTurnsThrustsWithBoostAndTheCamerasFollow()
    {
        host();
        // Full thrust with boost held for 0.5 s reaches a vertical speed of 10, checked to two
        // decimal places.
        run("axis Vertical 1", "axis Boost 1", "wait 0.5");
        Assert.Equal(10, ship.GetComponent<Rigidbody2D>().velocity.y, 2);
        run("axis Vertical 0", "axis Horizontal 1", "wait 0.5");
        // Holding Horizontal at 1 for 0.5 s turns the ship to 270 degrees, which is 90 degrees
        // clockwise.
        Assert.Equal(270, ship.transform.rotation.eulerAngles.z, 2);
        foreach (string camera in new[] { "Main Camera", "Minimap" })
        {
            Assert.Equal((ship.transform.position.x, ship.transform.position.y), (find(camera).transform.position.x, find(camera).transform.position.y));
        }
    }

    [Fact]
    public void TheShipStopsAtTheMapEdges()
    {
        host();
        // The ship is placed 50 units past the 100 limit on both axes while moving outward, and
        // one 0.02 s step clamps it to (100, -100) with zero velocity.
        ship.transform.position = new Vector3(150, -150, 0);
        ship.GetComponent<Rigidbody2D>().velocity = new Vector2(5, -5);
        run("wait 0.02");
        Assert.Equal((100f, -100f), (ship.transform.position.x, ship.transform.position.y));
        Assert.Equal((0f, 0f), (ship.GetComponent<Rigidbody2D>().velocity.x, ship.GetComponent<Rigidbody2D>().velocity.y));
    }

    [Fact]
    public void SpaceFiresAShotFiveUnitsAheadThatGoesAfterItsLifetime()
    {
        host();
        // The 5 s wait outlasts the spawn shield; a ship at (-50, 50) fires a shot at (-50, 55),
        // and 2.1 s later that shot is gone.
        Assert.Contains("Shot(Clone) at -50.0, 55.0", run("wait 5", "key Space", "wait 0.02"));
        Assert.DoesNotContain("Shot", run("wait 2.1"));
    }

    [Fact]
    public void NoShotWhileTheShieldIsUpNorBeforeTheFireDelay()
    {
        host();
        // A shot right after spawning is blocked by the shield; later, two presses 0.1 s apart
        // give one shot because of the fire delay.
        run("key Space", "wait 0.1");
        Assert.Empty(shots());
        run("wait 5", "key Space", "wait 0.1", "key Space", "wait 0.1");
        Assert.Single(shots());
    }

    [Fact]
    public void TheCentralAsteroidSpinsAndEjectsDriftingBigAsteroids()
    {
        host();
        // Fifteen seconds gives the central asteroid time to eject at least one drifting "Big
        // Asteroid".
        run("wait 15");
        MPAsteroid big = Object.FindObjectsOfType<MPAsteroid>().First(a => a.name == "Big Asteroid");
        Assert.NotEqual(new Vector2(0, 0), big.GetComponent<Rigidbody2D>().velocity);
        Assert.NotEqual(0, find("BigChungus").transform.rotation.eulerAngles.z);
    }

    [Fact]
    public void AsteroidScaleAndHealthFollowTheirSize()
    {
        host();
        foreach (var (size, scale, health) in new[] { (Sizes.Small, 1 / 3f, 1), (Sizes.Medium, 0.5f, 2), (Sizes.Big, 1f, 3) })
        {
            MPAsteroid rock = spawn(size, new Vector3(30, 30, 0));
            Assert.Equal((scale, health), (rock.transform.localScale.x, rock.Health.Value));
        }
    }

    [Fact]
    public void AnAsteroidGoesOnceTenUnitsPastTheMapEdge()
    {
        host();
        // The edge is 100 plus a margin of 10: 109 lies inside on both axes, while 111 lies past
        // it on x.
        MPAsteroid inside = spawn(Sizes.Small, new Vector3(109, -109, 0)), outside = spawn(Sizes.Small, new Vector3(111, 0, 0));
        run("wait 0.1");
        // Unity's overloaded == makes a destroyed component compare equal to null.
        Assert.True(inside != null && outside == null);
    }

    [Fact]
    public void HitsTakeHealthAndAKillScoresAndSplits()
    {
        host();
        // The shot appears 5 units ahead of the ship, so a rock 6.5 units above is hit.
        MPAsteroid rock = spawn(Sizes.Big, ship.transform.position + new Vector3(0, 6.5f, 0));
        run("wait 5", "key Space", "wait 0.3");
        // A big rock starts with 3 health, so one hit leaves 2 and uses up the shot.
        Assert.Equal(2, rock.Health.Value);
        Assert.Empty(shots());
        // At 1 health the next hit kills the rock; its Size variable is kept so it can be compared
        // after the split.
        rock.Health.Value = 1;
        NetworkVariable<Sizes> size = rock.Size;
        run("key Space");
        // Frames run until the rock is destroyed, up to 30 of them.
        for (int frame = 0; frame < 30 && rock != null; frame++)
        {
            PlayerLoop.RunFrame();
        }
        MPAsteroid[] rocks = Object.FindObjectsOfType<MPAsteroid>();
        Assert.Equal("Score: 1", text("Score"));
        Assert.Equal(2, rocks.Count(r => r.Size.Value == Sizes.Medium));
        // The central asteroid at the origin is also Big, so this matches it rather than the
        // killed rock.
        Assert.Contains(rocks, r => r.Size.Value == Sizes.Big && r.transform.position.x == 0 && r.transform.position.y == 0);
        // Compares NetworkVariable references, not values, so it checks that the killed rock's
        // object is gone.
        Assert.DoesNotContain(rocks, r => r.Size == size);
    }

    [Fact]
    public void AnAsteroidKillsTheShipOnlyAfterItsShield()
    {
        host();
        ship.PlayerScore.Value = 3;
        spawn(Sizes.Small, ship.transform.position);
        // After 1 s the shield still protects the ship, so its score stays 3.
        run("wait 1");
        Assert.Equal(3, ship.PlayerScore.Value);
        // By 5.2 s the shield is down, and the death shows the message and resets the score to 0.
        run("wait 4.2");
        Assert.Equal(("You died to Asteroid", "Score: 0"), (text("DeathMessage"), text("Score")));
        Assert.NotEqual(-50f, ship.transform.position.x);
        // The death message is gone after about three more seconds.
        run("wait 3.1");
        Assert.Null(find("DeathMessage"));
    }

    [Fact]
    public void AShotKillsTheShipAndNamesItsShooter()
    {
        // A client session left first must leave no player behind to be named by the host's ids.
        Program.Launch(false);
        // The client session targets the port the host uses next, then leaves with Escape.
        run("serverIP=127.0.0.1", "serverPort=7777", "playerName=Bob", "click Connect", "click Multiplayer 0", "wait 0.1", "key Escape", "wait 0.1");
        host();
        run("wait 5", "key Space", "wait 0.02");
        // Moves the ship one unit ahead of the shot, into its path.
        ship.transform.position = shots()[0].transform.position + new Vector3(0, 1, 0);
        run("wait 0.1");
        Assert.Equal("You died to Ann", text("DeathMessage"));
        Assert.Empty(shots());
    }

    [Fact]
    public void TheLeaderboardRanksPlayersByScore()
    {
        host();
        // Instantiated but not spawned over the network; the wait lets the game pick it up before
        // its name and score are set.
        var rival = Object.Instantiate(NetworkManager.Singleton.PlayerPrefab, new Vector3(0, 50, 0), Quaternion.identity).GetComponent<MPShipController>();
        run("wait 0.1");
        rival.PlayerName.Value = "Bob";
        rival.PlayerScore.Value = 2;
        // With one row shown, Bob with 2 ranks above Ann with 0.
        ship.numPositionsToDisplay = 1;
        run("wait 0.1");
        Assert.Equal("Leaderboard\n\n1. Bob - 2\n", text("Leaderboard"));
    }

    [Fact]
    public void ScoresSortHigherFirstThenHigherIdThenNulls()
    {
        GameObject player(int score, int id)
        {
            var obj = new GameObject("player");
            obj.AddComponent<MPShipController>().PlayerScore.Value = score;
            obj.GetComponent<MPShipController>().PlayerId.Value = id;
            return obj;
        }
        GameObject low = player(1, 0), tied = player(1, 2), high = player(3, 1);
        var players = new List<GameObject> { low, null, tied, high };
        players.Sort(MPController.compareScores);
        // The highest score comes first, the two players with score 1 follow by higher id (2
        // before 0), and null comes last.
        Assert.Equal(new[] { high, tied, low, null }, players);
    }

    [Fact]
    public void EscapeShutsTheNetworkDownAndReturnsToTheMenu()
    {
        host();
        // Held before Escape so this same manager can be checked afterwards.
        NetworkManager network = NetworkManager.Singleton;
        run("key Escape", "wait 0.1");
        Assert.False(network.IsServer);
        Assert.Equal("MainMenu", scene);
        // The port typed while hosting shows up again in the menu.
        Assert.Equal("7777", find("hostPort").GetComponent<InputField>().text);
    }

    [Fact]
    public void SingleplayerRestartAndMenuLoadTheirScenes()
    {
        Program.Launch(false);
        run("click Singleplayer");
        Assert.Equal(("SingleplayerGame", Options.gameModes.Singleplayer), (scene, Options.gameMode));
        // Changed by hand so the next step can check that Restart sets the mode back to
        // Singleplayer.
        Options.gameMode = Options.gameModes.Multiplayer;
        run("click Restart");
        Assert.Equal(Options.gameModes.Singleplayer, Options.gameMode);
        run("click Menu");
        Assert.Equal("MainMenu", scene);
    }

    [Fact]
    public void QuitGameLogsAndQuits()
    {
        bool quit = false;
        // Subscribed before launch so the quit event is caught.
        Application.quitting += () => quit = true;
        Program.Launch(false);
        run("click QuitGame");
        Assert.True(quit);
        Assert.Contains("QUIT", log.ToString());
    }
}
