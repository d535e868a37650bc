// Stand-in for the SpriteSlicer2D library: ExplodeSprite cuts a sprite's object into fragment objects
// of its colour, without colliders, flung outward by the given force, lists them and destroys the original.
using System.Collections.Generic;
using UnityEngine;

public class SpriteSlicer2DSliceInfo
{
    public List<GameObject> ChildObjects = new List<GameObject>();
}

public static class SpriteSlicer2D
{
    public static void ExplodeSprite(GameObject sprite, int cuts, float explosionForce, bool unusedFlag, ref List<SpriteSlicer2DSliceInfo> slicedSpriteInfo)
    {
        SpriteSlicer2DSliceInfo info = new SpriteSlicer2DSliceInfo();
        for (int i = 0; i < cuts; i++)
        {
            GameObject bit = new GameObject(sprite.name + " fragment " + i);
            bit.transform.position = sprite.transform.position;
            bit.AddComponent<SpriteRenderer>().color = sprite.GetComponent<SpriteRenderer>().color;
            float angle = 2 * System.MathF.PI * i / cuts;
            bit.AddComponent<Rigidbody2D>().velocity = new Vector2(explosionForce * System.MathF.Cos(angle), explosionForce * System.MathF.Sin(angle));
            info.ChildObjects.Add(bit);
        }
        slicedSpriteInfo.Add(info);
        Object.Destroy(sprite);
    }
}
