/*
 * Sets up a multiplayer session when its scene starts: reads map and star settings from Options,
 * starts the network as dedicated server, host or client, has the server spawn the central
 * asteroid, and scatters decorative stars. Escape shuts the network down, resets the shared static
 * state and returns to the main menu. The static players list, map sizes and join counter are
 * shared with other scripts, and compareScores orders ships by score.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;

/// <summary>
/// Manages the multiplayer game, spawning asteroids, clouds, etc.
/// Also enables network transportation.
/// </summary>
public class MPController : MonoBehaviour
{
    /// <summary>
    /// Indexed by player id, as MPAsteroid reads it to credit a kill.
    /// </summary>
    public static List<GameObject> players = new List<GameObject>();
    public float numStars;
    /// <summary>
    /// Half-extents of the map: stars are placed within plus or minus these values, and MPAsteroid
    /// removes asteroids 10 units beyond them.
    /// </summary>
    public static float mapXSize;
    public static float mapYSize;

    public GameObject star;
    public GameObject Asteroid;
    public static int playerJoins;

    public float maxSize;
    public float minSize;

    // Start is called before the first frame update
    void Start()
    {
        if (Options.initialized)
        {
            numStars = Options.Multiplayer["numStars"];
            mapXSize = Options.Multiplayer["mapXSize"];
            mapYSize = Options.Multiplayer["mapYSize"];

            // A null graphics device means no rendering, which is how a dedicated server is
            // detected, matching the scene choice in Init.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                // Launching as dedicated server
                NetworkManager.Singleton.StartServer();
                print("Server Started");
            }
            else if (Options.Menu.ContainsKey("isHost"))
            {
                print("host");
                NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectAddress = "127.0.0.1";
                // int.Parse throws if the stored port text is not a whole number.
                NetworkManager.Singleton.GetComponent<UNetTransport>().ServerListenPort = int.Parse(Options.Menu["hostPort"]);
                NetworkManager.Singleton.StartHost();
            }
            else
            {
                print("client");
                NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectAddress = Options.Menu["serverIP"];
                NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectPort = int.Parse(Options.Menu["serverPort"]);
                NetworkManager.Singleton.StartClient();
            }
        } else
        {
            // When Options was not yet initialized, no network mode is started here.
            Options.Initialize();
        }

        // Only the server, dedicated or host, spawns the central asteroid.
        if (NetworkManager.Singleton.IsServer)
        {
            spawnCenterAsteroid();
        }

        // Stars are instantiated without Spawn, so each peer builds its own random layout.
        for (int i = 0; i < numStars; i++)
        {
            float size = Random.Range(minSize, maxSize);
            GameObject newStar = Instantiate(star, new Vector3(Random.Range(-mapXSize, mapXSize), Random.Range(-mapYSize, mapYSize), 0f), Quaternion.identity, transform);
            newStar.transform.localScale = Vector3.one * size;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            NetworkManager.Singleton.Shutdown();
            // The session's players go with it, so that the next session's ids index its own list.
            players.Clear();
            playerJoins = 0;
            SceneManager.LoadScene("MainMenu");
        }
    }

    private void spawnCenterAsteroid()
    {
        GameObject obj = Instantiate(Asteroid, Vector3.zero, Quaternion.identity);
        obj.GetComponent<MPAsteroid>().Size.Value = MPAsteroid.Sizes.Chungus;
        obj.GetComponent<NetworkObject>().Spawn();
    }

    /// <summary>
    /// Puts non-null ships before null ones, then higher score first, then higher PlayerId first;
    /// e.g. with scores 3 for x and 5 for y, y's score compared to x's gives 1, so y sorts ahead.
    /// </summary>
    public static int compareScores(GameObject x, GameObject y)
    {
        if (x == null)
        {
            if (y == null)
            {
                return 0;
            }
            else
                return 1;
        }
        else
        {
            if (y == null)
                return -1;
            else
            {
                int retval = y.GetComponent<MPShipController>().PlayerScore.Value.CompareTo(x.GetComponent<MPShipController>().PlayerScore.Value);
                if (retval != 0)
                {
                    return retval;
                }
                else
                {
                    return y.GetComponent<MPShipController>().PlayerId.Value.CompareTo(x.GetComponent<MPShipController>().PlayerId.Value);
                }
            }
        }
    }
}
