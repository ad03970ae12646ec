/*
 * Singleton that replays a stored battle report. It builds two persistent actors from the report's
 * "a_player" and "b_player" trees and starts a "playback" battle with the report's seed. When the
 * battle ends it returns to the city and destroys those actors.
 */
using UnityEngine;

public class PlaybackMgr 
{
	public PlaybackMgr()
    {
    }

    static PlaybackMgr _instance = new PlaybackMgr();
    public static PlaybackMgr instance{
        get{
            return _instance;
        }
    }

    GameObject m_aplayer;
    GameObject m_bplayer;
    
    public void StartPlayback(JsonTree report)
    {
        // Destroys actors left from an earlier playback before the new ones replace the
        // references.
        ClearResource();
        var aplayer = report.GetSubJsonTree("a_player");
        var bplayer = report.GetSubJsonTree("b_player");
        m_aplayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, aplayer);
        m_bplayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, bplayer);
        
	    GlobalManager.instance.StartBattle("playback"
        , JsonTree.Create(
            "a_player", m_aplayer,
            "b_player", m_bplayer,
            "on_over", new XEventHandler((ev)=>OnPlaybackOver(ev)),
            "seed", (uint)report.GetInt("seed")
	        ));
    }

    void OnPlaybackOver(XEvent ev)
    {
        CityMgr.instance.EnterCity();
        ClearResource();
    }

    void ClearResource()
    {
        // Unity's object check skips actors that were never created or are already destroyed.
        if(m_aplayer){
            GameObject.Destroy(m_aplayer);
        }
        if(m_bplayer){
            GameObject.Destroy(m_bplayer);
        }
    }
}
