/*
 * Stores the sound on/off choice in PlayerPrefs and applies it to the global audio volume.
 */
using UnityEngine;

public class SettingMgr 
{
	public SettingMgr () 
	{
	}
	
	private static SettingMgr s_inst = new SettingMgr();
	public static SettingMgr instance{
		get{
			return s_inst;
		}
	}

	public void Start() {
		// Must be called to apply the stored choice at launch: on means volume 0.5, off means 0.
		AudioListener.volume = sound_on ? 0.5f : 0.0f;
	}

	public static bool sound_on{
		get {
			// The key stores 1 for off, so a missing key reads as 0 and sound defaults to on.
			return PlayerPrefs.GetInt ("sound_off") == 0 ? true : false;
		}
		set	{
			PlayerPrefs.SetInt ("sound_off", value ? 0 : 1);
			AudioListener.volume = value ? 0.5f : 0.0f;
		}
	}
	
	/// <summary>
	/// toggle sound on or off
	/// </summary>
	public static void SwitchSounds(){
		sound_on = !sound_on;
	}
}
