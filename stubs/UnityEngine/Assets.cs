// Stand-in for the engine's assets (UnityEngine), written for this project: blank placeholders for art and sound, text assets, ScriptableObject, screenshot and WWW.
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class Sprite : Object
	{
	}

	public class Texture2D : Object
	{
		internal byte[] data = new byte[0];

		public byte[] EncodeToJPG()
		{
			return data;
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public bool HasProperty(string property)
		{
			return property == "_Color";
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		// placeholder clip for the scene builders: nothing is heard, only its length counts
		public static AudioClip Blank(string name, float length)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.length = length;
			return clip;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }

		internal TextAsset(byte[] bytes)
		{
			text = Encoding.UTF8.GetString(bytes);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)System.Activator.CreateInstance(typeof(T));
		}
	}

	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename)
		{
			Directory.CreateDirectory(HostSettings.DataPath);
			File.WriteAllBytes(Path.Combine(HostSettings.DataPath, filename), Encoding.ASCII.GetBytes("placeholder screenshot"));
		}
	}

	// done at once: a file:// address reads the file, anything else has no network
	public class WWW : CustomYieldInstruction
	{
		byte[] bytes;
		public string error { get; private set; }
		public Texture2D texture { get { return new Texture2D { data = bytes ?? new byte[0] }; } }

		public WWW(string url)
		{
			if (!url.StartsWith("file://"))
			{
				error = "no network";
				return;
			}
			string path = url.Substring(7);
			while (path.StartsWith("//")) path = path.Substring(1);
			if (File.Exists(path)) bytes = File.ReadAllBytes(path);
			else error = "cannot read " + path;
		}

		public override bool keepWaiting { get { return false; } }

		public void Dispose()
		{
			bytes = null;
		}
	}
}
