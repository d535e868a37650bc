using UnityEngine;

public class MenuFunctions : MonoBehaviour
{
    // A short Android toast on a device; elsewhere the message goes to the log.
    public static void DisplayToast(string message)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            new AndroidJavaClass("android.widget.Toast").CallStatic<AndroidJavaObject>("makeText", activity, message, 0).Call("show")));
#else
        Debug.Log("Toast: " + message);
#endif
    }
}
