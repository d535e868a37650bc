/*
 * Drives the background tint, wall colors and score for one play session. Each OnColorChange call
 * eases the sprite toward a target color, sets the text to the inverse color and adds points. Once
 * the sprite reaches the target, a new random target is picked and copied to every wall.
 * FixedUpdate subtracts a penalty once per whole second, and that penalty grows with run time; it
 * also tracks the session high. On destroy, the high is logged and written to PlayerPrefs if it
 * beats the stored best.
 */
using UnityEngine;
using UnityEngine.UI;

public class BGColorChanger : MonoBehaviour
{
    public Color[] colors;
    public Text scoreTxt, bestTxt;
    public int totalScore;
    public GoogleAnalyticsV3 gav3;
    
    private float count;
    private int bestScore;
    private string score_key = "a249fcnc7";
    public GameObject[] walls;
    public Color current_color;
    private static string YOUR_BEST = "YOUR BEST\n";
    private int topGameScore;
    private int time, subtractor;
    
	// Use this for initialization
	void Start ()
    {
        bestScore = PlayerPrefs.GetInt(score_key, 0);
    }
    
    public void OnColorChange()
    {
        // Lerp returns the target exactly once count reaches 1, which takes 16 calls of 0.066
        // (1.056); only then is a new target chosen and count reset.
        if(current_color == gameObject.GetComponent<SpriteRenderer>().color)
        {
            Color next_color;
           do
            {
                next_color = colors[Random.Range(0, colors.Length)];
            }
            while(next_color == current_color);
            current_color = next_color;
            count = 0;

            foreach(GameObject wall in walls)
            {
                wall.GetComponent<SpriteRenderer>().color = current_color;
            }
        }

        // The text uses the inverse of the background with full alpha so it stays readable.
        Color color = Color.white - gameObject.GetComponent<SpriteRenderer>().color;
        color = new Color(color.r, color.g, color.b, 1f);
        scoreTxt.color = color;
        bestTxt.color = color;
        count += .066f;
        color = Color.Lerp(gameObject.GetComponent<SpriteRenderer>().color, current_color, count);
        color = new Color(color.r, color.g, color.b, 1f);
        gameObject.GetComponent<SpriteRenderer>().color = color;
        // Points per hit are subtractor + 1, so at 10 seconds a hit gives 3 while each second
        // takes 2.
        setScore(subtractor + 1);
    }
    
    public void setScore(int score)
    {
        totalScore += score;
        scoreTxt.text = totalScore + string.Empty;
    }
    
	void FixedUpdate ()
    {
        int time_ = (int)Time.realtimeSinceStartup;

        if(time_ > time)
        {
            time = time_; 
           // The penalty is whole seconds since startup divided by 5, for example 12 s gives 2;
           // the score floors at 0.
           subtractor = time / 5;
            if (totalScore > subtractor)
            {
                totalScore -= subtractor;
            }
            else
            {
                totalScore = 0;
            }
            scoreTxt.text = totalScore + string.Empty;
        }
        topGameScore = topGameScore < totalScore ? totalScore : topGameScore;
        if (bestScore > topGameScore)
        {
            bestTxt.text = YOUR_BEST + bestScore;
        }
        else
        {
            bestTxt.text = YOUR_BEST + topGameScore;
        }
    }
    
    void OnDestroy()
    {
        gav3.LogEvent("Game", "score", "scored", topGameScore);
        if (topGameScore > bestScore)
        {
            PlayerPrefs.SetInt(score_key, topGameScore);
            PlayerPrefs.Save();
        }
    }
}
