/*
 * Moves one networked shot. On every peer, each frame adds the inherited velocity in world space
 * and the shot's own speed along its local up. The server publishes position and rotation and
 * destroys the shot after lifetime seconds. Clients snap to the server position whenever it
 * changes.
 */
using Unity.Netcode;
using UnityEngine;

public class MPShotController : NetworkBehaviour
{
    private Rigidbody2D rigidBody;

    public float mapXSize;
    public float mapYSize;

    public float speed;
    public float lifetime;

    public NetworkVariable<Vector3> Position = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector3> Rotation = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector2> Velocity = new NetworkVariable<Vector2>();
    public NetworkVariable<int> Owner = new NetworkVariable<int>();
    

    // Start is called before the first frame update
    void Start()
    {
        if (Options.initialized)
        {
            mapXSize = Options.Multiplayer["mapXSize"];
            mapYSize = Options.Multiplayer["mapYSize"];
        }

        if (NetworkManager.Singleton.IsServer)
        {
            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
            // The delayed destroy is scheduled on the server only.
            Destroy(this.gameObject, lifetime);
            
        }
        else
        {
            // Clients start from the server's values instead of the spawn transform.
            transform.position = Position.Value;
            transform.rotation = Quaternion.Euler(Rotation.Value);
            
        }

        Position.OnValueChanged += valueChanged;
    }

    // Update is called once per frame
    void Update()
    {
        transform.Translate(new Vector3(Velocity.Value.x, Velocity.Value.y, 0) * Time.deltaTime, Space.World);
        transform.Translate(Vector3.up * speed * Time.deltaTime);
        if (NetworkManager.Singleton.IsServer)
        {
            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
        }

    }

    void valueChanged(Vector3 oldValue, Vector3 newValue)
    {
        // Position changes correct drift from the local movement each frame.
        transform.position = Position.Value;
        transform.rotation = Quaternion.Euler(Rotation.Value);
    }
}
