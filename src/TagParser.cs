/*
 * Singleton that fills placeholders in skill description text with values computed for the skill.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class TagParser
{   
    private TagParser () {}
    private static TagParser s_instance = new TagParser();
    public static TagParser instance {
        get {
            return s_instance;
        }
    }

    public string ParseSkillDesc(JsonTree skill, string desc)
    {
        // Matches a word token opened by "{" or "%" and closed by "%" or "}", such as
        // "{dmg_fire}". When a token contains "dmg_", that text is removed and the token becomes
        // the skill effect value for what remains, truncated toward zero (12.7 gives "12"). Any
        // other token becomes an empty string.
        var ret = Regex.Replace(desc, @"[{%]([\w]+)[%}]",  delegate(Match match) {
            Group group = match.Groups[1];
            Capture cap = group.Captures[0];
            string v = cap.ToString();
            int r = v.IndexOf("dmg_");
            if(r >= 0){
                v = v.Replace("dmg_", string.Empty);
                float fv = SkillController.GetSkillEffectValue(skill, v);
                return ((int)fv).ToString();
            }
            return string.Empty;
        });
        return ret;
    }

}
