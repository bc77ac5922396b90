using UnityEngine;

public class OrthoCamera : MonoBehaviour {
    void Start () {
        Camera camera = GetComponent<Camera>();

        // Makes one world unit equal 100 pixels. Example: a 1920 px tall screen gives a size of
        // 9.6.
        camera.orthographicSize = Screen.height / 100f / 2f;
    }
    
    // Update is called once per frame
    void Update () {
	
	}
}
