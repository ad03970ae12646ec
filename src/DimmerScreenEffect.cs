/*
 * Every frame, and in the editor too, this places its object half a unit in front of the main
 * camera, facing the same way. The camera is looked up once, whenever the component is enabled.
 */
using UnityEngine;


[ExecuteInEditMode]
public class DimmerScreenEffect : MonoBehaviour

{
	private GameObject camera;
	
	public DimmerScreenEffect()
	{
	}

	// Use this for initialization
	void Start () 
	{
	}

	void OnEnable()
	{
		camera = Camera.main.gameObject;
	}

	void Update () 
	{
		if (camera != null)
		{
			// The object is 0.5 units along the camera's forward axis, so it sits just in front of
			// the view.
			Vector3 pos = camera.transform.position + camera.transform.forward * 0.5f; 
			
			this.gameObject.transform.position = pos;
			this.gameObject.transform.rotation = camera.transform.rotation;
		}
	}


	void OnDisable()
	{
	}
	
}
