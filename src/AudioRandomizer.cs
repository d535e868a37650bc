/*
 * Plays a clip from audioClips on this object's AudioSource, either cycling through the array in
 * order or picking one at random.
 */
using UnityEngine;

public class AudioRandomizer : MonoBehaviour
{    
    public AudioClip[] audioClips;
    int i;
    
    public void Randomize()
    {    
        // The index wraps after the last clip, so three clips play 0, 1, 2, 0.
        if(i == audioClips.Length)
            i = 0;
        GetComponent<AudioSource>().clip = audioClips[i];
        GetComponent<AudioSource>().enabled = true;
        GetComponent<AudioSource>().Play ();
        i++;
    }
    public void TrueRandomize()
    {    
        GetComponent<AudioSource>().clip = audioClips[Random.Range(0, audioClips.Length)];
        GetComponent<AudioSource>().enabled = true;
        GetComponent<AudioSource>().Play ();
    }
}
