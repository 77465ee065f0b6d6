using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Decide which scene launch based on platform and load it.
/// </summary>
public class Init : MonoBehaviour
{
    public string menuSceneName;
    public string multiplayerSceneName;

    // Start is called before the first frame update
    void Start()
    {
        Options.Initialize();

        // A headless launch reports a Null graphics device, so it goes straight to the multiplayer
        // scene, which then starts a dedicated server.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            SceneManager.LoadScene(multiplayerSceneName);
        } else
        {
            SceneManager.LoadScene(menuSceneName);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
