/*
 * Drives the game through the engine loop and checks its behaviour. Each test rebuilds the scenes,
 * steps 1/50 s frames with chosen keys, and reads or writes PlayerManager's private fields by
 * reflection. Several tests set challenge flags or the challenge timer directly instead of waiting
 * for them. They then compare positions, velocities, fog and texts with figures worked out frame
 * by frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static, so these run one after another in one class.
public class GameTests
{
    /// <summary>
    /// Every frame with no keys releases all keys, which is what GetKeyUp sees in the following
    /// frame.
    /// </summary>
    static void Frames(int count, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(Program.FRAME, keys);
        }
    }

    // Starts the program's scenes and plays from the menu into the first frame of GameScene.
    static void Play()
    {
        Program.SetUpScenes();
        Frames(1, KeyCode.Space);
        // The first frame without Space is the release that loads GameScene, which opens at the
        // end of that frame. The second frame runs GameScene's Start and first Update.
        Frames(2);
    }

    static PlayerManager Player => GameObject.Find("Player").GetComponent<PlayerManager>();
    static Vector3 Position => Player.transform.localPosition;
    static bool InMenu => GameObject.Find("Menu") != null;

    /// <summary>
    /// Only private instance fields are found. A missing name gives null, and Get then throws.
    /// </summary>
    static FieldInfo Field(string name) => typeof(PlayerManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
    static object Get(string name) => Field(name).GetValue(Player);
    /// <summary>
    /// The ArrayList returned is the player's own list, so writing to an index changes the game, as
    /// the challenge tests do.
    /// </summary>
    static ArrayList List(string name) => (ArrayList)Get(name);
    static Vector3 Velocity => (Vector3)Get("velocity");
    /// <summary>
    /// Clones are named with "(Clone)" after the original's name, so this counts only copies made
    /// by Instantiate that are still in the scene.
    /// </summary>
    static int InScene(string name) => ((List<GameObject>)typeof(SceneManager).GetField("objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count(o => o.name == name);

    [Fact]
    public void ReleasingSpaceInTheMenuStartsTheGame()
    {
        Program.SetUpScenes();
        Frames(1, KeyCode.W);
        Frames(3, KeyCode.Space);
        Assert.True(InMenu);
        // Space held in the previous frame but not in this one counts as the release. The game
        // scene opens at the end of this frame.
        Frames(1);
        Assert.False(InMenu);
        Assert.NotNull(GameObject.Find("Player"));
    }

    [Fact]
    public void PlayerRunsFasterOnGroundLaidAhead()
    {
        Play();
        // Play has already run one game frame, so 499 more make 500 frames, which is 10 s.
        Frames(499);
        // 10 s at 5 units a second, plus 0.1 a second more each second.
        Assert.InRange(Position.z, 54.9f, 55.1f);
        // A resting controller's centre is 1 above the top face it landed on, so 1.5 means a face
        // at 0.5.
        Assert.Equal(1.5f, Position.y, 3);
        Assert.Equal("SCORE: 55", Player.currentScore.text);
        Transform farthest = (Transform)List("platformList")[^1];
        Assert.True(farthest.localPosition.z > Position.z + 60);
        // Passed blocks leave the scene too.
        Assert.Equal(List("platformList").Count, InScene("GroundBlock(Clone)"));
    }

    [Fact]
    public void WJumpsThreeTimesBeforeLanding()
    {
        Play();
        // Thirty frames let the player land first, so ground is the resting height.
        Frames(30);
        float ground = Position.y;
        for (int press = 0; press < 4; press++)
        {
            // A press lasts one frame and is followed by one released frame, so GetKeyDown fires
            // on every press. Holding W for eight frames would count only once.
            Frames(1, KeyCode.W);
            Frames(1);
        }
        // Three jumps of 10, less eight frames of gravity: the fourth press adds nothing.
        Assert.Equal(30 - 8 * 9.8f / 50, Velocity.y, 3);
        Assert.True(Position.y > ground + 1);
        Frames(500);
        Assert.Equal(ground, Position.y, 3);
        // The value is compared boxed, so this passes only if the field holds the float 3.
        Assert.Equal(3f, Get("numJumpsLeft"));
    }

    [Fact]
    public void ADStrafeWithFrictionAndSPullsDown()
    {
        Play();
        Frames(5, KeyCode.A);
        float left = Velocity.x;
        Assert.True(left < -1);
        Frames(50);
        // One second with no keys leaves about 40% of the sideways speed.
        Assert.InRange(Velocity.x, left * 0.41f, left * 0.39f);
        Assert.True(Position.x < 0);
        Frames(10, KeyCode.D);
        Assert.True(Velocity.x > 1);

        Frames(1, KeyCode.W);
        float up = Velocity.y;
        Frames(5, KeyCode.S);
        // Holding S adds 30 per second of downward pull on top of gravity's 9.8. Five frames
        // therefore lower the vertical speed by 5 × 39.8 / 50 = 3.98.
        Assert.Equal(up - 5 * (9.8f + 30) / 50, Velocity.y, 3);
    }

    [Fact]
    public void EveryFourteenSecondsTheAnnouncedChallengeBecomesCurrent()
    {
        Play();
        // With the timer at 14, the next frame reaches the fourteen-second mark without waiting
        // 700 frames.
        Field("challengeTime").SetValue(Player, 14f);
        Frames(1);
        int announced = List("whichChallenge").IndexOf(true);
        string name = (string)List("namedChallenge")[announced];
        Assert.Equal("CURRENT CHALLENGES:\n\nUPCOMMING CHALLENGES:\n  " + name, Player.displayChallenge.text);
        Assert.Equal(1, List("whichChallenge").Cast<bool>().Count(b => b));

        Field("challengeTime").SetValue(Player, 14f);
        Frames(1);
        Assert.StartsWith("CURRENT CHALLENGES:\n  " + name + "\n\nUPCOMMING CHALLENGES:\n  ", Player.displayChallenge.text);
        // At the next mark, the announced challenge moves to current through delayChallenge and a
        // new one is announced. Exactly one announced flag stays set.
        Assert.True((bool)List("delayChallenge")[announced]);
        Assert.Equal(1, List("whichChallenge").Cast<bool>().Count(b => b));
    }

    [Fact]
    public void DeathCubeWallLaysTenCubesAtTheGroundsEnd()
    {
        Play();
        // Index 0 is the death-cube wall. Setting its flag directly lets the wall be laid within
        // 30 frames.
        List("whichChallenge")[0] = true;
        Frames(30);
        ArrayList cubes = List("deathBallList");
        Assert.Equal(10, cubes.Count);
        foreach (Transform cube in cubes)
        {
            Assert.Equal("FlyingDeathCube(Clone)", cube.gameObject.name);
            Assert.True(cube.localPosition.z > Position.z + 60);
            // Each cube is moved 10 behind and 100 to the side, so it counts as passed without
            // ever being touched.
            cube.localPosition = Position + new Vector3(100, 0, -10);
        }
        // Passed cubes leave the scene as new ones are laid.
        Frames(10);
        Assert.Equal(List("deathBallList").Count, InScene("FlyingDeathCube(Clone)"));
    }

    [Fact]
    public void ShiftingAndSlidingEarthMoveNewBlocks()
    {
        Play();
        // These flags turn on challenges 1 and 2. 400 frames lay enough new blocks that some are
        // offset in y and some in x.
        List("whichChallenge")[1] = true;
        List("whichChallenge")[2] = true;
        Frames(400);
        Transform[] blocks = List("platformList").Cast<Transform>().ToArray();
        Assert.Contains(blocks, b => b.localPosition.y != 0);
        Assert.Contains(blocks, b => b.localPosition.x != 0);
    }

    [Fact]
    public void DeepFogThickensWhileCurrentAndClearsAfter()
    {
        Play();
        List("delayChallenge")[3] = true;
        Frames(50);
        // One second closes 30% of the gap to 0.09.
        Assert.Equal(0.09f - 0.7f * 0.06f, RenderSettings.fogDensity, 3);
        List("delayChallenge")[3] = false;
        Frames(50);
        // Clearing moves 30% of the gap per second toward 0.03. The gap from 0.048 is 0.018, so
        // 0.7 × 0.018 of it remains above 0.03.
        Assert.Equal(0.03f + 0.7f * 0.018f, RenderSettings.fogDensity, 3);
    }

    [Fact]
    public void InfiniteMomentumKeepsSidewaysSpeed()
    {
        Play();
        List("delayChallenge")[4] = true;
        Frames(5, KeyCode.D);
        Frames(50);
        // Five frames of D reach a sideways speed of 1.5, and fifty frames with no keys lose none
        // of it.
        Assert.Equal(1.5f, Velocity.x, 3);
    }

    [Fact]
    public void FallingOrTouchingADeathCubeOpensTheMenu()
    {
        Play();
        // Holding A for six seconds carries the player off the side of the ground, and the fall
        // opens the menu.
        Frames(300, KeyCode.A);
        Assert.True(InMenu);

        Frames(1, KeyCode.Space);
        Frames(2);
        Transform cube = Object.Instantiate(Player.deathBall);
        // The clone is placed one unit ahead, so the player's forward run enters it as a trigger
        // and OnTriggerEnter is called.
        cube.localPosition = Position + new Vector3(0, 0, 1);
        Frames(10);
        Assert.True(InMenu);
    }
}
