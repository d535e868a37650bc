/*
 * Spins this object by the ball's speed each physics step, finding the ball by its Player tag when
 * missing.
 */
using UnityEngine;
public class ColorWheelRotator : MonoBehaviour {
    public GameObject ball;
    void FixedUpdate()
    {
        if(ball != null)
            transform.eulerAngles = new Vector3(0,0, transform.eulerAngles.z+ball.GetComponent<Rigidbody2D>().velocity.magnitude);
        else
            ball = GameObject.FindWithTag("Player");
    }
}
