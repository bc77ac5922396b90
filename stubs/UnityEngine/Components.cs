// Stand-in for the engine's renderer and device components (UnityEngine), written for this project: plain holders of the state the scripts set; nothing is drawn or heard.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] shared = new Material[0];

		public Material[] materials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = (Material[])value.Clone(); }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public int sortingOrder;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Light : Behaviour
	{
	}

	public class ParticleSystem : Component
	{
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public struct AnimatorStateInfo
	{
		internal string name;

		public bool IsName(string name)
		{
			return this.name == name;
		}
	}

	public class Animator : Behaviour
	{
		// the state playing now; the scene builders set the default one
		public string stateName;
		public float speed = 1f;

		public void Play(string stateName)
		{
			this.stateName = stateName;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { name = stateName };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;

		public void Play()
		{
		}

		public void PlayOneShot(AudioClip clip)
		{
		}

		public void Stop()
		{
		}
	}
}
