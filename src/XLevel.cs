/*
 * Fills one level-select entry from a level's JSON config: stars, drop items, icon and border, a
 * background chosen by level type, the boss tag, the localized name, a pass marker for treasure
 * levels and an optional guide button. Each part is a sub-object found by name on first access and
 * cached. SetStage does all the filling, SetListener wires the entry's button to a callback that
 * receives the level data, and SetEnable and SetHighlight change state later. Exceptions during
 * filling are logged rather than thrown, so a bad config can leave the entry partly filled.
 */
using UnityEngine;

public class XLevel : XUIBehaviour
{
    private GameObject m_levelName;
    private GameObject m_pass;
    private GameObject m_bossTag;
    private GameObject m_box;
    private GameObject m_starLevel;
    private GameObject m_itemList;
    private GameObject m_highlight;
    private GameObject m_guideBtn;

    /// <summary>
    /// Each accessor searches the subtree recursively only while its field is null. A child that
    /// isn't found stays null and is searched for again on every access, and a destroyed child
    /// compares equal to null in Unity, so it is searched for again too.
    /// </summary>
    public GameObject levelName
    {
        get
        {
            if (m_levelName != null)
                return m_levelName;

            m_levelName = this.gameObject.FindSubObjectRecursive("Name");
            return m_levelName;
        }
    }

    public GameObject pass
    {
        get
        {
            if (m_pass != null)
                return m_pass;

            m_pass = this.gameObject.FindSubObjectRecursive("Pass");
            return m_pass;
        }

    }

    public GameObject bossTag
    {
        get
        {
            if (m_bossTag != null)
                return m_bossTag;

            m_bossTag = this.gameObject.FindSubObjectRecursive("BossTag");
            return m_bossTag;
        }
    }

    public GameObject box
    {
        get
        {
            if (m_box != null)
                return m_box;

            m_box = this.gameObject.FindSubObjectRecursive("Box");
            return m_box;
        }
    }

    public GameObject starLevel
    {
        get
        {
            if (m_starLevel != null)
                return m_starLevel;

            m_starLevel = this.gameObject.FindSubObjectRecursive("StarLevel");
            return m_starLevel;
        }
    }

    public GameObject itemList
    {
        get
        {
            if (m_itemList != null)
                return m_itemList;

            m_itemList = this.gameObject.FindSubObjectRecursive("ItemList");
            return m_itemList;
        }
    }

    public GameObject highlight
    {
        get
        {
            if (m_highlight != null)
                return m_highlight;

            m_highlight = this.gameObject.FindSubObjectRecursive("Highlight");
            return m_highlight;
        }
    }

    public GameObject guideBtn
    {
        get
        {
            if (m_guideBtn != null)
                return m_guideBtn;

            m_guideBtn = this.gameObject.FindSubObjectRecursive("GuideBtn");
            return m_guideBtn;
        }
    }

    /// <summary>
    /// Boss levels use "Group25", Treasure "Group27", every other type "Group26"; the same name is
    /// set on both the UIButton and the UISprite of this object.
    /// </summary>
    void SetBg(MAINLINE_LEVEL_TYPE type)
    {
        string background = "Group26";

        if(type == MAINLINE_LEVEL_TYPE.Boss)
        {
            background = "Group25";
        }
        else if (type == MAINLINE_LEVEL_TYPE.Treasure)
        {
            background = "Group27";
        }

        gameObject.GetComponent<UIButton>().SetButtonSpriteName(background);
        gameObject.GetComponent<UISprite>().SetSpriteName(background);
    }

    /// <summary>
    /// Looks the level up in the "levels" config and fills the entry with the guide button hidden;
    /// a failed lookup is logged, not thrown.
    /// </summary>
    public void SetStage(string levelID)
    {
        try
        {
            JsonTree levelCfg = ConfigManager.GetConfig("levels", levelID);
            SetStage(levelCfg, false);
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public void SetStage(JsonTree level, bool isShowGuideBtn)
    {
        try
        {
            MAINLINE_LEVEL_TYPE levelType = level.GetEnum<MAINLINE_LEVEL_TYPE>("type");

            int starLevelCount = level.GetInt("star_level");
            // Stars are hidden for Treasure levels and for any level whose star_level is 0.
            if (starLevelCount == 0 || levelType == MAINLINE_LEVEL_TYPE.Treasure)
            {
                starLevel.SetActive(false);
            }
            else
            {
                starLevel.SetActive(true);
                starLevel.GetComponent<XStarLevel>().SetStarLevel(starLevelCount);
            }

            // The highlight is reset on every fill; callers turn it back on with SetHighlight.
            highlight.SetActive(false);

            var items = level.GetStringList("drop_item_ids");
            var list = itemList.GetComponent<XList>();
            // Resize grows or shrinks the list to exactly one element per drop id before filling,
            // so nothing is left over from a previous level.
            list.Resize(items.Count);
            for (int i = 0; i < items.Count; ++i)
            {
                list[i].GetComponentInChildren<XViewBox>().SetItem(items[i]);
            }

            NGUIEx.GetWidget<UISprite>(box, "Icon").SetSpriteName(level.GetString("icon"));
            // border defaults to 1 and indexes s_findingQualityBorders directly.
            NGUIEx.GetWidget<UISprite>(box, "Border").SetSpriteName(XViewBox.s_findingQualityBorders[level.GetInt("border", 1)]);

            SetBg(levelType);

            if (levelType == MAINLINE_LEVEL_TYPE.Boss)
            {
                bossTag.SetActive(true);
            }
            else
            {
                bossTag.SetActive(false);
            }

            levelName.GetComponent<UILabel>().SetTextKey(level.GetString("name"));

            // The Pass marker shows only for Treasure levels whose config has once set.
            if (levelType == MAINLINE_LEVEL_TYPE.Treasure)
            {
                pass.SetActive(level.GetBool("once"));
            }
            else
            {
                pass.SetActive(false);
            }

            guideBtn.SetActive(isShowGuideBtn);
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        // Uses the first UIButton found on this object or its children. The closure captures
        // userdata, so every click passes the same JsonTree to cb.
        gameObject.GetComponentInChildren<UIButton>().SetListener(() =>
        {
            cb(userdata);
        });
    }

    public void SetEnable(bool b)
    {
        gameObject.GetComponent<UIButton>().isEnabled = b;
    }

    public void SetHighlight(bool b)
    {
        highlight.SetActive(b);
    }
}
