/*
 * Turns short taps into ripples and double taps into new balls. On a release under 0.2 seconds,
 * Update spawns a ripple and starts a check. If the stored touch counts two taps 0.4 seconds
 * later, a ball copy is placed there and linked to the background and analytics. The copy is also
 * renamed, and the spawn is logged and saved.
 */
using System.Collections;
using UnityEngine;

public class DoupleTapDetecter : MonoBehaviour 
{
    public GameObject Ripple, ball;
    public SpriteRenderer backGround;    
    private Touch touch;
    private int count;
    private float touchDuration;    
    public static string BALL_SPAWNED_KEY = "8apwan3baie";
    public GoogleAnalyticsV3 gav3;
    
	void Update () {
	if (Input.touchCount > 0) {
            // touchDuration resets only when no finger is down, so it measures a whole touch.
            touchDuration += Time.deltaTime;
            touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended && touchDuration < 0.2f)
            {
                Vector3 pos = Camera.main.ScreenToWorldPoint(touch.position);
                GameObject ripple = Instantiate (Ripple, new Vector3(pos.x, pos.y, -1f), transform.rotation);
                Destroy(ripple, 3f);
                StartCoroutine("singleOrDouble");
            }
        }
        else
        {
            touchDuration = 0f;
        }
	}

	private IEnumerator singleOrDouble()
	{
		yield return new WaitForSeconds(0.4f);
		if (touch.tapCount == 2) {
            StopCoroutine("singleOrDouble");
                GameObject obj = Instantiate(ball);
                obj.transform.position = Camera.main.ScreenToWorldPoint(touch.position);
                obj.transform.position = new Vector3(obj.transform.position.x, obj.transform.position.y, 0);
                count++;
                obj.GetComponent<CollisionDetecter>().backGround = backGround;
                obj.GetComponent<BallHealthManager>().gav3 = gav3;
                // The count suffix gives each ball a distinct name, which BallScript's raycast
                // check relies on.
                obj.name += count;
                gav3.LogEvent("Game", "ballSpawned", "yes", 1);
                PlayerPrefs.SetInt(BALL_SPAWNED_KEY, 1);
                PlayerPrefs.Save();
		}
	}
}
