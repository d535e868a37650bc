using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's state is static: one test at a time, each from an empty scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the few objects it needs, wires them as the scene does and runs frames.
public class GameTests : System.IDisposable
{
    /// <summary>
    /// The palette MakeBackground installs; tests compare against it through Color's approximate
    /// ==, so float drift in a colour still matches.
    /// </summary>
    static readonly Color Red = new Color(1, 0, 0, 1), Blue = new Color(0, 0, 1, 1);
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Setting FilePath discards the cached values, and GetTempFileName makes an empty file
        // that reads as no keys, so each test starts with no saved best or spawn flag.
        PlayerPrefs.FilePath = Path.GetTempFileName();
        System.Console.SetOut(output);
    }

    public void Dispose()
    {
        // Resets clocks and timeScale too, which Bounce changes.
        Engine.Unload();
        File.Delete(PlayerPrefs.FilePath);
    }

    static GameObject Make(string name, float x = 0, float y = 0)
    {
        GameObject made = new GameObject(name);
        made.transform.position = new Vector3(x, y, 0);
        return made;
    }

    // Frames of 1/60 s for the seconds given, at least one.
    static void Run(float seconds = 0)
    {
        float end = Time.realtimeSinceStartup + seconds;
        // The do-while always takes at least one frame: Run() is one frame, Run(.25f) about
        // fifteen.
        do Engine.Frame(1 / 60f); while (Time.realtimeSinceStartup < end);
    }

    // The camera puts pixel (240, 400) on (-1.2, 5), 80 pixels a unit.
    static void Touch(TouchPhase phase, float x, float y, int tapCount = 1, float seconds = 0)
    {
        // Positions are screen pixels: with MakeCamera's camera, pixel (252, 400) is world x -1.2
        // + (252 - 240) / 80 = -1.05, y 5.
        Input.touches = new[] { new Touch(phase, new Vector2(x, y), tapCount) };
        Run(seconds);
        Input.touches = new Touch[0];
    }

    static Transform MakeCamera()
    {
        GameObject camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(-1.2f, 5, -10);
        return camera.transform;
    }

    static GameObject MakeBody(string name, float x, float y)
    {
        GameObject ball = Make(name, x, y);
        // At scale 0.4 the default 1 by 1 collider becomes a box of half-size 0.2, the size
        // contacts and touch hits are measured with.
        ball.transform.localScale = new Vector3(.4f, .4f, 1);
        ball.AddComponent<Rigidbody2D>();
        ball.AddComponent<BoxCollider2D>();
        ball.AddComponent<AudioSource>();
        ball.AddComponent<AudioRandomizer>().audioClips = new[] { new AudioClip { name = "a" }, new AudioClip { name = "b" }, new AudioClip { name = "c" } };
        return ball;
    }

    static BallScript MakeBall(float x, float y)
    {
        GameObject ball = MakeBody("Ball", x, y);
        BallScript script = ball.AddComponent<BallScript>();
        script.randomizer = ball.GetComponent<AudioRandomizer>();
        return script;
    }

    static BGColorChanger MakeBackground()
    {
        BGColorChanger changer = Make("Background").AddComponent<BGColorChanger>();
        changer.gameObject.AddComponent<SpriteRenderer>().color = changer.current_color = Red;
        changer.colors = new[] { Red, Blue };
        changer.scoreTxt = Make("Score").AddComponent<Text>();
        changer.bestTxt = Make("Best").AddComponent<Text>();
        changer.walls = new[] { Make("SideWall") };
        changer.walls[0].AddComponent<SpriteRenderer>();
        changer.gav3 = Make("Analytics").AddComponent<GoogleAnalyticsV3>();
        return changer;
    }

    [Fact]
    public void DragAndFlick()
    {
        MakeCamera();
        BallScript ball = MakeBall(-1.2f, 5);
        Touch(TouchPhase.Began, 240, 400);
        Assert.Equal(0, ball.yaccel);
        Assert.Equal("a", ball.GetComponent<AudioSource>().clip.name);
        // A slow drag, steps under 0.1: the last step times dragPower.
        Touch(TouchPhase.Moved, 246, 400);
        Touch(TouchPhase.Moved, 252, 400);
        Assert.Equal(-1.05f, ball.transform.position.x, 4);
        // Pixel 260 is world x -0.95, a 0.1 step past the last move at -1.05.
        Touch(TouchPhase.Ended, 260, 400);
        Assert.True(ball.xaccel > 2.9f && ball.yaccel == 0);
        // A quick flick: the recorded 0.2 step beats the last, empty one.
        Touch(TouchPhase.Began, 252, 400);
        Touch(TouchPhase.Moved, 252, 416);
        Touch(TouchPhase.Moved, 252, 432);
        Touch(TouchPhase.Ended, 252, 432);
        Assert.Equal(6 - ball.friction, ball.yaccel, 3);
        // A touch off the ball changes nothing.
        Touch(TouchPhase.Began, 40, 40);
        Touch(TouchPhase.Ended, 40, 40);
        // Pixel (40, 40) is world (-3.7, 0.5), far off the ball, so the two frames only take two
        // more friction steps off the speed.
        Assert.Equal(6 - 3 * ball.friction, ball.yaccel, 3);
    }

    [Fact]
    public void FrictionThenBodyVelocity()
    {
        BallScript ball = MakeBall(0, 0);
        ball.xaccel = 1;
        ball.yaccel = -1;
        Run();
        // One frame turns speeds of 1 and -1 into a body velocity of .996 and -.996, one friction
        // step of .004 less.
        Assert.True(ball.GetComponent<Rigidbody2D>().velocity == new Vector2(.996f, -.996f));
        ball.xaccel = .003f;
        ball.yaccel = -.003f;
        Run();
        // Speeds of .003, under one friction step, are expected to end as -.996 on y, the body's
        // velocity left from the first frame.
        Assert.Equal(-.996f, ball.yaccel, 4);
    }

    [Fact]
    public void Shake()
    {
        BallScript ball = MakeBall(0, 0);
        ball.xaccel = 0;
        ball.yaccel = -2;
        foreach (float x in new[] { -.5f, .46f, .2f })
        {
            Input.acceleration = new Vector3(x, 0, 0);
            Run();
        }
        // Only the drop from 0.46 to 0.2 counts.
        Assert.Equal(-2 - .26f * 4 + 3 * ball.friction, ball.yaccel, 3);
        Assert.Equal(.26f * 2 - ball.friction, ball.xaccel, 3);
    }

    [Fact]
    public void Bounce()
    {
        // Each name is expected to act differently: HorizentalWall 1 reverses the vertical speed,
        // SideWall the horizontal one, and Crate leaves the ball stopped.
        string[] colliders = { "HorizentalWall 1", "SideWall", "Crate" };
        BallScript[] balls = new BallScript[3];
        for (int i = 0; i < 3; i++)
        {
            // Pairs sit 10 units apart so each ball meets only its own collider; a ball at y 0.5,
            // box 0.3 to 0.7, overlaps the unit box at y -0.5 to 0.5 from its first frame.
            Make(colliders[i], 10 * i).AddComponent<BoxCollider2D>();
            balls[i] = MakeBall(10 * i, .5f);
            balls[i].xaccel = balls[i].yaccel = 2;
        }
        Run();
        Assert.True(balls[0].yaccel < -1.39f && balls[0].xaccel > 1.39f && balls[1].xaccel < -1.39f && balls[1].yaccel > 1.39f);
        Assert.True(balls[2].xaccel == 0 && balls[2].yaccel == 0);
        // A hit raises timeScale to 1.1, and the next frame restores 1.
        Assert.Equal(1.1f, Time.timeScale, 4);
        Run();
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void Squish()
    {
        MakeCamera();
        Transform ball = MakeBall(-1.2f, 5).transform;
        for (int touch = 0; touch < 2; touch++)
        {
            float largest = 0;
            for (int i = 0; i < 40; i++, Run())
                largest = System.Math.Max(largest, ball.localScale.x);
            // Both after creation and after a touch, the ball must swell past 0.5, stay under 0.6
            // and settle at exactly 0.4 within 40 frames.
            Assert.InRange(largest, .5f, .6f);
            Assert.Equal(.4f, ball.localScale.x);
            Touch(TouchPhase.Began, 240, 400);
        }
    }

    [Fact]
    public void HitFeedback()
    {
        Transform camera = MakeCamera();
        BGColorChanger background = MakeBackground();
        Make("SideWall", 1).AddComponent<BoxCollider2D>();
        GameObject ball = MakeBody("Ball", .6f, 0);
        // At 9 units a second the first frame moves the ball to x 0.75; its box 0.55 to 0.95
        // overlaps the wall's 0.5 to 1.5, so the contact point is x 0.75 and the ball is put back
        // at 0.6.
        ball.GetComponent<Rigidbody2D>().velocity = new Vector2(9, 0);
        ball.AddComponent<CameraShake>();
        CollisionDetecter detecter = ball.AddComponent<CollisionDetecter>();
        detecter.backGround = background.GetComponent<SpriteRenderer>();
        detecter.randomizer = ball.GetComponent<AudioRandomizer>();
        detecter.sparks = Make("Sparks");
        // Inactive, like a prefab: only its clone takes part in frames.
        detecter.sparks.SetActive(false);
        Run();
        Assert.True(detecter.backGround.color != Red);
        Assert.Equal(1, background.totalScore);
        Assert.Equal("a", ball.GetComponent<AudioSource>().clip.name);
        Assert.False(new Vector2(-1.2f, 5) == camera.position);
        Assert.InRange(Engine.objects.Single(o => o.name == "Sparks(Clone)").transform.position.x, .5f, 1);
        Run(.25f);
        Assert.DoesNotContain(Engine.objects, o => o.name == "Sparks(Clone)");
    }

    [Fact]
    public void ColourCycle()
    {
        BGColorChanger changer = MakeBackground();
        changer.OnColorChange();
        Assert.True(changer.current_color == Blue && changer.walls[0].GetComponent<SpriteRenderer>().color == Blue);
        Assert.True(changer.scoreTxt.color == new Color(0, 1, 1, 1));
        int hits = 1;
        // Counting changes until the colour leaves Blue must give 14 to 17; the cap of 40 makes a
        // colour stuck on Blue fail the range instead of looping forever.
        for (; changer.current_color == Blue && hits < 40; hits++)
            changer.OnColorChange();
        Assert.InRange(hits, 14, 17);
    }

    [Fact]
    public void Score()
    {
        BGColorChanger changer = MakeBackground();
        Run(8);
        changer.OnColorChange();
        Assert.Equal("2", changer.scoreTxt.text);
        Run(1);
        Assert.Equal("1", changer.scoreTxt.text);
        Run(1);
        Assert.Equal("0", changer.scoreTxt.text);
        changer.OnColorChange();
        Run();
        Assert.Equal("YOUR BEST\n3", changer.bestTxt.text);
    }

    [Fact]
    public void BestKept()
    {
        // PlayerPrefs keeps its values in memory across Engine.Unload, so session one's best of 2
        // shows as sessions two and three start, and their lower scores leave it at 2.
        int[] hits = { 2, 1, 0 }, shown = { 0, 2, 2 };
        for (int session = 0; session < 3; session++)
        {
            BGColorChanger changer = MakeBackground();
            Run();
            Assert.Equal("YOUR BEST\n" + shown[session], changer.bestTxt.text);
            for (int i = 0; i < hits[session]; i++)
                changer.OnColorChange();
            Run();
            Engine.Unload();
        }
        Assert.Contains("Analytics: Game score scored 1", output.ToString());
    }

    static BallHealthManager MakeHurtBall(float health, float x)
    {
        GameObject ball = MakeBody("Ball", x, 0);
        ball.AddComponent<SpriteRenderer>().color = Blue;
        BallHealthManager manager = ball.AddComponent<BallHealthManager>();
        manager.damageSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        manager.lastSparks = Make("Last Sparks");
        manager.lastSparks.SetActive(false);
        manager.gav3 = Make("Analytics").AddComponent<GoogleAnalyticsV3>();
        manager.health = health;
        return manager;
    }

    [Fact]
    public void DamageAndShatter()
    {
        // One 40-unit wall spans every hurt ball's x, 0 to 8, so each collides in its first frame.
        Make("SideWall").AddComponent<BoxCollider2D>().size = new Vector2(40, 1);
        for (int level = 0; level < 3; level++)
        {
            // Health .305, .205 and .105 for levels 0, 1 and 2; one hit must show damage sprite 0,
            // 1 and 2 respectively.
            BallHealthManager hurt = MakeHurtBall(.305f - .1f * level, 2 * level);
            Run();
            Assert.Same(hurt.damageSprites[level], hurt.GetComponent<SpriteRenderer>().sprite);
        }
        BallHealthManager ball = MakeHurtBall(.005f, 6);
        Run();
        // A destroyed object compares equal to null, so this checks the ball was destroyed in that
        // frame.
        Assert.True(ball == null);
        GameObject[] bits = Engine.objects.Where(o => o.name.StartsWith("Ball fragment")).ToArray();
        Assert.All(bits, bit => Assert.True(bit.GetComponent<SpriteRenderer>().color == Blue && bit.GetComponent<BoxCollider2D>() == null));
        Assert.Contains("ballDestroyed", output.ToString());
        Assert.Contains("Toast: ", output.ToString());
        // Fragments must last at least 3.9 s more; 6 s later the last-sparks clone has appeared,
        // and 0.2 s after that it and every fragment are gone.
        Run(3.9f);
        Assert.All(bits, bit => Assert.Contains(bit, Engine.objects));
        Run(6);
        Assert.Contains(Engine.objects, o => o.name == "Last Sparks(Clone)");
        Run(.2f);
        Assert.DoesNotContain(Engine.objects, o => o.name == "Last Sparks(Clone)" || bits.Contains(o));
        // Once a double tap has spawned a ball, no hint.
        PlayerPrefs.SetInt(DoupleTapDetecter.BALL_SPAWNED_KEY, 1);
        MakeHurtBall(.005f, 8);
        Run();
        // Two pieces mean exactly one toast in the whole test, the first shatter's, so this
        // shatter showed none.
        Assert.Equal(2, output.ToString().Split("Toast: ").Length);
    }

    [Fact]
    public void DoubleTap()
    {
        MakeCamera();
        BGColorChanger background = MakeBackground();
        DoupleTapDetecter taps = Make("Taps").AddComponent<DoupleTapDetecter>();
        taps.Ripple = Make("Ripple");
        // The original gets just the two scripts whose wiring the spawn is checked on, and stays
        // inactive like a prefab.
        taps.ball = Make("Ball");
        taps.ball.AddComponent<CollisionDetecter>();
        taps.ball.AddComponent<BallHealthManager>();
        taps.ball.SetActive(false);
        taps.Ripple.SetActive(false);
        taps.backGround = background.GetComponent<SpriteRenderer>();
        taps.gav3 = background.gav3;
        // A press held 0.2 s leaves no ripple; each tap does.
        Touch(TouchPhase.Stationary, 100, 200, 1, .2f);
        Touch(TouchPhase.Ended, 100, 200);
        for (int tapCount = 1; tapCount < 3; tapCount++)
        {
            Run();
            Touch(TouchPhase.Ended, 100, 200, tapCount);
        }
        Assert.Equal(2, Engine.objects.Count(o => o.name == "Ripple(Clone)"));
        Run(.5f);
        // Tap pixel (100, 200) is world x -1.2 + (100 - 240) / 80 = -2.95, y 5 + (200 - 400) / 80
        // = 2.5; ScreenToWorldPoint gives the camera's z of -10, so the spawn's z must have been
        // set back to 0.
        GameObject spawned = Engine.objects.Single(o => o.name == "Ball(Clone)1");
        Assert.True(new Vector2(-2.95f, 2.5f) == spawned.transform.position && spawned.transform.position.z == 0);
        // The original's scripts had neither field set, so the detector must wire its own
        // background and analytics objects into the spawn.
        Assert.True(spawned.GetComponent<CollisionDetecter>().backGround == taps.backGround && spawned.GetComponent<BallHealthManager>().gav3 == taps.gav3);
        Assert.Contains("ballSpawned", output.ToString());
        Assert.Equal(1, PlayerPrefs.GetInt(DoupleTapDetecter.BALL_SPAWNED_KEY, 0));
        // A single tap spawns nothing; the ripples go after 3 s.
        Touch(TouchPhase.Ended, 300, 600);
        Run(3);
        Assert.Single(Engine.objects, o => o.name.StartsWith("Ball(Clone)"));
        Assert.DoesNotContain(Engine.objects, o => o.name == "Ripple(Clone)");
    }

    [Fact]
    public void ColourWheel()
    {
        GameObject first = Make("Ball"), second = Make("Ball(Clone)1");
        first.AddComponent<Rigidbody2D>().velocity = new Vector2(3, 4);
        second.AddComponent<Rigidbody2D>().velocity = new Vector2(0, 2);
        first.tag = second.tag = "Player";
        ColorWheelRotator wheel = Make("Wheel").AddComponent<ColorWheelRotator>();
        wheel.ball = first;
        Run();
        // One frame turns the wheel by 5, the length of the followed velocity (3, 4).
        Assert.Equal(5, wheel.transform.eulerAngles.z, 3);
        UnityEngine.Object.Destroy(first);
        // Destroy only queues the object, which leaves at the end of the next frame; within these
        // two frames the wheel must switch to the other Player-tagged body.
        Run(2 / 60f);
        Assert.Same(second, wheel.ball);
        Run();
        Assert.Equal(12, wheel.transform.eulerAngles.z, 3);
    }

    [Fact]
    public void Sounds()
    {
        GameObject ball = MakeBody("Ball", 0, 0);
        AudioRandomizer randomizer = ball.GetComponent<AudioRandomizer>();
        string played = "";
        for (int i = 0; i < 4; i++, played += ball.GetComponent<AudioSource>().clip.name)
            randomizer.Randomize();
        // Randomize must go through the clips in order and wrap, so four calls give a, b, c, a.
        Assert.Equal("abca", played);
        Assert.Contains("Play: c on Ball", output.ToString());
        for (int i = 0; i < 20; i++, Assert.Contains(ball.GetComponent<AudioSource>().clip, randomizer.audioClips))
            randomizer.TrueRandomize();
    }

    [Fact]
    public void CameraShake()
    {
        Transform camera = MakeCamera();
        // Moved off its rest first: the shake must end with the camera at (-1.2, 5, -10), not at
        // the (0, 0) it started from.
        camera.position = new Vector3(0, 0, -10);
        Make("Ball").AddComponent<CameraShake>().lilScreenShake(9);
        Run(.05f);
        Assert.InRange(camera.position.x, -.5f, .5f);
        Run(.1f);
        // Compared as exact float arrays, since Vector3 here has no ==.
        Assert.Equal(new[] { -1.2f, 5, -10 }, new[] { camera.position.x, camera.position.y, camera.position.z });
    }
}
