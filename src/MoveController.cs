/*
 * Drives a unit's movement each frame, either to a fixed point or toward a grid cell near an
 * enemy. MoveToFixedPos and MoveToFrontLine set the mode and target and switch to MOVING.
 * OnFrameUpdate then steps the transform; in seek mode it also re-finds the enemy and re-reserves
 * a cell, until the move reaches, fails or is stopped. Cells are claimed with SetWantGo and
 * released by StopMove or when the cell changes. Property-change and freeze events stop, pause or
 * resume the motion.
 */
using UnityEngine;

[AddComponentMenu("Object/MoveController")]
public class MoveController : XObjectBehaviour
{
    /// <summary>
    /// This is the outcome of the current move. The FAIL values are set only in seek mode, and like
    /// REACH they end the per-frame updates.
    /// </summary>
    public enum STATE
    {
        IDLE,
        MOVING,
        REACH,
        FAIL_NO_ENEMY,
        FAIL_NO_GRID_TO_GO,
        FAIL_NO_PATH
    };
    private enum MoveMode
    {
        SEEK_ENEMY,
        POSITION,
    };
    private STATE m_state;
    private MoveMode m_moveMode;
    private GameObject m_target;
    private int m_dist;
    private float m_view_dist;
    private Vector3 m_targetPos;
    private EventController m_eventCtrl;
    private Transform m_cachedTransform;

    private Vector3 m_realTargetPos;

    /// <summary>
    /// A value of -1 means no cell is reserved; StopMove and __MoveToGrid check it to know what to
    /// release.
    /// </summary>
    private int m_target_grid_id = -1;

    private NavMeshPath m_navPath = new NavMeshPath();
    private NavMeshPath m_tempPath = new NavMeshPath();
    private float m_baseSpeed = 6;
    private float m_speed
    {
        get
        {
            CombatController ctrl = gameObject.GetCombatController();
            // move_speed is a percentage of the base speed and defaults to 100, so 150 gives 1.5 ×
            // 6 = 9 units per second. It is read each time it is used, so a change applies on the
            // next frame.
            return ctrl.GetCombatProps().GetFloat( "move_speed", 100 ) / 100 * m_baseSpeed;
        }
    }


    protected override void OnStart ()
    {
        base.OnStart();
        BehaviorController behaviorCtrl = gameObject.GetBehaviorController();
        m_eventCtrl = gameObject.GetEventController();
        m_eventCtrl.SetEventListener( "property_change.n_cp.move_speed", this, SyncSpeed );
        m_eventCtrl.SetEventListener( "property_change.e_cp.move_speed", this, SyncSpeed );
        m_eventCtrl.SetEventListener( "property_change.e_cp_p.move_speed", this, SyncSpeed );
        m_eventCtrl.SetEventListener( "property_change.no_move", this, delegate(XEvent e) {
            // Entering the no-move condition cancels any move and releases the reserved cell.
            if ( behaviorCtrl.isNoMove )
            {
                StopMove();
            }
        });

        m_state = STATE.IDLE;
        m_target_grid_id = -1;
        m_targetPos = Vector3.zero;
        m_target = null;

        m_cachedTransform = transform;
        // The freeze check runs again on every freeze event and pauses or resumes this component;
        // OnFrameUpdate skips stepping while paused.
        CombatFreezeController.instance.SetListener(this, delegate(XEvent e) 
            {
                if (CombatFreezeController.IsShouldBeFreeze(gameObject, null) )
                {
                    Pause();
                }
                else
                {
                    Resume();
                }
            });
    }
    public override void Pause()
    {
        base.Pause();
        
    }
    public override void Resume ()
    {
        base.Resume ();
    }

    public void StopMove()
    {
        if ( m_target_grid_id != -1 )
        {
            GridManager.instance.ClearWantGo( gameObject, m_target_grid_id );
            m_target_grid_id = -1;
        }

        m_state = STATE.IDLE;
        m_targetPos = Vector3.zero;
        m_target = null;

        // After the reservation is dropped, the grid is told where the unit now stands.
        GridManager.instance.SetStandPos( gameObject );
    }
    
    public bool MoveToFixedPos( Vector3 pos )
    {
        m_moveMode = MoveMode.POSITION;
        return __Move(pos);

    }

    public bool MoveToFrontLine( GameObject go, int dist )
    {
        m_target = go;
        m_moveMode = MoveMode.SEEK_ENEMY;
        m_dist = dist;
        FindGridResult ret = GridManager.instance.FindEmptyGridToGo( gameObject, m_target, m_dist );
        // Only FOUND starts the move here. Any other result, including OK, returns false, though
        // m_target and the mode have already been set.
        if ( ret.result != FIND_GRID_RESULT.FOUND )
        {
            return false;
        }
        int grid_id = ret.grid_id;
        if ( !__MoveToGrid( grid_id ) )
        {
            return false;
        }

        // alert_radius bounds the enemy search that OnFrameUpdate repeats every frame.
        m_view_dist = gameObject.GetBehaviorController().behaviorCfg.GetFloat( "alert_radius" );

        return true;
    }
    private bool __Move( Vector3 targetPos )
    {
        LateInit();
        m_targetPos = targetPos;
        m_realTargetPos = m_targetPos;

        m_state = STATE.MOVING;
        return true;
    }

    private bool __MoveToGrid( int grid_id )
    {
        // The previous cell's claim is released before the new one is claimed, so changing cells
        // leaves no stale claim.
        if ( m_target_grid_id != grid_id )
        {
            GridManager.instance.ClearWantGo( gameObject, m_target_grid_id );
        }
        m_target_grid_id = grid_id;
        Vector3 pos = GridManager.instance.GetGridCenter( m_target_grid_id );
        if ( !__Move( pos ) )
        {
            return false;
        }

        GridManager.instance.SetWantGo( gameObject, m_target_grid_id );
        return true;
    }

    public bool IsReachTarget()
    {
        return m_state == STATE.REACH;
    }

    public STATE state
    {
        get { return m_state; }
    }

    private bool IsNearTargetPos()
    {
        // A squared XZ distance under 0.01 means the unit is within 0.1 units horizontally; height
        // is ignored.
        return GridManager.SqrDistanceXZ(m_realTargetPos, m_cachedTransform.position) < 0.01f; 
    }

    public void FastMove( Vector2 pos )
    {

    }

    protected override void OnFrameUpdate ()
    {
        if ( m_state != STATE.MOVING )
        {
            return;
        }

        if ( IsPaused() )
        {
            return;
        }
        
        // The step comes before the checks, so the unit moves once more on the frame it reaches or
        // fails.
        __RefreshMove();

        switch ( m_moveMode )
        {
            case MoveMode.SEEK_ENEMY:
                {
                    // The enemy is searched afresh each frame within m_view_dist, so the unit can
                    // switch targets mid-move.
                    m_target = GlobalManager.instance.currentBattleState.FindEnemy( gameObject, m_view_dist );
                    if ( m_target == null )
                    {
                        m_state = STATE.FAIL_NO_ENEMY;
                    }
                    else
                    {
                        FindGridResult ret = GridManager.instance.FindEmptyGridToGo( gameObject, m_target, m_dist );
                        // OK ends the move as reached and NO_SPACE fails it. Any other result,
                        // such as FOUND, carries a cell to head for, and the cell is re-reserved
                        // only when it differs from the current one.
                        if ( ret.result == FIND_GRID_RESULT.OK )
                        {
                            m_state = STATE.REACH;
                        }
                        else if ( ret.result == FIND_GRID_RESULT.NO_SPACE )
                        {
                            m_state = STATE.FAIL_NO_GRID_TO_GO;
                        }
                        else
                        {
                            int new_grid_id = ret.grid_id;

                            if ( m_target_grid_id != new_grid_id )
                            {
                                bool success = __MoveToGrid( new_grid_id );
                                if ( !success )
                                {
                                    m_state = STATE.FAIL_NO_PATH;
                                }
                            }
                        }
                    }
                    break;
                }
            case MoveMode.POSITION:
                {
                    if ( IsNearTargetPos() )
                    {
                        m_state = STATE.REACH;
                    }
                    break;
                }

        }
    }

    private void __RefreshMove()
    {
        Vector3 newPos = Vector3.MoveTowards( m_cachedTransform.position, m_targetPos, Time.deltaTime * m_speed );
        // Height follows the terrain under the new XZ point, then is averaged with the current
        // height, halving the gap each frame. From y 0 over ground at 1, the unit goes to 0.5,
        // then to 0.75.
        newPos.y = GlobalManager.GetHeight( newPos.x, newPos.z );
        newPos.y = Mathf.Lerp( m_cachedTransform.position.y, newPos.y, 0.5f );
        m_cachedTransform.position = newPos;

        if ( m_targetPos != newPos )
        {
            Vector3 dir     = m_targetPos - newPos;
            dir.y           = 0;
            Vector3 dirN    = dir.normalized;
            if ( dirN != Vector3.zero )
            {
                // The unit turns only in the horizontal plane, blending toward the travel
                // direction by deltaTime each frame instead of snapping.
                m_cachedTransform.forward = Vector3.Slerp( m_cachedTransform.forward, dirN, Time.deltaTime );               
            }
        }
    }

    private void LateInit()
    {

    }

    private void SyncSpeed( XEvent e )
    {

    }

    private void OnDrawGizmos()
    {
        if ( m_state != STATE.MOVING || m_target == null )
        {
            return;
        }       
        if ( m_target.IsMainPlayerHero() )
        {
            // Black marks a destination that chases the main player hero; red marks any other.
            Gizmos.color = Color.black;
            Gizmos.DrawSphere( m_realTargetPos, 0.1f );
        }
        else 
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere( m_realTargetPos, 0.1f );        
        }
    }

    public FIND_GRID_RESULT CanMoveForward( GameObject target, int dist )
    {
        LateInit();
        return GridManager.instance.FindEmptyGridToGo( gameObject, target, dist ).result;
    }
}
