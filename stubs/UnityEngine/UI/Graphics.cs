// Stand-in for the engine's UI graphics (UnityEngine.UI), written for this project: Graphic, Image, Text hold state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;

		public Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;

		// Placeholder sprites carry no pixel size, so the size the scene gave the image stays.
		public void SetNativeSize()
		{
		}
	}

	public class Text : Graphic
	{
		[SerializeField] private string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}
}
