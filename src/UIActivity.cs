/*
 * Lists the current activities and shows the details of the one that is selected. Each time it is
 * shown, it rebuilds the list from the activity controller, selects the first entry, and fills the
 * content area with its name, period, server time, description, rewards and an optional model
 * preview. Clicking a row makes that activity the selection and redraws the details. Rows of type
 * "9" also open the redeem screen. The reward panel is built from the activity's "type" and
 * "reward" fields and is then moved under the description text.
 */
using UnityEngine;
using System;

public class UIActivity : XUI {
    private UIActivity() {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart() {
        base.OnStart();
    }

    protected override void OnShow(XEvent e) {
        base.OnShow(e);
        UpdateUI();
    }

    /// <summary>
    /// The activity whose details are shown; null when the list is empty, which hides the content
    /// area.
    /// </summary>
    private JsonTree m_act;
    private void UpdateUI() {
        // Cleared first so that an empty list leaves nothing selected instead of keeping an
        // earlier activity.
        m_act = null;
        var actList = GlobalManager.main_actor.GetActivityController().GetActivityList();
        XList activityList = xWidget<XList>("activity_list");

        activityList.Resize(actList.Count);
        for (int i = 0; i < actList.Count; ++i) {
            var act = actList[i];
            // The first activity is the default selection, so the details panel is filled as soon
            // as the view opens.
            if (i == 0) m_act = act;
            var instance = activityList[i];
            var name = instance.GetWidget<UILabel>("name");
            name.SetTextKey(act.GetString("name"));

            var time_desc = instance.GetWidget<UILabel>("time_desc");
            var start = act.GetTime("start_time");
            var end = act.GetTime("end_time");
            // A span of more than 360 days counts as permanently open: a 365-day span shows the
            // "s_open" text, while a 30-day span shows its start and end dates.
            if ((end - start).TotalDays > 360) {
                time_desc.SetTextKey("s_open");
            } else {
                time_desc.text = string.Format("{0} - {1}", start.ToShortDateString(), end.ToShortDateString());
            }
            var open = instance.gameObject.FindSubObject("open");

            // The "open" marker is on only while ActivityController reports that the activity is
            // running now.
            if (ActivityController.IsActivityTime(act)) {
                open.SetActive(true);
            } else {
                open.SetActive(false);
            }

            instance.GetComponent<UIButton>().SetListener(delegate () {
                // The click captures its own row's activity, so each button selects the activity
                // it was built for.
                m_act = act;
                UpdateActivityDesc();
                // Type "9" refreshes the details and then also opens "RedeemUI" on top.
                if (m_act.GetString("type") == "9") {
                    UIMgr.instance.ShowUI("RedeemUI");
                }
            });
        }
        // Runs after the loop so the details show the default selection, or get hidden when there
        // are no activities.
        UpdateActivityDesc();
    }

    private void UpdateActivityDesc() {
        var obj = gameObject.FindSubObjectRecursive("content_area");
        if (m_act == null) {
            obj.SetActive(false);
            return;
        }
        obj.SetActive(true);

        var name_desc = obj.GetWidget<UILabel>("name");
        name_desc.SetTextKey(m_act.GetString("name"));
        var time_desc = obj.GetWidget<UILabel>("time_desc");
        var start = m_act.GetTime("start_time");
        var end = m_act.GetTime("end_time");
        // Uses the same 360-day rule as the list rows, but the detail view adds times of day to
        // the dates.
        if ((end - start).TotalDays > 360) {
            time_desc.SetTextKey("s_open");
        } else {
            time_desc.text = string.Format("{0} {1} - {2} {3}", start.ToShortDateString(), start.ToShortTimeString(), end.ToShortDateString(), end.ToShortTimeString());
        }

        // Server time is shown next to the activity period so that it is compared against the
        // server clock, not the device clock.
        var server_time = GlobalManager.serverTime;
        obj.GetWidget<UILabel>("server_time_desc").text = string.Format("{0} {1}", server_time.ToShortDateString(), server_time.ToShortTimeString());

        var desc = obj.GetWidget<UILabel>("desc");
        desc.SetTextKey(m_act.GetString("desc"));

        // The rewards are built before the layout is placed, so the placement below works on the
        // layout's final content.
        UpdateRewardInfo();

        XLayout reward_layout = xWidget<XLayout>("reward_layout");

        // NGUI worldCorners starts at the bottom-left corner, so the reward layout, aligned
        // top-left in UpdateRewardInfo, begins just below the start of the description.
        var pos_temp = desc.worldCorners;
        var pos = pos_temp[0];
        reward_layout.transform.position = pos;

        var model = m_act.GetString("model_preview");
        var model_preview = obj.FindSubObject("model");
        // The model preview is shown only when "model_preview" is non-empty; otherwise the preview
        // object is hidden.
        if (!string.IsNullOrEmpty(model)) {
            model_preview.SetActive(true);
            var previewer = model_preview.GetComponent<XModelPreviewer>();
            previewer.PreviewModel(model, 1);
        }else {
            model_preview.SetActive(false);
        }
    }

    private void UpdateRewardInfo() {
        try {
            XLayout layout = xWidget<XLayout>("reward_layout");
            // Auto size with a top-left pivot lets the list grow downward from the point where
            // UpdateActivityDesc places it.
            layout.auto_adjust_size = true;
            layout.align = UIWidget.Pivot.TopLeft;

            // Cleared on every call, so types without reward handling end with an empty layout.
            layout.Clear();
            string type = m_act.GetString("type");
            switch (type) {
            // 充值
            case "1":
            case "2":
            case "3":
            case "4":
            case "6":
            case "8":
                // Every listed type gets this heading, including "3", which has no inner case and
                // so shows only the heading.
                layout.AddTextKey("s_activity_reward");

                switch (type) {
                // 充值
                case "1": {
                        XLayout line0 = layout.AddHorizontal();
                        line0.SetCSSTag("act_reward");
                        // For type "1", "reward" is a single mail_template id, and its rewards
                        // form one line.
                        JsonTree cfg1 = ConfigManager.GetConfig("mail_template", m_act.GetString("reward"));
                        line0.AddRewards(cfg1);
                    }
                    break;
                // 累计充值
                case "2": {
                        // "reward" is a flat list of pairs: threshold then mail_template id. The
                        // loop stops at Count - 1, so a five-entry list gives two lines and
                        // ignores its last entry, and a one-entry list gives none.
                        var list = m_act.GetStringList("reward");
                        for (int i = 0; i < list.Count - 1; i += 2) {
                            XLayout line = layout.AddHorizontal();
                            line.SetCSSTag("act_reward");
                            line.AddHorizontal().AddText(string.Format(Localization.Get("s_accu_recharge"), list[i]));
                            JsonTree cfg = ConfigManager.GetConfig("mail_template", list[i + 1]);
                            line.AddHorizontal().AddRewards(cfg);
                        }
                    }
                    break;
                // 登录
                case "4": {
                        var list = m_act.GetStringList("reward");
                        for (int i = 0; i < list.Count - 1; i += 2) {
                            XLayout line = layout.AddHorizontal();
                            line.SetCSSTag("act_reward");
                            // Same pair layout as type "2", but the first item of each pair fills
                            // the login reward text.
                            line.AddHorizontal().AddText(string.Format(Localization.Get("s_act_login_reward"), list[i]));
                            JsonTree cfg = ConfigManager.GetConfig("mail_template", list[i + 1]);
                            line.AddHorizontal().AddRewards(cfg);
                        }
                    }
                    break;
                // 升爵
                case "6": {
                        var list = m_act.GetStringList("reward");
                        for (int i = 0; i < list.Count - 1; i += 2) {
                            XLayout line = layout.AddHorizontal();
                            line.SetCSSTag("act_reward");
                            // Here the first item of each pair is a nobility config id, and the
                            // line shows that nobility's localized name.
                            string nobility = Localization.Get(ConfigManager.GetConfig("nobility", list[i]).GetString("name"));
                            line.AddHorizontal().AddText(string.Format(Localization.Get("s_act_nobility_levelup_reward"), nobility));
                            JsonTree cfg = ConfigManager.GetConfig("mail_template", list[i + 1]);
                            line.AddHorizontal().AddRewards(cfg);
                        }
                    }
                    break;
                // 国家发展
                case "8": {
                        var list = m_act.GetStringList("reward");
                        for (int i = 0; i < list.Count - 1; i += 2) {
                            XLayout line = layout.AddHorizontal();
                            line.SetCSSTag("act_reward");
                            // Here the first item of each pair is a nation_grow id, and the text
                            // gets its localized name and its star level.
                            JsonTree nation_level = ConfigManager.GetConfig("nation_grow", list[i]);
                            string nation = Localization.Get(nation_level.GetString("name"));
                            line.AddHorizontal().AddText(
                                string.Format(Localization.Get("s_act_nation_upgrade_reward"), nation, nation_level.GetInt("star_level"))
                            );
                            JsonTree cfg = ConfigManager.GetConfig("mail_template", list[i + 1]);
                            line.AddHorizontal().AddRewards(cfg);
                        }
                    }
                    break;
                }
                break;
            }

            layout.Layout();
        }
        catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }
}
