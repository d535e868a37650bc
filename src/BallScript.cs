/*
 * Moves a ball by hand-kept x and y velocities that lose a fixed friction each frame and are
 * written to the Rigidbody2D. A touch on the ball picks it up and drags it, and releasing the
 * touch flings it. Device shake adds speed. Wall hits bounce with random damping and briefly speed
 * up time. A scale tween plays on start and on each pickup, when a clip also plays.
 */
using System.Collections;
using UnityEngine;

public class BallScript : MonoBehaviour
{
    /// <summary>
    /// xaccel and yaccel are the velocity in use, not an acceleration; friction is subtracted from
    /// each magnitude per frame.
    /// </summary>
    public float yaccel = -0.098f, xaccel = -0.098f, friction = 0.004f;
    public int dragPower = 30, shakePower = 4;
    
    private float lastVal;
    
    private Vector2 touchPos = Vector2.zero, touchSpeed = Vector2.zero;
    private bool touchOnBall;
    public AudioRandomizer randomizer;
    
    // Use this for initialization
    void Start ()
    {
	    StartCoroutine("BallSquish2");
    }
	// Update is called once per frame
	void Update () {
        ShakeInput();
        DragInput();

        Vector2 pos = transform.position;

        // Shrinks the magnitude without flipping the sign, for example 0.05 becomes 0.046; values
        // at or below friction snap to 0.
        if (Mathf.Abs(xaccel) > friction)
        {
            xaccel = Mathf.Sign(xaccel) * (Mathf.Abs(xaccel) - friction);
        }
        else
        {
            xaccel = 0;
        }

        if(Mathf.Abs(yaccel) > friction)
        {
            yaccel = Mathf.Sign(yaccel) * (Mathf.Abs(yaccel) - friction);
        }
        else
        {
            yaccel = 0;
        }

        pos.x += xaccel;
        pos.y += yaccel;
        
        // While coasting, the hand-kept velocity is forced onto the body; once both are zero, the
        // body's own velocity is read back so later frames continue from it.
        if(xaccel != 0 || yaccel != 0)
        {
            GetComponent<Rigidbody2D>().velocity = new Vector2(xaccel, yaccel);
        }
        else
        {
            xaccel = GetComponent<Rigidbody2D>().velocity.x;
            yaccel = GetComponent<Rigidbody2D>().velocity.y;
        }
	}
    
    void DragInput()
    {

        foreach (Touch touch in Input.touches)
        {
            switch (touch.phase){
                case TouchPhase.Began:
                Vector2 touchPos_;
                touchPos_ = Camera.main.ScreenToWorldPoint(new Vector2(touch.position.x, touch.position.y));

                RaycastHit2D hit = Physics2D.Raycast(touchPos_, Vector2.zero);

                // The hit is matched by name, so spawned balls get a count suffix to stay
                // distinct.
                if (hit.transform != null && hit.transform.gameObject.name == this.gameObject.name)
                {
                        touchOnBall = true;
                        touchPos = touchPos_;
                        StartCoroutine("BallSquish2");
                        randomizer.Randomize();
                        // Zeroing all velocity holds the ball still under the finger.
                        xaccel = 0;
                        yaccel = 0;
                        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                }
                else
                    touchOnBall = false;
                break;
                case TouchPhase.Moved:
                 //Get movement of the finger since last frame
                 if (touchOnBall)
                {
                    Vector2 pos = transform.position;
                    Vector2 tmp_touchPos_;
                    tmp_touchPos_ = Camera.main.ScreenToWorldPoint(new Vector2(touch.position.x, touch.position.y));
                    
						
						// Only steps over 0.1 world units update touchSpeed, so it keeps the last
						// quick step and ignores small jitter.
						if(new Vector2(tmp_touchPos_.x-touchPos.x, tmp_touchPos_.y-touchPos.y).magnitude>0.1f)
						{
		                    touchSpeed.y = tmp_touchPos_.y - touchPos.y;
                            touchSpeed.x = tmp_touchPos_.x - touchPos.x;
						    Debug.LogWarning("speed x = " + touchSpeed.x + " y = " + touchSpeed.y);
					   }
						
                    touchPos = tmp_touchPos_;

                    pos.x = touchPos.x;
                    pos.y = touchPos.y;
				
                    transform.position = pos;
                  }
                break;
                case TouchPhase.Ended:
				case TouchPhase.Canceled:
                   //Apply force!
						
                    if (touchPos != Vector2.zero)
                    {
                        touchPos_ = Camera.main.ScreenToWorldPoint(new Vector2(touch.position.x, touch.position.y));
                        yaccel = touchPos_.y - touchPos.y;
                        xaccel = touchPos_.x - touchPos.x;
                        
                        // The fling uses the larger of the final move and the last quick step,
                        // scaled by dragPower; for example, a 0.2 step with dragPower 30 gives a
                        // speed of 6.
                        if(touchSpeed.magnitude>new Vector2(xaccel, yaccel).magnitude)
                        {
                            yaccel = touchSpeed.y;
                            xaccel = touchSpeed.x;
                        }
                        
                        Debug.LogWarning("Velocity x = " + xaccel + " y = " + yaccel);

				    yaccel *= dragPower;
				    xaccel *= dragPower;
				
                        touchPos = Vector2.zero;
                        touchSpeed = Vector2.zero;
                    }

                    touchOnBall = false;
                break;
            }
        }
    }

    /// <summary>
    /// Compares this frame's absolute x tilt with the last frame's. A drop of more than 0.05, times
    /// shakePower, is added to the y speed, and half of it to x, keeping their signs. For example,
    /// 0.5 to 0.3 with power 4 adds 0.8 and 0.4.
    /// </summary>
    void ShakeInput()
    {
        float uaccelX = Mathf.Abs(Input.acceleration.x);

        float newVal = uaccelX;
        uaccelX = Mathf.Abs(lastVal) - Mathf.Abs(uaccelX);

        if (uaccelX > 0.05f)
        {
            uaccelX *= shakePower;
            yaccel = Mathf.Sign(yaccel) * (Mathf.Abs(yaccel) + uaccelX);
            xaccel = Mathf.Sign(xaccel) * (Mathf.Abs(xaccel) + (uaccelX / 2f));
        }
        lastVal = newVal;
    }

	void OnCollisionEnter2D(Collision2D collision)
	{
        StartCoroutine("TimeLapse");
		// Walls are recognized by name. Horizontal walls reverse y and side walls reverse x, each
		// scaled by a random 0.7 to 1.15. Any other collider zeroes the hand-kept velocity, so
		// Update reads the physics velocity back.
		if(collision.collider.name == "HorizentalWall" || collision.collider.name == "HorizentalWall 1")
		{
			yaccel *= -Random.Range(.7f, 1.15f);
            xaccel *= Random.Range(.7f, 1.15f);
		}
		else if(collision.collider.name == "SideWall" || collision.collider.name == "SideWall 1")
		{
			xaccel *= -Random.Range(.7f, 1.15f);
			yaccel *= Random.Range(.7f, 1.15f);
		}
        else
        {
            xaccel = yaccel = 0;
        }
	}
    
    /// <summary>
    /// Grows the scale to 0.5, then shrinks it back to exactly 0.4, one EaseOutQuad step per frame.
    /// </summary>
    IEnumerator BallSquish2()
    {
        int t = 0;
        // Each frame eases from the current scale with a growing t over 20 frames, so growth slows
        // as it goes.
        while(.5f > transform.localScale.x)
        {
            float val = EaseOutQuad(t , transform.localScale.x, 0.1f, 20f);
            transform.localScale = new Vector2(val, val);
            t++;
            yield return null;
        }

        t = 0;
        while(transform.localScale.x > .4f)
        {
            float val = EaseOutQuad(t , transform.localScale.x, -0.1f, 20f);
            transform.localScale = new Vector2(val, val);
            t++;
            yield return null;
        }
        transform.localScale = new Vector2(.4f, .4f);
    }
    
    IEnumerator TimeLapse()
    {
        // EaseOutQuad(1, s, 0.1, 1) returns s + 0.1, so time speeds up, e.g. 1 to 1.1, for 0.01
        // scaled seconds and then goes back to 1.
        float val = EaseOutQuad(1f, Time.timeScale, 0.1f, 1f);
        // Overlapping collisions can stack, so once timeScale reaches 1.1, further hits skip the
        // boost and just reset to 1.
        if(val < 1.2f)
        {
            Time.timeScale = val;
            yield return new WaitForSeconds(.01f);
        }
        Time.timeScale = 1f;
    }
    
    /// <summary>
    /// Quadratic ease-out with start b, change c and duration d; for example, t=10 and d=20 give b
    /// + 0.75c.
    /// </summary>
    float EaseOutQuad(float t, float b, float c, float d)
    {
        t /= d;
        return -c * (t) * (t - 2) + b;
    }
    
    float EaseInQuad(float t, float b, float c, float d)
    {
        t /= d;
        return c * (t) * (t) + b;
    }
}
