// Stand-in for NGUI's UIRect (not NGUI): the base of widgets and panels, with their alpha.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    // 0 (transparent) .. 1 (opaque)
    public abstract float alpha { get; set; }

    public Transform cachedTransform { get { return transform; } }
    public GameObject cachedGameObject { get { return gameObject; } }
}
