// Stand-in for the vector-image plugin (SVGImporter), written for this project: an image component holding its vector asset, draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace SVGImporter
{
	public class SVGAsset : ScriptableObject
	{
	}

	public class SVGImage : Graphic
	{
		public SVGAsset vectorGraphics;
	}
}
