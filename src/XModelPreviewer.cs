/*
 * Each preview call replaces the shown model. It destroys the previous instance, stops its
 * animation coroutine, loads the prefab from Resources, then parents and scales the copy. It then
 * starts a coroutine that plays the optional intro animation once and loops Idle. Drag events
 * rotate the current model around its vertical axis when rotation is allowed.
 */
using System.Collections;
using UnityEngine;

// 界面上的模型预览：模型预制体放在子节点 model 下，先播一次 prefixAnimName 动作，再循环播 Idle；可拖动旋转
// 游戏里模型由第 rttNo 号渲染纹理的摄像机画到界面上，tag 是这个摄像机的预览设置（如 preview_formation）；
// 这里没有渲染，所以没有渲染纹理和摄像机：rttNo 只是记下的编号，tag 不用
public class XModelPreviewer : XUIBehaviour
{
    const string IDLE_ANIM_NAME = "Idle";
    // 拖动一个像素转的角度
    const float ROTATE_SPEED = 0.5f;

    // 渲染纹理的编号（0 为不用）
    public int rttNo;
    // 待机之前先播的动作，空为直接待机
    public string prefixAnimName = string.Empty;
    public bool isCanRotate = true;

    private GameObject m_model;

    public void PreviewModel(string resPath, float scale)
    {
        PreviewModel(null, resPath, scale);
    }

    public void PreviewModel(string tag, string resPath, float scale)
    {
        if (m_model != null)
        {
            Destroy(m_model);
            m_model = null;
        }
        // Stopping by name works because the coroutine is started by its string name below.
        // Without this, the previous coroutine would later resume against the destroyed model's
        // Animation.
        StopCoroutine("__PlayAnimation");

        GameObject prefab = Resources.Load<GameObject>(resPath);
        if (prefab == null)
        {
            // The old model is already destroyed at this point, so a failed load leaves the
            // previewer empty.
            Debug.LogError("fail to load model " + resPath);
            return;
        }

        m_model = Instantiate(prefab);
        m_model.name = "model";
        m_model.SetParent(gameObject, true);
        m_model.SetScale(scale);

        Animation anim = m_model.GetComponentInChildren<Animation>();
        if (anim != null)
        {
            StartCoroutine("__PlayAnimation", anim);
        }
    }

    IEnumerator __PlayAnimation(Animation anim)
    {
        // An unknown prefix name gives a null state and goes straight to Idle.
        AnimationState prefix = string.IsNullOrEmpty(prefixAnimName) ? null : anim[prefixAnimName];
        if (prefix != null)
        {
            anim.Play(prefixAnimName);
            yield return new WaitForSeconds(prefix.length);
        }

        AnimationState idle = anim[IDLE_ANIM_NAME];
        if (idle != null)
        {
            // Loop is set on the state so that Idle keeps repeating after the intro.
            idle.wrapMode = WrapMode.Loop;
            anim.Play(IDLE_ANIM_NAME);
        }
    }

    // NGUI 拖动
    void OnDrag(Vector2 delta)
    {
        if (isCanRotate && m_model != null)
        {
            // Example: dragging 20 pixels to the right turns the model minus 10 degrees around Y.
            m_model.transform.Rotate(0, -delta.x * ROTATE_SPEED, 0);
        }
    }
}
