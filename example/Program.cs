// The host's part, as the Unity engine and a player would do it: builds the scene in code on the
// engine stand-in, with blank art, and plays one session in simulated frames.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
camera.transform.position = new Vector3(-1.2f, 5, -10);
camera.AddComponent<Camera>();
GoogleAnalyticsV3 gav3 = new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>();
BGColorChanger background = new GameObject("Background").AddComponent<BGColorChanger>();
background.colors = new[] { new Color(.1f, .5f, .9f, 1), new Color(.9f, .3f, .3f, 1), new Color(.3f, .8f, .4f, 1), new Color(.9f, .8f, .2f, 1) };
background.gameObject.AddComponent<SpriteRenderer>().color = background.current_color = background.colors[0];
background.scoreTxt = new GameObject("Score").AddComponent<Text>();
background.bestTxt = new GameObject("Best").AddComponent<Text>();
background.walls = new[] { Wall("HorizentalWall", -1.2f, 10.5f, 8, 1), Wall("HorizentalWall 1", -1.2f, -.5f, 8, 1), Wall("SideWall", -4.7f, 5, 1, 12), Wall("SideWall 1", 2.3f, 5, 1, 12) };
background.gav3 = gav3;
GameObject sparks = Prefab("Sparks"), lastSparks = Prefab("LastSparks"), ball = Ball();
ColorWheelRotator wheel = new GameObject("ColorWheel").AddComponent<ColorWheelRotator>();
wheel.ball = ball;
DoupleTapDetecter taps = new GameObject("DoubleTap").AddComponent<DoupleTapDetecter>();
taps.Ripple = Prefab("Ripple");
taps.ball = Ball();
taps.ball.SetActive(false);
taps.backGround = background.GetComponent<SpriteRenderer>();
taps.gav3 = gav3;

// Flicks into the walls, one shake, flicks until the ball shatters, a double tap on an empty spot,
// a flick of the new ball, then quitting.
Run(1);
Flick(ball);
Run(3);
Input.acceleration = new Vector3(.8f, 0, 0);
Run(0);
Input.acceleration = new Vector3(0, 0, 0);
while (ball != null && Time.realtimeSinceStartup < 600)
{
    if (ball.GetComponent<Rigidbody2D>().velocity.magnitude < 2)
        Flick(ball);
    Run(0);
}
for (int tapCount = 1; tapCount < 3; tapCount++)
{
    Run(.5f);
    Touch(TouchPhase.Began, new Vector2(0, 2), tapCount);
    Touch(TouchPhase.Ended, new Vector2(0, 2), tapCount);
}
Run(1);
Flick(GameObject.FindWithTag("Player"));
Run(3);
Engine.Unload();

GameObject Prefab(string name)
{
    GameObject prefab = new GameObject(name);
    prefab.SetActive(false);
    return prefab;
}

GameObject Wall(string name, float x, float y, float width, float height)
{
    GameObject wall = new GameObject(name);
    wall.transform.position = new Vector3(x, y, 0);
    wall.AddComponent<SpriteRenderer>();
    wall.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
    return wall;
}

GameObject Ball()
{
    GameObject made = new GameObject("Ball") { tag = "Player" };
    made.transform.position = new Vector3(-1.2f, 5, 0);
    made.transform.localScale = new Vector3(.4f, .4f, 1);
    made.AddComponent<SpriteRenderer>();
    made.AddComponent<Rigidbody2D>();
    made.AddComponent<BoxCollider2D>();
    made.AddComponent<AudioSource>();
    AudioRandomizer randomizer = made.AddComponent<AudioRandomizer>();
    randomizer.audioClips = new[] { new AudioClip { name = "hit1" }, new AudioClip { name = "hit2" }, new AudioClip { name = "hit3" } };
    made.AddComponent<BallScript>().randomizer = randomizer;
    CollisionDetecter detecter = made.AddComponent<CollisionDetecter>();
    detecter.backGround = background.GetComponent<SpriteRenderer>();
    detecter.randomizer = randomizer;
    detecter.sparks = sparks;
    made.AddComponent<CameraShake>();
    BallHealthManager health = made.AddComponent<BallHealthManager>();
    health.damageSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
    health.lastSparks = lastSparks;
    health.gav3 = gav3;
    return made;
}

// Frames of 1/60 s for the seconds given, at least one; once a second, what the screen shows.
void Run(float seconds)
{
    float end = Time.realtimeSinceStartup + seconds;
    do
    {
        int second = (int)Time.realtimeSinceStartup;
        Engine.Frame(1 / 60f);
        if ((int)Time.realtimeSinceStartup > second)
            System.Console.WriteLine($"[{second + 1,3} s] score {background.scoreTxt.text} | {background.bestTxt.text.Replace('\n', ' ')} | background {background.GetComponent<SpriteRenderer>().color} | "
                + string.Join(", ", Engine.objects.Where(o => o.activeSelf && o.tag == "Player").Select(o => $"{o.name} at ({o.transform.position.x:F2}, {o.transform.position.y:F2})"))
                + $" | wheel {wheel.transform.eulerAngles.z % 360:F0} deg");
    }
    while (Time.realtimeSinceStartup < end);
}

// One frame with the finger on a world point, seen from the camera's rest at 80 pixels a unit.
void Touch(TouchPhase phase, Vector2 at, int tapCount = 1)
{
    Input.touches = new[] { new Touch(phase, new Vector2(240 + (at.x + 1.2f) * 80, 400 + (at.y - 5) * 80), tapCount) };
    Run(0);
    Input.touches = new Touch[0];
}

// Touches the ball, drags it in two quick diagonal steps towards the middle of the box and lets go.
void Flick(GameObject target)
{
    Vector2 at = target.transform.position, step = new Vector2(at.x < -1.2f ? .3f : -.3f, at.y < 5 ? .3f : -.3f);
    Touch(TouchPhase.Began, at);
    for (int i = 0; i < 2; i++)
        Touch(TouchPhase.Moved, at = new Vector2(at.x + step.x, at.y + step.y));
    Touch(TouchPhase.Ended, at);
}
