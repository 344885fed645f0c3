/*
 * Runs an endless runner in which the player keeps accelerating forward while ground blocks are
 * spawned ahead at loadPos and destroyed once they fall behind. Each frame Update reads keys,
 * moves the CharacterController, extends and trims the terrain, runs the active challenges and
 * refreshes the HUD text. Every RENDER_TIME seconds the challenge flags in whichChallenge are
 * copied into delayChallenge and one random index is set anew, so each pick is shown as upcoming
 * for one period and as current for the next. Falling far below the spawn height, or touching a
 * trigger with the checked name, reloads the menu scene.
 */
using System.Collections;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour
{
    // ----- constants ----------------
    private int MAX_JUMPS = 3;
    private float JUMP_HEIGHT = 10f;

    private float START_SPEED = 5f;
    private float FALL_FAST_SPEED = 30f; // desired max fall rate
    private float LR_SENSITIVITY = 0.3f;
    private float LR_FRICTION = 0.4f; // friction amnt if not moving already
    private float FOG_DENSITY = 0.03f;
    private float FOG_ELASTICITY = 0.7f;
    /// <summary>
    /// Seconds of look-ahead: ground is kept about velocity.z times this far ahead, and challenges
    /// rotate once per this many seconds.
    /// </summary>
    private float RENDER_TIME = 14;

    public Color fogColor;
    int render_range;

    // ---------- positions -----------
    float currentTime;
    float challengeTime;
    float numJumpsLeft;
    Vector3 velocity;
    Vector3 acceleration;

    /// <summary>
    /// Spot where the next ground block goes; its x and y drift under the sliding and shifting
    /// challenges, and ball spawns and the death height are measured from it.
    /// </summary>
    Vector3 loadPos;
    public Transform groundBlock;
    /// <summary>
    /// Blocks are appended with rising z, so index 0 is the oldest and furthest behind.
    /// </summary>
    ArrayList platformList;

    public Transform deathBall;
    ArrayList deathBallList;

    //------- challenges -------
    public Text currentScore;
    public Text displayChallenge;
    /// <summary>
    /// Flag per challenge index. Balls and terrain offsets read this list directly, while fog and
    /// friction read delayChallenge, which holds the previous period's flags.
    /// </summary>
    ArrayList whichChallenge;
    ArrayList delayChallenge;
    ArrayList namedChallenge;

    void Start()
    {
        currentTime = 0;
        challengeTime = 0;
        render_range = Convert.ToInt32(START_SPEED * RENDER_TIME);
        numJumpsLeft = MAX_JUMPS;
        velocity = new Vector3(0, 0, START_SPEED);
        loadPos = new Vector3(transform.localPosition.x, transform.localPosition.y - 2, transform.localPosition.z);
        acceleration = new Vector3(0, -9.8f, 0.1f);

        // generate under and around the player to allow for room
        platformList = new ArrayList();
        // With render_range 5 * 14 = 70, this places 14 blocks at offsets 0, 5, ..., 65 and leaves
        // loadPos 70 ahead of the player.
        while (loadPos.z - transform.localPosition.z < render_range)
        {
            Transform t = Instantiate(groundBlock);
            float x = loadPos.x;
            float y = loadPos.y;
            float z = loadPos.z;
            loadPos = loadPos + new Vector3(0, 0, 5);
            t.localPosition = new Vector3(x, y, z);
            platformList.Add(t);
        }

        deathBallList = new ArrayList();

        Camera.main.backgroundColor = fogColor;
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = FOG_DENSITY;

        setUpChallenges();
        updateScoreCard();
        updateChallengeCard();
    }

    void Update()
    {
        CharacterController controller = GetComponent<CharacterController>();
        currentTime = currentTime + Time.deltaTime;
        challengeTime = challengeTime + Time.deltaTime;

        // movement using keys
        render_range = Convert.ToInt32(velocity.z * RENDER_TIME + acceleration.z * RENDER_TIME * RENDER_TIME * Time.deltaTime);
        getPlayerMovement();
        // Velocity is applied before acceleration is added, so key input from this frame moves the
        // player at once, and forward speed rises by 0.1 per second.
        controller.Move(velocity * Time.deltaTime);
        velocity = velocity + acceleration * Time.deltaTime;

        // reset jumps when grounded
        if (controller.isGrounded)
        {
            numJumpsLeft = MAX_JUMPS;
            velocity.y = 0;
        }

        // check if to create new block
        generateTerrains();

        // ---- challenges
        if ((bool)whichChallenge[0])
        {
            //  ------ generate balls ------
            if (deathBallList.Count < 10)
            {
                Transform t = Instantiate(deathBall);
                float x = loadPos.x + UnityEngine.Random.Range(-12, 13) / 4.0f;
                float y = loadPos.y + UnityEngine.Random.Range(4, 40) / 4.0f;
                float z = loadPos.z + UnityEngine.Random.Range(0, 10) / 3.0f;
                t.localPosition = new Vector3(x, y, z);
                deathBallList.Add(t);
            }

            // --------- collection balls ----------
            Vector3 pos = ((Transform)deathBallList[0]).transform.localPosition;
            if (pos.z < transform.localPosition.z - 5)
            {
                Destroy(((Transform)deathBallList[0]).gameObject);
                deathBallList.RemoveAt(0);
            }
        }
        if ((bool)delayChallenge[3])
        {
            // Density eases toward its target, closing 30% of the gap per second: from 0.03 toward
            // 0.09 it reaches 0.09 - 0.06 * 0.7 = 0.048 after one second.
            RenderSettings.fogDensity = FOG_DENSITY * 3 + Mathf.Pow(FOG_ELASTICITY, Time.deltaTime) * (RenderSettings.fogDensity - FOG_DENSITY * 3);
        }
        else
        {
            RenderSettings.fogDensity = FOG_DENSITY + Mathf.Pow(FOG_ELASTICITY, Time.deltaTime) * (RenderSettings.fogDensity - FOG_DENSITY);
        }

        // The flags that were upcoming become current, and one random index from 0 to 4 becomes
        // the next upcoming challenge.
        if (challengeTime > RENDER_TIME)
        {
            challengeTime = 0;
            // update which challenge (for a random challenge, only one at a time so only update from 1 to 5)
            for (int i = 0; i < whichChallenge.Count; i++)
            {
                delayChallenge[i] = whichChallenge[i];
                whichChallenge[i] = false;
            }
            whichChallenge[UnityEngine.Random.Range(0, whichChallenge.Count)] = true;

            updateChallengeCard();
        }

        //-------- score card -----
        updateScoreCard();

        // kill off yourself (refresh scene)
        if (transform.localPosition.y < loadPos.y - 30)
        {
            killPlayer();
        }

    }

    void OnTriggerEnter(Collider other)
    {
        // Instantiate names copies with a (Clone) suffix, so only spawned instances of an object
        // with that name trigger death.
        if (other.transform.gameObject.name == "FlyingDeathCube(Clone)")
        {
            killPlayer();
        }
    }

    void generateTerrains()
    {
        // if player is too close, need to add in new ground block
        if (loadPos.z - transform.localPosition.z < render_range)
        {
            Transform t = Instantiate(groundBlock);

            // ---------- positions ---------
            float x = loadPos.x;
            float y = loadPos.y;
            float z = loadPos.z;
            // Gaps grow with speed: at velocity.z 5 and a roll of 50 the next block is 5 + 2.5 =
            // 7.5 ahead.
            loadPos = loadPos + new Vector3(0, 0, 5 + velocity.z * (UnityEngine.Random.Range(0, 100) / 100.0f));
            if ((bool)whichChallenge[1])
            {
                // Steps of 0.05 from -5 up to 4.95.
                float deltaY = UnityEngine.Random.Range(-100, 100) / 20.0f;
                y = y + deltaY;
                // The offset is carried into loadPos, so heights random-walk rather than returning
                // to a base level.
                loadPos = loadPos + new Vector3(0, deltaY, 0);
            }
            if ((bool)whichChallenge[2])
            {
                // Uses the same 0.05-step range as deltaY, applied sideways.
                float deltaX = UnityEngine.Random.Range(-100, 100) / 20.0f;
                x = x + deltaX;
                loadPos = loadPos + new Vector3(deltaX, 0, 0);
            }
            // ----------- end of positions ------
            t.localPosition = new Vector3(x, y, z);
            platformList.Add(t);
        }

        // --------- collect tiles no longer in range
        Vector3 pos = ((Transform)platformList[0]).transform.localPosition;
        if (pos.z < transform.localPosition.z - 5)
        {
            // The passed block leaves the scene as well as the list.
            Destroy(((Transform)platformList[0]).gameObject);
            platformList.RemoveAt(0);
        }
    }

    void updateScoreCard()
    {
        currentScore.text = "SCORE: " + Convert.ToInt32(transform.localPosition.z);
    }

    void updateChallengeCard()
    {
        string result = "CURRENT CHALLENGES:";
        // Current challenges come from delayChallenge and upcoming ones from whichChallenge.
        for (int i = 0; i < delayChallenge.Count; i++)
        {
            if ((bool)delayChallenge[i])
            {
                result = result + "\n  " + namedChallenge[i];
            }
        }
        result = result + "\n\nUPCOMMING CHALLENGES:";
        for (int i = 0; i < whichChallenge.Count; i++)
        {
            // only display currently selected things
            if ((bool)whichChallenge[i])
            {
                result = result + "\n  " + namedChallenge[i];
            }
        }

        displayChallenge.text = result;
    }

    void killPlayer()
    {
        SceneManager.LoadScene("MenuScene");
    }

    void setUpChallenges()
    {
        // life, shift, fall, fog, move
        whichChallenge = new ArrayList();
        // Five flags start off, so no challenge is active during the first period.
        for (int i = 0; i <= 4; i++)
        {
            whichChallenge.Add(false);
        }
        delayChallenge = new ArrayList();
        for (int i = 0; i <= whichChallenge.Count; i++)
        {
            delayChallenge.Add(false);
        }
        namedChallenge = new ArrayList();
        namedChallenge.Add("DEATH CUBE WALL");
        namedChallenge.Add("SHIFTING EARTH");
        namedChallenge.Add("SLIDING EARTH");
        namedChallenge.Add("DEEP FOG");
        namedChallenge.Add("INFINITE MOMENTUM");
    }

    void getPlayerMovement()
    {
        // jump
        if (Input.GetKeyDown(KeyCode.W) && numJumpsLeft > 0)
        {
            numJumpsLeft--;
            velocity.y = velocity.y + JUMP_HEIGHT;
        }

        // left and right
        if (Input.GetKey(KeyCode.A))
        {
            velocity = velocity + new Vector3(-1 * LR_SENSITIVITY, 0, 0);
        }
        // go in reverse to move back player back to centre
        else if (!Input.GetKey(KeyCode.D) && !(bool)delayChallenge[4])
        {
            // With both keys up this half and the one below decay sideways speed by 0.4 per second.
            velocity.x = velocity.x * Mathf.Pow(LR_FRICTION, Time.deltaTime / 2);
        }

        if (Input.GetKey(KeyCode.D))
        {
            velocity = velocity + new Vector3(LR_SENSITIVITY, 0, 0);
        }
        // go in reverse to move back player back to centre
        else if (!Input.GetKey(KeyCode.A) && !(bool)delayChallenge[4])
        {
            velocity.x = velocity.x * Mathf.Pow(LR_FRICTION, Time.deltaTime / 2);
        }

        // go downwards fast
        if (Input.GetKey(KeyCode.S))
        {
            // Adds 30 units per second squared of downward acceleration on top of gravity while S
            // is held.
            velocity = velocity + new Vector3(0, -1 * FALL_FAST_SPEED * Time.deltaTime, 0);
        }
    }
}
