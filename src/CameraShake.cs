/*
 * Jitters the main camera by a random offset each frame for a short time, with the strength taken
 * from the caller, then puts the camera at a fixed spot.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{

    // How long the object should shake for.
    public float duration = 1f;

    // Amplitude of the shake. A larger value shakes the camera harder.
    public float magnitude = 0.05f;

    public void lilScreenShake(float power)
    {
        // For example, a collision speed of 9 gives a 0.1 world-unit shake lasting 0.1 seconds.
        magnitude = power/90f;
        duration = 0.1f;
        StartCoroutine(Shake());
    }

    System.Collections.IEnumerator Shake()
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {

            Vector3 originalCamPos = Camera.main.transform.position;

            elapsed += Time.deltaTime;

            float percentComplete = elapsed / duration;
            // The damper stays 1 for the first 75% of the duration, then falls linearly to 0 at
            // the end.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

            // map value to [-1, 1]
            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;
            x *= magnitude * damper * Time.timeScale;
            y *= magnitude * damper * Time.timeScale;

            Camera.main.transform.position = new Vector3(x + originalCamPos.x, y + originalCamPos.y, originalCamPos.z);

            yield return null;
        }

        Camera.main.transform.position = new Vector3(-1.2f, 5f, -10f);
    }
}
