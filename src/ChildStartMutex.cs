/*
 * On start, deactivates every other child of this object's parent, so among its siblings only this
 * one stays active.
 */
using UnityEngine;

public class ChildStartMutex : MonoBehaviour {

	// Use this for initialization
	void Start () {
        foreach (Transform child in transform.parent)
        {
            if (child != transform)
            {
                child.gameObject.SetActive(false);
            }
        }
	}
}
