/*
 * Base for every camera state. It binds the state to its controller's GameObject and transform,
 * which subclasses move, and provides empty input and gizmo hooks that the controller forwards to
 * and subclasses override.
 */
using UnityEngine;

public class CameraState : IState
{
	public CameraState(string name, CameraController ctrl) {
		this.name = name;
		m_camCtrl = ctrl;
		this.gameObject = ctrl.gameObject;
		m_camTransform = gameObject.transform;
	}

	// CONTRACT: IState
	public override void Start(JsonTree cfg) {
		base.Start(cfg);
	}
	public override void Update() {
	}

	// CONTRACT: CameraState
	public virtual void OnDrag(Vector2 delta) { }
    public virtual void OnScroll(float delta) { }
	public virtual void OnDrawGizmos() { }
    public virtual void OnPress(bool pressed) { }
    public virtual void OnClick() { }

	protected CameraController m_camCtrl;
	protected Transform m_camTransform;
	protected GameObject gameObject;
}
