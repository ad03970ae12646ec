// Stand-in for NGUI's NGUIMath (not NGUI): the geometry helpers the game calls.
using UnityEngine;

public static class NGUIMath
{
    // How far to move the rectangle minRect..maxRect so that it lies inside minArea..maxArea, or, on an axis where
    // it is larger than the area, so that it covers the area without a gap.
    public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        return new Vector2(Constrain(minRect.x, maxRect.x, minArea.x, maxArea.x), Constrain(minRect.y, maxRect.y, minArea.y, maxArea.y));
    }

    static float Constrain(float lo, float hi, float areaLo, float areaHi)
    {
        bool larger = hi - lo > areaHi - areaLo;
        if (larger ? lo > areaLo : lo < areaLo) return areaLo - lo;
        if (larger ? hi < areaHi : hi > areaHi) return areaHi - hi;
        return 0f;
    }

    // A rectangle of pixels, measured from the texture's top-left corner, as texture coordinates (0..1, from the
    // bottom-left corner).
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        if (width == 0 || height == 0) return rect;
        return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
    }

    // Places trans (a UI object seen by uiCam) over the point worldPos as worldCam sees it; trans keeps its local z.
    public static void OverlayPosition(Transform trans, Vector3 worldPos, Camera worldCam, Camera uiCam)
    {
        if (trans == null || worldCam == null || uiCam == null) return;
        Vector3 viewport = worldCam.WorldToViewportPoint(worldPos);
        Vector3 uiCamPos = uiCam.transform.position;
        float distance = Vector3.Dot(trans.position - uiCamPos, uiCam.transform.forward);
        Vector3 pos = uiCam.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, distance));
        Transform parent = trans.parent;
        if (parent == null)
        {
            trans.position = new Vector3(pos.x, pos.y, trans.position.z);
            return;
        }
        Vector3 local = parent.InverseTransformPoint(pos);
        local.z = trans.localPosition.z;
        trans.localPosition = local;
    }

    // The distance a velocity that dies away at `strength` per second carries over deltaTime; velocity is left at
    // what remains of it.
    public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
    {
        if (strength <= 0f) return velocity * deltaTime;
        float remain = Mathf.Exp(-strength * deltaTime);
        Vector3 moved = velocity * ((1f - remain) / strength);
        velocity *= remain;
        return moved;
    }
}
