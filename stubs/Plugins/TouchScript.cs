// Stand-in for the TouchScript gesture components (TouchScript.Gestures), written for this project: state only, nothing recognises gestures.
using UnityEngine;

namespace TouchScript.Gestures
{
	public abstract class Gesture : MonoBehaviour
	{
		public enum GestureState { Idle, Began, Changed, Ended }

		public GestureState State { get; set; }
	}
}

namespace TouchScript.Gestures.TransformGestures
{
	public class ScreenTransformGesture : Gesture
	{
	}
}
