/*
 * Runs one networked player ship. The owning client reads input, moves the ship and clamps it to
 * the map, then sends its position, rotation and velocity to the server by RPC. The server writes
 * those into network variables, and every non-owner copy applies them each frame. The server also
 * assigns the player id, gives a five-second spawn shield, spawns shots, and on a bullet or
 * asteroid hit moves the ship to a random spot, zeroes its score and broadcasts the respawn.
 * Change callbacks keep the name label, shield object, object name and score text in step with the
 * network variables.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class MPShipController : NetworkBehaviour
{
    private Rigidbody2D rb;
    GameObject shield;
    public float rotateSpeed = 10;
    public float thrust = 1;
    public float boostThrust = 1;

    public GameObject MPShot;
    public Text playerNameText;
    public Text playerScoreText;
    public Text leaderboardText;
    /// <summary>
    /// Upper limit on rows in the leaderboard; rows also stop at the first null entry.
    /// </summary>
    public int numPositionsToDisplay;
    public Text deathMessage;

    public GameObject tempAsteroid;

    public float fireDelay;
    /// <summary>
    /// Earliest Time.time at which the owner may fire again.
    /// </summary>
    private float nextFire = 0.0f;

    public float mapXSize;
    public float mapYSize;

    public NetworkVariable<Vector3> Position = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector3> Rotation = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector2> Velocity = new NetworkVariable<Vector2>();
    public NetworkVariable<FixedString64Bytes> PlayerName = new NetworkVariable<FixedString64Bytes>();
    public NetworkVariable<int> PlayerId = new NetworkVariable<int>();
    public NetworkVariable<int> PlayerScore = new NetworkVariable<int>();
    public NetworkVariable<bool> ShieldEnabled = new NetworkVariable<bool>();


    // Start is called before the first frame update
    void Start()
    {
        if (Options.initialized)
        {
            // Map sizes come from the options when set; otherwise the inspector values stay.
            mapXSize = Options.Multiplayer["mapXSize"];
            mapYSize = Options.Multiplayer["mapYSize"];
        }
        else
        {
            Options.gameMode = Options.gameModes.Multiplayer;
        }


        // The Rigidbody2D must be fetched before the spawn SubmitPositionServerRpc call below,
        // which reads rb.velocity.
        rb = GetComponent<Rigidbody2D>();

        shield = transform.GetChild(1).gameObject;

        if (IsOwner)
        {
            Camera.main.GetComponent<CameraController>().myShip = this.gameObject;
            GameObject.Find("Minimap").GetComponent<CameraController>().myShip = this.gameObject;
            SubmitNameServerRpc(Options.Menu["playerName"]);
            playerNameText.text = Options.Menu["playerName"];
            playerScoreText = GameObject.Find("Score").GetComponent<Text>();
            GetComponentInChildren<Canvas>().worldCamera = Camera.main;
            transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(0, 255, 0, 100);

            // Spawn points are the corners of a box at half the map size. For example, with
            // mapXSize 100 and mapYSize 60, case 0 gives (-50, 30). Any other value keeps the
            // prefab position.
            switch (Options.Multiplayer["spawnLocation"])
            {
                case (0):
                    transform.position = new Vector3(-mapXSize / 2, mapYSize / 2, 0);
                    break;
                case (1):
                    transform.position = new Vector3(mapXSize / 2, mapYSize / 2, 0);
                    break;
                case (2):
                    transform.position = new Vector3(-mapXSize / 2, -mapYSize / 2, 0);
                    break;
                case (3):
                    transform.position = new Vector3(mapXSize / 2, -mapYSize / 2, 0);
                    break;
                default:
                    break;
            }

            SubmitPositionServerRpc(transform.position, transform.rotation, rb.velocity);

            deathMessage = GameObject.Find("Main Camera/Canvas/DeathMessage").GetComponent<Text>();
            leaderboardText = GameObject.Find("Main Camera/Canvas/Leaderboard").GetComponent<Text>();

            // The score callback is only hooked up on the owner, since only the owner has the HUD
            // score text.
            PlayerScore.OnValueChanged += playerScoreChanged;
        }
        else
        {
            playerNameText.text = PlayerName.Value.ToString();
            transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(255, 0, 0, 100);
        }

        name = string.Format("player {0}", PlayerId.Value);
        MPController.players.Add(this.gameObject);

        if (NetworkManager.Singleton.IsServer)
        {
            // The spawn shield blocks shooting in Update. The EdgeCollider2D is switched on only
            // when the shield drops five seconds later.
            ShieldEnabled.Value = true;

            StartCoroutine(Utilities.SetTimeout(5, () =>
            {
                ShieldEnabled.Value = false;
                GetComponent<EdgeCollider2D>().enabled = true;
            }));

            // Ids come from a server-side join counter, so the first three joins get 0, 1 and 2.
            PlayerId.Value = MPController.playerJoins;
            MPController.playerJoins += 1;
        }

        // Applies the current shield state once; later changes arrive through
        // ShieldEnabledChanged.
        shield.SetActive(ShieldEnabled.Value);


        PlayerName.OnValueChanged += playerNameChanged;
        ShieldEnabled.OnValueChanged += ShieldEnabledChanged;
        PlayerId.OnValueChanged += playerIdChanged;
        

    }

    void Update()
    {
        if (IsOwner)
        {
            Move();
            UpdateLeaderboard();
            // shoot
            if (Input.GetKeyDown(KeyCode.Space) && !ShieldEnabled.Value && Time.time > nextFire)
            {
                Shoot();
                // For example, with fireDelay 0.5 and a shot at t=10, the next shot needs
                // Time.time above 10.5.
                nextFire = Time.time + fireDelay;
            }
        }
        else
        {
            // Non-owners only mirror the server's network variables; they apply no input of their
            // own.
            transform.position = Position.Value;
            transform.rotation = Quaternion.Euler(Rotation.Value);
            rb.velocity = Velocity.Value;
        }
    }

    void Move()
    {
        transform.Rotate(new Vector3(0, 0, -Input.GetAxis("Horizontal")) * rotateSpeed * Time.deltaTime);
        // Forward force is (thrust + boostThrust × Boost axis) × Vertical axis × deltaTime. With
        // thrust 1, boostThrust 1 and both axes at 1, that is 2 × deltaTime along local up.
        rb.AddRelativeForce(new Vector2(0, thrust + (boostThrust * Input.GetAxis("Boost"))) * Input.GetAxis("Vertical") * Time.deltaTime);
        // Clamps to ±mapXSize and ±mapYSize, twice the spawn offsets, and zeroes only the velocity
        // component on the axis that hit the edge.
        if (transform.position.x > mapXSize)
        {
            transform.position = new Vector3(mapXSize, transform.position.y, 0);
            rb.velocity = new Vector2(0, rb.velocity.y);
        }
        else if (transform.position.x < -mapXSize)
        {
            transform.position = new Vector3(-mapXSize, transform.position.y, 0);
            rb.velocity = new Vector2(0, rb.velocity.y);
        }
        if (transform.position.y > mapYSize)
        {
            transform.position = new Vector3(transform.position.x, mapYSize, 0);
            rb.velocity = new Vector2(rb.velocity.x, 0);
        }
        else if (transform.position.y < -mapYSize)
        {
            transform.position = new Vector3(transform.position.x, -mapYSize, 0);
            rb.velocity = new Vector2(rb.velocity.x, 0);
        }
        SubmitPositionServerRpc(transform.position, transform.rotation, rb.velocity);
    }
    [ServerRpc]
    void SubmitPositionServerRpc(Vector3 position, Quaternion rotation, Vector2 velocity)
    {
        Position.Value = position;
        Rotation.Value = rotation.eulerAngles;
        Velocity.Value = velocity;
    }

    void UpdateLeaderboard()
    {
        string temp = "Leaderboard\n\n";
        // Sorts a copy so the shared MPController.players order is left unchanged.
        List<GameObject> leaderboardPlayers = new List<GameObject>(MPController.players);
        print(leaderboardPlayers.Count);
        leaderboardPlayers.Sort(MPController.compareScores);
        for (int i = 0; i < leaderboardPlayers.Count; i += 1)
        {
            // A destroyed player object compares equal to null in Unity, so the list ends at the
            // first removed player.
            if (i >= numPositionsToDisplay || leaderboardPlayers[i] == null) 
            {
                break; 
            }
            // Each row reads as "1. name - score", ranked by MPController.compareScores.
            temp += string.Format("{0}. {1} - {2}\n", i+1, leaderboardPlayers[i].GetComponent<MPShipController>().PlayerName.Value, leaderboardPlayers[i].GetComponent<MPShipController>().PlayerScore.Value);
            print(temp);
        }
        leaderboardText.text = temp;
        
    }

    void Shoot()
    {
        // The shot starts 5 units ahead along the ship's local up and carries the ship's velocity.
        SubmitShotServerRpc(transform.TransformPoint(Vector3.up * 5), transform.rotation, rb.velocity);
    }
    [ServerRpc]
    void SubmitShotServerRpc(Vector3 position, Quaternion rotation, Vector2 velocity)
    {
        var shot = Instantiate(MPShot, position, rotation);
        // Spawn(false) means the shot is not destroyed with the scene. Velocity and Owner are set
        // afterwards and replicate as network variable changes.
        shot.GetComponent<NetworkObject>().Spawn(false);
        shot.GetComponent<MPShotController>().Velocity.Value = velocity;
        shot.GetComponent<MPShotController>().Owner.Value = PlayerId.Value;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Hits are resolved only on the server; clients learn of them through RespawnClientRpc.
        if (NetworkManager.Singleton.IsServer)
        {
            if (collision.tag == "Bullet" || collision.tag == "Asteroid")
            {

                // The respawn point is anywhere inside the clamped play area, not a corner.
                transform.position = new Vector3(Random.Range(-mapXSize, mapXSize), Random.Range(-mapYSize, mapYSize), 0);
                transform.rotation = Quaternion.identity;
                rb.velocity = Vector3.zero;
                Position.Value = transform.position;
                Rotation.Value = transform.rotation.eulerAngles;
                Velocity.Value = rb.velocity;
                PlayerScore.Value = 0;
                FixedString64Bytes deathName;
                if (collision.tag == "Bullet")
                {
                    // The shooter is found by using the shot's Owner id as an index into
                    // MPController.players.
                    deathName = MPController.players[collision.gameObject.GetComponent<MPShotController>().
                    Owner.Value].GetComponent<MPShipController>().PlayerName.Value;
                    Destroy(collision.gameObject);
                } else
                {
                    deathName = "Asteroid";
                }
                RespawnClientRpc(transform.position, transform.rotation, rb.velocity, deathName);
            }
            
        }
    }

    [ServerRpc]
    void SubmitNameServerRpc(FixedString64Bytes name)
    {
        PlayerName.Value = name;
    }

    void playerNameChanged(FixedString64Bytes lastName, FixedString64Bytes newName)
    {
        playerNameText.text = newName.ToString();
    }


    [ClientRpc]
    void RespawnClientRpc(Vector3 position, Quaternion rotation, Vector2 velocity, FixedString64Bytes deathName)
    {
        transform.position = position;
        transform.rotation = rotation;
        rb.velocity = velocity;


        if (IsOwner)
        {
            // Only the dead player's own client shows the message, and only for three seconds.
            deathMessage.text = string.Format("You died to {0}", deathName);
            deathMessage.gameObject.SetActive(true);
            StartCoroutine(Utilities.SetTimeout(3, () =>
            {
                deathMessage.gameObject.SetActive(false);

            }) );
            
        }

        
    }

    void ShieldEnabledChanged(bool oldActive, bool newActive)
    {
        shield.SetActive(newActive);
    }

    void playerIdChanged(int oldId, int newId)
    {
        // Keeps the object name matching the id, which the server may set after this client's
        // Start.
        name = string.Format("player {0}", newId);

    }

    void playerScoreChanged(int oldScore, int newScore) {
        if(IsOwner) {
            playerScoreText.text = string.Format("Score: {0}", newScore);
        }
    }

}
