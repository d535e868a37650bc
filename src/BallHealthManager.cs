/*
 * Tracks a ball's wear from collisions. Each hit removes 0.01 health, and the sprite swaps to
 * later damage frames at 0.3, 0.2 and 0.1. At zero, the ball shatters into pieces with sparks and
 * the event is logged. A hint is also shown if no ball has ever been spawned by double tap.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallHealthManager : MonoBehaviour {

    public float health = 1f;
    public Sprite[] damageSprites = new Sprite[3];
    public GameObject lastSparks;
    private List<SpriteSlicer2DSliceInfo> m_SlicedSpriteInfo = new List<SpriteSlicer2DSliceInfo>();
    public GoogleAnalyticsV3 gav3;
    
    // Use this for initialization
    void Start ()
    {
        
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        health -= .01f;
        if(health <= 0) {
	        DestroyBall();
        }
        else if(health <= .1f) {
            GetComponent <SpriteRenderer>().sprite = damageSprites[2];
        }
        else if (health <= .2f) {
            GetComponent <SpriteRenderer>().sprite = damageSprites[1];
        }
        else if (health <= .3f) {
            GetComponent<SpriteRenderer>().sprite = damageSprites[0];
        }
    }
    private void DestroyBall()
    {
        Destroy(Instantiate(lastSparks, transform.position, transform.rotation), 10);
        // The pieces are listed in m_SlicedSpriteInfo, and each one is removed after a random 4 to
        // 10 seconds.
        SpriteSlicer2D.ExplodeSprite(gameObject, 100, 0.25f, false, ref m_SlicedSpriteInfo);
        if(m_SlicedSpriteInfo.Count != 0)
        {
            foreach(SpriteSlicer2DSliceInfo info in m_SlicedSpriteInfo)
            {
                foreach(GameObject bit in info.ChildObjects)
                {
                    Destroy(bit, Random.Range(4f, 10f));
                }
            }
        }
        gav3.LogEvent("Game", "ballDestroyed", "yes", 1);
        if(PlayerPrefs.GetInt(DoupleTapDetecter.BALL_SPAWNED_KEY, 0) == 0)
            MenuFunctions.DisplayToast("Double tap to spawn a particle.");
    }
}
