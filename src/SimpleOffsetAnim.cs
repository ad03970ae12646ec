/*
 * Scrolls the Mesh child's main texture offset along V every frame; Start overwrites any inspector
 * speed with 0.1, giving 0.1 per second.
 */
using UnityEngine;

public class SimpleOffsetAnim : MonoBehaviour {
	public float animSpeed;
	public Transform objWithMat;
	private Vector2 _texOffset;

	void Start () {
		objWithMat = transform.FindChild("Mesh");
		_texOffset =  objWithMat.GetComponent<Renderer>().material.mainTextureOffset;
		animSpeed = 0.1f;
	}
	
	void Update () {
		_texOffset.y += animSpeed * Time.deltaTime;		
		objWithMat.GetComponent<Renderer>().material.mainTextureOffset = _texOffset;
	}
}
