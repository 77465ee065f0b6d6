/*
 * Main-menu button handlers that load scenes and record the player's network choices in
 * Options.Menu and Options.Multiplayer, where MPController reads them when the multiplayer scene
 * starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity;

/// <summary>
/// Responsible for handling everything that occurs in the main menu.
/// This included logic for clicking on multiple buttons and the initial
/// values of all visible properties.
/// </summary>
public class MenuClickScript : MonoBehaviour
{
    public InputField serverIP;
    public InputField serverPort;
    public InputField hostPort;
    public InputField playerName;

    public void Start()
    {
        // Prefills each field from its stored value, or leaves it empty when the key is absent.
        serverIP.text = Options.Menu.ContainsKey("serverIP") ? Options.Menu["serverIP"] : "";
        serverPort.text = Options.Menu.ContainsKey("serverPort") ? Options.Menu["serverPort"] : "";
        hostPort.text = Options.Menu.ContainsKey("hostPort") ? Options.Menu["hostPort"] : "";
        playerName.text = Options.Menu.ContainsKey("playerName") ? Options.Menu["playerName"] : "";
    }

    public void Singleplayer()
    {
        Options.gameMode = Options.gameModes.Singleplayer;
        SceneManager.LoadScene("SingleplayerGame");
    }

    public void Multiplayer(int spawnLocation)
    {
        Options.gameMode = Options.gameModes.Multiplayer;
        Options.Menu["playerName"] = playerName.text.Trim();
        // Stored for the multiplayer scene to read; the value comes from the caller of this
        // handler.
        Options.Multiplayer["spawnLocation"] = spawnLocation;
        SceneManager.LoadScene("MultiplayerGame");
    }

    public void Connect()
    {
        Options.Menu["serverIP"] = serverIP.text.Trim();
        Options.Menu["serverPort"] = serverPort.text.Trim();
        // Without isHost, MPController starts as a client using the address and port stored here.
        Options.Menu.Remove("isHost");
    }
    
    public void Host()
    {
        Options.Menu["hostPort"] = hostPort.text.Trim();
        // The empty value is never read; MPController only checks that the key exists.
        Options.Menu["isHost"] = "";
    }

    public void Restart()
    {
        Options.gameMode = Options.gameModes.Singleplayer;
        SceneManager.LoadScene("SingleplayerGame");
    }

    public void Menu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void QuitGame()
    {
        print("QUIT");
        Application.Quit();
    }
}
