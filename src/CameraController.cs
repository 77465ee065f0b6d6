using UnityEngine;

/// <summary>
/// Keeps the camera it sits on over the player's ship.
/// </summary>
public class CameraController : MonoBehaviour
{
    public GameObject myShip;

    // LateUpdate runs after the ship has moved in this frame, so the camera does not lag behind it.
    void LateUpdate()
    {
        if (myShip != null)
        {
            transform.position = new Vector3(myShip.transform.position.x, myShip.transform.position.y, transform.position.z);
        }
    }
}
