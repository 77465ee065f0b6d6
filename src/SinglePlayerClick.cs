using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handling all the logic in the Main Screen.
/// </summary>
public class SinglePlayerClick : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// This restarts in singleplayer mode and overwrites any multiplayer mode left from an earlier
    /// match.
    /// </summary>
    public void Restart()
    {
        Options.gameMode = Options.gameModes.Singleplayer;
        SceneManager.LoadScene("SingleplayerGame");
    }

    public void Menu()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
