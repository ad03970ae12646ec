/*
 * Copies a target's world position and applies a uniform scale every frame, in edit mode too, and
 * converts an NGUI world point into another camera's world space.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ModelFollowUI : MonoBehaviour {


    public Transform m_target;
    public Camera myCamera;
    public float m_scale = 1f;

    void Update()
    {
        // With no target nothing is changed, not even the scale.
        if (m_target == null)
        {
            return;
        }

        gameObject.transform.localScale = new Vector3(m_scale, m_scale, m_scale);

        // This also runs in the editor, so the object follows the target while a scene is being
        // edited.
        gameObject.transform.position = m_target.transform.position;
    }

    /// <summary>
    /// ngui 点的世界坐标转为场景的世界坐标
    /// </summary>
    /// <param name="uiWorldPos">ngui 世界坐标</param>
    /// <returns></returns>
    public Vector3 UIWorldPosToWorldPos(Vector3 uiWorldPos)
    {
        //获取UI相机
        Camera uiCamera = NGUITools.FindCameraForLayer(m_target.gameObject.layer);
        //转为UI视口坐标
        Vector3 viewPos = uiCamera.WorldToViewportPoint(uiWorldPos);
        //在转为场景坐标
        Vector3 worldPos = myCamera.ViewportToWorldPoint(viewPos);

        return worldPos;
    }
}
