// Stand-in for the Spriter animation renderer (Spriter2UnityDX.EntityRenderer), written for this project: holds its setting, draws nothing.
using UnityEngine;

namespace Spriter2UnityDX
{
	public class EntityRenderer : MonoBehaviour
	{
		public bool ApplySpriterZOrder;
	}
}
