// Stand-in for Unity's UI module (part of the Unity engine stand-in): the Text members the scripts set.
namespace UnityEngine.UI;

public class Text : Component
{
    public string text;
    public Color color;
}
