// Stand-in for the text-rendering plugin's UI text (TMPro.TextMeshProUGUI), written for this project: holds its text, draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : Graphic
	{
		[SerializeField] private string m_text = "";

		public string text { get { return m_text; } set { m_text = value; } }
	}
}
