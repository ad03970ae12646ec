/*
 * Keeps one globally reachable instance, registered in Awake. Start creates the "DimmerPlane"
 * prefab under GlobalManager.root, once. ShowScreenDimmed then turns that object on or off.
 */
using UnityEngine;


public class ScreenEffectManager : MonoBehaviour
{
	private GameObject m_dimmerEffect;
	private static ScreenEffectManager m_instance;
	
	public ScreenEffectManager()
	{
		
	}
	
	
	static public ScreenEffectManager instance
	{
		get { return m_instance;}		
	}
	
	
	// Use this for initialization
	void Awake () 
	{
		// If more than one of these exists, the last one to wake up becomes the instance.
		m_instance = this;
	}

	void Start()
	{
		string objectName = "DimmerPlane";
						
		
		if (m_dimmerEffect == null)
		{
			m_dimmerEffect = GlobalManager.CreatePrefab(GlobalManager.root, objectName);

		}
	}
	
	public void ShowScreenDimmed(bool b)
	{
		if (b)
		{	
			// Calls made before Start has created the plane do nothing.
			if (m_dimmerEffect != null)
			{
				m_dimmerEffect.SetActive(true);
			}
		}
		else
		{	
			if (m_dimmerEffect != null)
			{
				m_dimmerEffect.SetActive(false);
			}

		}
	}

	// Update is called once per frame
	void Update () 
	{
	}
	

}
