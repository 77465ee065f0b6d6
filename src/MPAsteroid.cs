/*
 * Simulates each asteroid on the server and mirrors its motion to clients through network
 * variables. On the server, Start gives the asteroid its push or spin and seeds the variables,
 * Update rewrites them every frame and removes asteroids that drift past the map edge, and bullet
 * hits lower health, award score and split the asteroid. On clients, Start applies the spawned
 * values and the change handlers then copy each new value onto the transform and rigidbody. The
 * central Chungus has its position frozen and, on a repeating 5 to 15 second timer, ejects new Big
 * asteroids.
 */
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Describes the behavior of each asteroid.
/// </summary>
public class MPAsteroid : NetworkBehaviour
{
    /// <summary>
    /// Written only by the server; clients read them once in Start and then follow later changes
    /// through the handlers below.
    /// </summary>
    public NetworkVariable<Vector3> Position = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector3> Rotation = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector2> Velocity = new NetworkVariable<Vector2>();
    public NetworkVariable<float> AngularVelocity = new NetworkVariable<float>();
    public NetworkVariable<int> Health = new NetworkVariable<int>();
    /// <summary>
    /// Set by whoever creates the asteroid, before Spawn, and read in Start to pick scale,
    /// constraints and starting health.
    /// </summary>
    public NetworkVariable<Sizes> Size = new NetworkVariable<Sizes>();

    public GameObject asteroid;
    public int numSplit;
    public float minPush;
    public float maxPush;
    public float minTorque;
    public float maxTorque;

    private Rigidbody2D rb;

    /// <summary>
    /// Order matters: scale and health are computed from the numeric values, and splitting steps
    /// down one size.
    /// </summary>
    public enum Sizes { Small, Medium, Big, Chungus };

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        if (Size.Value == Sizes.Chungus)
        {
            transform.localScale = new Vector3(5f, 5f, 1f);
            rb.constraints = RigidbodyConstraints2D.FreezePosition;
            name = "BigChungus";
        }
        else
        {
            // Scale is 1/(3 - size): Small (0) gives 1/3, Medium (1) gives 1/2, Big (2) gives 1.
            transform.localScale = new Vector3(1f / (3 - (int)Size.Value), 1f / (3 - (int)Size.Value), 1f);
            rb.constraints = RigidbodyConstraints2D.None;
            name = $"{Size.Value} Asteroid";
            // Finds the central asteroid by the name assigned in the Chungus branch, so it must
            // already exist; other asteroids then pass through it.
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), GameObject.Find("BigChungus").GetComponent<Collider2D>());
        }

        if (NetworkManager.Singleton.IsServer)
        {
            if (Size.Value != Sizes.Chungus)
            {
                rb.AddForce(new Vector2(Random.Range(minPush, maxPush), Random.Range(minPush, maxPush)), ForceMode2D.Impulse);
                rb.AddTorque(Random.Range(minTorque, maxTorque));
            } else
            {
                rb.angularVelocity = 10f;
                // Starts the ejection chain; ejectAsteroid schedules the next call each time it
                // runs.
                StartCoroutine(Utilities.SetTimeout(Random.Range(5f, 15f), new Utilities.TaskCompletedCallBack(ejectAsteroid)));
            }

            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
            Velocity.Value = rb.velocity;
            AngularVelocity.Value = rb.angularVelocity;
            // Small gets 1 hit point, Medium 2, Big 3 and Chungus 1000.
            Health.Value = Size.Value <= Sizes.Big ? (int)(Size.Value + 1) : 1000;
        } else
        {
            transform.position = Position.Value;
            transform.rotation = Quaternion.Euler(Rotation.Value);
            rb.velocity = Velocity.Value;
            rb.angularVelocity = AngularVelocity.Value;

            // Subscribed after the initial values are applied, so each later server update
            // overwrites the local state.
            Position.OnValueChanged += onPositionChanged;
            Rotation.OnValueChanged += onRotationChanged;
            Velocity.OnValueChanged += onVelocityChanged;
            AngularVelocity.OnValueChanged += onAngularVelocityChanged;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
            Velocity.Value = rb.velocity;
            AngularVelocity.Value = rb.angularVelocity;

            // Removes an asteroid more than 10 units past either map half-extent, e.g. at x beyond
            // 60 when mapXSize is 50.
            if (Mathf.Abs(transform.position.x) > MPController.mapXSize + 10 || Mathf.Abs(transform.position.y) > MPController.mapYSize + 10)
            {
                Destroy(gameObject);
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (NetworkManager.Singleton.IsServer && collision.gameObject.tag == "Bullet")
        {
            // Every bullet hit costs one point, and the bullet is destroyed below whether or not
            // the asteroid dies.
            Health.Value--;

            if (Health.Value <= 0)
            {
                // The shot's Owner value is used as an index into MPController.players, so that
                // list must hold each ship at the position of its owner id.
                MPController.players[collision.gameObject.GetComponent<MPShotController>().Owner.Value].GetComponent<MPShipController>().PlayerScore.Value += 1;

                if (Size.Value > Sizes.Small)
                {
                    for (int i = 0; i < numSplit; i++)
                    {
                        GameObject obj = Instantiate(asteroid, new Vector3(transform.position.x + Random.Range(-1f, 1f), transform.position.y + Random.Range(-1f, 1f), transform.position.z), Quaternion.Euler(0, 0, Random.Range(0f, 360f)));
                        // Each child starts one size smaller; a Chungus that runs out of health
                        // splits into Big asteroids.
                        obj.GetComponent<MPAsteroid>().Size.Value = Size.Value - 1;
                        obj.GetComponent<NetworkObject>().Spawn();
                    }
                }

                // A destroyed Big asteroid is also replaced by a new Big one at the origin,
                // besides its children.
                if (Size.Value == Sizes.Big)
                {
                    GameObject obj = Instantiate(asteroid, Vector3.zero, Quaternion.identity);
                    obj.GetComponent<MPAsteroid>().Size.Value = Size.Value;
                    obj.GetComponent<NetworkObject>().Spawn();
                }

                Destroy(gameObject);
            }

            Destroy(collision.gameObject);
        }
    }

    private void onPositionChanged(Vector3 oldPos, Vector3 newPos)
    {
        transform.position = newPos;
    }

    private void onRotationChanged(Vector3 oldRot, Vector3 newRot)
    {
        transform.rotation = Quaternion.Euler(newRot);
    }

    private void onVelocityChanged(Vector2 oldVel, Vector2 newVel)
    {
        rb.velocity = newVel;
    }

    private void onAngularVelocityChanged(float oldVel, float newVel)
    {
        rb.angularVelocity = newVel;
    }

    private void ejectAsteroid()
    {
        // Rescheduled before spawning, so ejections keep coming every 5 to 15 seconds while this
        // object runs the coroutine.
        StartCoroutine(Utilities.SetTimeout(Random.Range(5f, 15f), new Utilities.TaskCompletedCallBack(ejectAsteroid)));
        GameObject obj = Instantiate(asteroid, new Vector3(transform.position.x + Random.Range(-1f, 1f), transform.position.y + Random.Range(-1f, 1f), transform.position.z), Quaternion.Euler(0, 0, Random.Range(0f, 360f)));
        obj.GetComponent<MPAsteroid>().Size.Value = Sizes.Big;
        obj.GetComponent<NetworkObject>().Spawn();
    }
}
