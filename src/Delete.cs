using UnityEngine;

public class Delete : MonoBehaviour {

	public float detachTime = 0;
	public bool detach = false;
	public float totaltime = 6;
	// Use this for initialization
	void Start () {
	}
	// Update is called once per frame
	void Update () {
		totaltime-= Time.deltaTime;
		if (totaltime < 0)
		{
		DestroyObject(this.gameObject);
		}
		if(this.detach)
		{
			this.detachTime -= Time.deltaTime;
			if (this.detachTime<0)
			{
				this.transform.parent = null;
			}
		}

	}
}
