/*
 * Base for all combat effects: it stores the config tree, times the effect's life, plays an
 * optional sound, follows combat freezes and tears everything down. Subclasses call Init first,
 * then do their own placement and allocation, then LaterInit, which raises the effect into overlay
 * when its sender is in an active skill. Each frame the effect disposes itself once keep_time has
 * passed, unless it is paused or keep_time is zero. A freeze listener calls Pause and Resume,
 * which halt and restart particles, animations and sound across the whole hierarchy.
 */
using SysInt = System.Int32;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FxEffect : XSmartBehaviour
{
    protected GameObject m_sender;
    protected string m_belongSkillID;
    protected JsonTree m_prop;
    protected float m_overTime;
    protected GameObject m_fx;

    private AudioClip m_audioClip;
    private AudioSource m_audio;
    private float m_keep_time;

    public FxEffect() {
    }

    public virtual void Init(JsonTree ps) {
        TimeInit(true);
        m_prop = ps;
        m_keep_time = m_prop.GetFloat("keep_time");
        // Absolute expiry time. For example, keep_time 2 at time 10 disposes the effect on the
        // first unpaused frame after 12.
        m_overTime = GetTime() + keep_time;
        m_sender = m_prop.GetObject("sender") as GameObject;
        m_belongSkillID = m_prop.GetString("belong_skill_id");
        // Whenever the freeze controller signals, the effect pauses or resumes depending on
        // whether its sender and skill should be frozen.
        CombatFreezeController.instance.SetListener(this, (XEvent e) =>
        {
            bool should_be_freeze = CombatFreezeController.IsShouldBeFreeze(m_sender, m_belongSkillID);
            if (should_be_freeze)
            {
                Pause();
            }
            else
            {
                Resume();
            }
        });
        
        string sound = m_prop.GetString("sound");
        if (!string.IsNullOrEmpty(sound)) {
            // A bare name is looked up under sound/, while a path containing a slash is used as
            // given.
            if (sound.IndexOf("/") == -1)
            {
                sound = "sound/" + sound;
            }
            m_audioClip = GlobalManager.instance.LoadAudioClip(sound);
            m_audio = gameObject.CheckAddComponent<AudioSource>();
            PlaySound();
        }
    }

    public virtual void LaterInit(JsonTree cfg)
    {
        // An absent or dead sender leaves the overlay off.
        if (m_sender != null && !m_sender.IsDead())
        {
            bool isActiveSkill = m_sender.GetActiveSkillController().IsActiveSkillState();
            if (isActiveSkill)
            {
                gameObject.SetOverlay(true);
            }
        }
    }

    protected override void OnFrameUpdate() {
        base.OnFrameUpdate();
        if (IsPaused())
        {
            return;
        }
        if (IsSelfDestroy())
        {
            if (GetTime() > m_overTime)
            {
                Dispose();
            }
        }
    }

    public string fx_type
    {
        get
        {
            return m_prop.GetString("type");
        }
    }

    public float keep_time
    {
        get {
            return m_keep_time;
        }
        set {
            m_keep_time = value;
        }
    }

    public string res_path
    {
        get
        {
            return m_prop.GetString("res_path");
        }
    }

    public float destroy_delay
    {
        get
        {
            return m_prop.GetFloat("destroy_delay");
        }
    }

    public GameObject fxObject
    {
        get
        {
            return m_fx;
        }
        set
        {
            this.m_fx = value;
        }
    }

    public bool isHitFx
    {
        get
        {            
            return m_prop.GetString("src_bone") == "Attach_HitPoint";
        }
    }

    public bool isScreenShakeFx
    {
        get
        {
            return m_prop.GetString("type") == "screen_shake";
        }
    }

    /// <summary>
    /// Stops the sound and releases the config tree, so m_prop is null after this call.
    /// </summary>
    public virtual void Dispose()
    {
        StopSound();
        JsonTree.FreeJsonTree(m_prop);
        m_prop = null;
        // Everything is reactivated and set playing, including anything paused by a freeze, before
        // every particle system is stopped.
        AwakeAllParticleSystems(gameObject, true);
        ParticleSystem[] ps = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in ps)
        {
            p.Stop();
        }
        ObjectBuilder.DestroyFxEffect(this);
    }

    void PlaySound()
    {
        if (m_audioClip != null && m_audio != null)
        {
            m_audio.clip = m_audioClip;
            m_audio.loop = false;
            m_audio.Play();
        }
    }

    void StopSound()
    {
        if (m_audioClip != null && m_audio != null)
        {
            m_audio.clip = null;
            m_audio.Stop();
            // Clearing m_audio makes later play, pause and stop calls do nothing.
            m_audio = null;
        }
    }

    void PauseSound()
    {
        if (m_audioClip != null && m_audio != null)
        {
            m_audio.Pause();
        }
    }

    public bool IsSelfDestroy()
    {
        // A keep_time of zero means the effect lives until something else calls Dispose.
        return keep_time != 0;
    }

    /// <summary>
    /// Activates go if it is inactive, then plays or pauses every particle system and enables or
    /// disables every Animation and Animator below it; b true means play.
    /// </summary>
    public static void AwakeAllParticleSystems(GameObject go, bool b)
    {
        if (!go.activeSelf)
        {
            go.SetActive(true);
        }
        bool play = b;
        ParticleSystem[] ps = go.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in ps)
        {
            if (!play)
            {
                p.Pause();
            }
            else
            {
                p.Play();
            }
        }
        Animation[] anims = go.GetComponentsInChildren<Animation>();
        foreach (Animation anim in anims)
        {
            if (!play)
            {
                anim.enabled = false;
            }
            else
            {
                anim.enabled = true;
            }
        }

        Animator[] animators = go.GetComponentsInChildren<Animator>();
        foreach (Animator animator in animators)
        {
            if (!play)
            {
                animator.enabled = false;
            }
            else
            {
                animator.enabled = true;
            }
        }
    }

    /// <summary>
    /// Adds the fx's res_path and sound as keys in preloads, then follows hit_fx into the effect
    /// spawned on hit; a repeated path just overwrites the same key.
    /// </summary>
    public static void GetPreLoadResource(string fx_id, Dictionary<string, bool> preloads)
    {
        var config = ConfigManager.GetConfig("fx", fx_id);
        if (config != null)
        {
            string res_path = config.GetString("res_path");
            if (!string.IsNullOrEmpty(res_path))
            {
                preloads[res_path] = true;
            }
            res_path = config.GetString("sound");
            if (!string.IsNullOrEmpty(res_path))
            {
                if (res_path.IndexOf("/") == -1)
                {
                    res_path = "sound/" + res_path;
                }
                preloads[res_path] = true;
            }

            string hit_fx = config.GetString("hit_fx");
            if (!string.IsNullOrEmpty(hit_fx))
            {
                GetPreLoadResource(hit_fx, preloads);
            }
        }
    }

    [ContextMenu("Pause")]
    public override void Pause()
    {
        // This guard, and the one in Resume, keeps repeated freeze signals from pausing or
        // restarting particles and sound a second time.
        if (IsPaused())
        {
            return;
        }

        base.Pause();
        AwakeAllParticleSystems(gameObject, false);
        PauseSound();
    }

    [ContextMenu("Resume")]
    public override void Resume()
    {
        if (!IsPaused())
        {
            return;
        }

        base.Resume();
        AwakeAllParticleSystems(gameObject, true);
        ResumeSound();
    }

    private void ResumeSound()
    {
        if (m_audioClip != null && m_audio != null)
        {
            m_audio.UnPause();
        }
    }
}
