using UnityEngine;

public class RotateScript : MonoBehaviour {

	private RectTransform rt;
	float rotation = 0;

	// Use this for initialization
	void Start () {
		rt = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
		// Turns 45 degrees a second no matter the frame rate, so a full turn takes 8 seconds.
		rotation += Time.deltaTime * 45;
		rt.localRotation = Quaternion.Euler(0, 0, rotation);
	}
}
