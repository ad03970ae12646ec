/*
 * TeleportEffect plays a start fx, then moves the master one grid step in front of the first
 * target and turns it to face that target. Stop plays an end fx at the master's new position. With
 * no targets, or no front position, it stops at once and reports failure.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeleportEffect : XObjectEffect 
{
    public TeleportEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        base.Start();

        string fxID = m_prop.GetString( "start_fx_id" );
        if( !string.IsNullOrEmpty(fxID) )
        {
            JsonTree args = JsonTree.AllocateJsonTree();
            args.SetString( "fx_id", fxID);
            args.SetObject( "src_pos", m_master.GetPosition() );
            args.SetObject( "sender", m_master );
            args.SetString("belong_skill_id", m_skillProp.GetString("id"));
            ObjectBuilder.CreateFxEffect( args );
        }

        // Only the first target is used.
        List<GameObject> targets = m_prop.GetObject( "targets" ) as List<GameObject>;
        if (targets == null || targets.Count == 0)
        {
            // The start fx has already played by this point.
            Stop();
            return false;
        }

        GameObject target = targets[0];
        Vector3? pos = target.GetFrontGridPosition(1);
        if (!pos.HasValue)
        {
            Stop();
            return false;
        }

        m_master.SetPosition( pos.Value );

        if (target != null)
        {
            m_master.LookAt(target);
        }

        return true;
    }

    public override void Stop()
    {
        base.Stop();

        string fxID = m_prop.GetString( "fx_id" );
        if( !string.IsNullOrEmpty(fxID) )
        {
            JsonTree args = JsonTree.AllocateJsonTree();
            args.SetString( "fx_id", fxID );
            args.SetObject( "src_pos", m_master.GetPosition() );
            args.SetObject( "sender", m_master );
            ObjectBuilder.CreateFxEffect( args );
        }
    }
}
