/*
 * Keeps this UI object overlaid each frame on the screen position of a target transform.
 */
using UnityEngine;

/// <summary>
/// This script makes it possible to attach a following sprite to the specified object.
/// </summary>

[AddComponentMenu("Object/UIFollowTarget")]
public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
    public Camera gameCamera;
    public Camera uiCamera;
    Transform mTrans;

    void Awake() { mTrans = transform; }

    /// <summary>
    /// Without a target it logs an error and disables itself; otherwise it fills missing cameras
    /// from the layers of the target and of this object.
    /// </summary>
    void Start()
    {
        if (target != null)
        {
            if (gameCamera == null) gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
            if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        else
        {
            Debug.LogError("Expected to have 'target' set to a valid transform", this);
            enabled = false;
        }
    }
    void Update()
    {
        if (target == null) return;
        // Positioning uses the global main and UI cameras.
        NGUIMath.OverlayPosition(transform, target.position, GlobalManager.mainCamera, GlobalManager.uiCamera);
    }
}
