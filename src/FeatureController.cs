/*
 * Decides whether a feature is open to the player and builds localized text saying at which levels
 * it opens. Both use the feature's config entry, and the open check also uses the player level
 * from the prop controller cached in OnStart.
 */
using UnityEngine;
using System.Collections.Generic;

public class FeatureController : XActorBehaviour
{
    PropController m_psCtrl;

    protected override void OnStart()
    {
        base.OnStart();

        m_psCtrl = gameObject.GetPropController();
    }

    // j判断玩家是否已开启該功能
    public bool IsFeatureOpen(string featureName)
    {
        JsonTree config = ConfigManager.GetConfig("feature", featureName);
        // A feature with no config entry counts as open.
        if (config == null)
        {
            return true;
        }

        if (config.GetBool("is_close"))
        {
            return false;
        }

        int playerLevel = m_psCtrl.GetInt("level");
        List<int> lvls = config.GetIntList("limit_level");
        // Two levels give a half-open range, e.g. [10, 20] is open from level 10 through 19. With
        // any other count, only the first level acts as a lower bound.
        if (lvls.Count == 2)
        {
            return playerLevel >= lvls[0] && playerLevel < lvls[1];
        }
        else
        {
            return playerLevel >= lvls[0];
        }
    }

    // XX功能在XX级开放
    public string GetFeatureOpenStr(string featureName)
    {
        JsonTree config = ConfigManager.GetConfig("feature", featureName);
        // Unlike IsFeatureOpen, a missing entry here logs an error and returns an empty string.
        if (config == null)
        {
            Debug.LogError("can not found the feature, name :" + featureName);
            return string.Empty;
        }

        if (config.GetBool("is_close"))
        {
            return Localization.Get("s_feature_no_open");
        }

        List<int> lvls = config.GetIntList("limit_level");
        string name = Localization.Get(config.GetString("name"));
        if (lvls.Count == 2)
        {
            return string.Format(Localization.Get("s_feature_from_n_to_m_level_open"), name, lvls[0], lvls[1]);
        }
        else
        {
            return string.Format(Localization.Get("s_feature_n_level_open"), name, lvls[0]);
        }
    }
}
