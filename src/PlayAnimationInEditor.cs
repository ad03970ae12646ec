/*
 * An edit-mode component that only stores an Animation, an idle clip and a start time.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayAnimationInEditor : MonoBehaviour
{
    Animation mAnim;
    AnimationClip mIdle;

    float m_animStartTime;
};
