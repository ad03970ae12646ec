/*
 * Holds the current language and formats property values for display using the property_desc
 * config. Start fixes the language; LateStart then reloads the Localization config and loads the
 * dictionary named by the stored player preference. The static helpers look up a property's entry
 * to decide its visibility, format mode, rate display and sort order.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class LocalizationMgr
{
	private static String m_language = null;

	private static LocalizationMgr s_instance = new LocalizationMgr();
	public static LocalizationMgr instance
	{
		get
		{
			return s_instance;
		}
	}
	
	public static String language
	{
		get
		{
			return m_language;
		}
		private set
		{
			// Setting the language also pushes the value into Localization, so the two stay in
			// step.
			m_language = value;
			Localization.language = value;
		}
	}

	public void Start ()
	{
		language = SelectLanguage();
	}
	
	public void LateStart ()
	{
		ConfigManager.ReloadConfig( "Localization" );
		// The dictionary comes from the Language preference, defaulting to English, not from the
		// language property set in Start.
		Localization.LoadDictionary ( UnityEngine.PlayerPrefs.GetString("Language", "English") );
	}

	private String SelectLanguage ()
	{
		return "Chinese";
	}

	public static bool IsShowProp( string propName, bool isGrowProp ) 
	{
		bool isTrue = true;
		JsonTree propCfg = ConfigManager.GetConfig( "property_desc", propName );
		if ( isGrowProp )
		{
			// Returns true unless the hide flag for the chosen kind of property is set.
			return propCfg.GetBool( "grow_hide" ) != isTrue;
		}
		else
		{
			return propCfg.GetBool("hide") != isTrue;
		}
	}
	public static bool IsValueTooSmall( string propName, bool isGrowProp, float val )
	{
		JsonTree propCfg = ConfigManager.GetConfig( "property_desc", propName );
		string format;
		if ( isGrowProp )
		{
			format = propCfg.GetString( "grow_display_format" );
		}
		else
		{
			format = propCfg.GetString( "display_format" );
		}
		if ( format != "int" )
		{
			// Non-integer formats are scaled first, so 0.0005 becomes 0.5 and counts as too small,
			// while 0.002 becomes 2 and does not.
			val = val * 1000;
		}
		return val < 1;
		
	}
	public static string GetPropRate( string propName, float val, int level )
	{
		JsonTree propCfg     = ConfigManager.GetConfig( "property_desc", propName );
		bool     isShowRate  = propCfg.GetBool( "is_show_prop_rate" );
		if ( isShowRate )
		{
			// DamageObject converts each supported property to a rate, most of them using the
			// level, and the result is formatted in the configured mode. Unsupported names log an
			// exception and yield an empty string.
			string   mode     = propCfg.GetString( "prop_rate_display_format" );
			switch ( propName )
			{
			case "attack_speed":
			{
				return FormatPropValue( DamageObject.GetAttackSpeed(val), mode );
			}
			case "hp_recover_value": 
			{
				return FormatPropValue( DamageObject.GetHpRecoverRate(val, level), mode );
			}	
			case "rage_recover_value": 
			{
				return FormatPropValue( DamageObject.GetRageRecoverRate(val, level), mode );
			}	
			case "critical_attack": 
			{
				return FormatPropValue( DamageObject.GetCriticalRate(val, level), mode );
			}	
			case "miss": 
			{
				return FormatPropValue( DamageObject.GetMissRate(val, level), mode );
			}
			case "blood_absorb": 
			{
				return FormatPropValue( DamageObject.GetBloodAbsorbRate(val, level), mode );
			}
			case "heal_output": 
			{
				return FormatPropValue( DamageObject.GetHealUpgradeRate(val, level), mode );
			}
			default:
			{
				GlobalManager.LogException( new System.Exception("this prop no support show rate") );
				return string.Empty;
			}
			}
		}
		else
		{
			return string.Empty;
		}
	}

    public static string FormatPropValue( string propName, float value )
    {
	    return FormatPropValue( propName, value, false );	
    }
	public static string FormatPropValue( string propName, float value, bool isGrowProp )
	{
		JsonTree propCfg = ConfigManager.GetConfig( "property_desc", propName );
		string formatMode;
		if ( isGrowProp )
		{
			formatMode = propCfg.GetString( "grow_display_format" );
		}
		else
		{
			formatMode = propCfg.GetString( "display_format" );
		}
		return FormatPropValue( value, formatMode );
		
	}
	public static string FormatPropValue( float value, string formatMode )
	{
		string valStr;
		if ( formatMode == "int" )
		{
			valStr = value.ToString("f0");
		}
		else if ( formatMode == "float" )
		{
			valStr = value.ToString("f2");
		}
		else if ( formatMode == "percent" )
		{
			// The p format multiplies by 100 and keeps two decimals, so 0.125 shows as 12.50 with
			// the culture's percent sign.
			valStr = value.ToString("p");
		}
		else if ( formatMode == "second" )
		{
			// The value is rounded to whole seconds, so 3.6 becomes 4s.
			valStr = value.ToString("f0") + "s";
		}
		else
		{
			// Any other mode is used directly as a .NET numeric format string.
			valStr = value.ToString( formatMode );
		}
		return valStr;
	}

	public static void SortPropNameList( List<string> propNameList )
	{
		if ( propNameList == null || propNameList.Count == 0 )
    	{
    		return;
    	}
		JsonTree propDescCfg = ConfigManager.GetConfig( "property_desc" );
		propNameList.Sort( ( string nameA, string nameB ) => {
			JsonTree propSortCfgA   = propDescCfg.GetSubJsonTree( nameA ); 
			JsonTree propSortCfgB   = propDescCfg.GetSubJsonTree( nameB ); 
			// The sort is ascending by each entry's sort field, so sort 3 comes before sort 7.
			return propSortCfgA.GetInt("sort") - propSortCfgB.GetInt("sort");
		} );
	}
}
