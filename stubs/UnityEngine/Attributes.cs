// Stand-in for the engine's inspector attributes (UnityEngine), written for this project: markers only; SerializeField marks a non-public field as serialized.
using System;

namespace UnityEngine
{
	public class SerializeField : Attribute
	{
	}

	public class HideInInspector : Attribute
	{
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}
}
