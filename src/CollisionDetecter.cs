/*
 * On each collision, shifts the background color and score, shakes the camera by the ball's speed,
 * plays the next clip, and shows sparks at the first contact.
 */
using UnityEngine;

public class CollisionDetecter : MonoBehaviour
{
    public SpriteRenderer backGround;   
    public AudioRandomizer randomizer;
    public GameObject sparks; 
    
    void OnCollisionEnter2D (Collision2D collision)
    {
        backGround.GetComponent<BGColorChanger>().OnColorChange();      
        GetComponent<CameraShake>().lilScreenShake(Mathf.Abs(this.GetComponent<Rigidbody2D>().velocity.magnitude));
        randomizer.Randomize();
        if(collision.contacts.Length > 0)
            Destroy(Instantiate(sparks, collision.contacts[0].point, transform.rotation), .25f);
    }
}
