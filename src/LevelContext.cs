/*
 * Small serializable point, size and colour holders that the project and layer definitions share.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Point
{
	public int X;
	public int Y;
}

public class Dimensions
{
	public int Width;
	public int Height;
}

public class OgmoColor
{
	[XmlAttribute("A")]
	public int a;
	[XmlAttribute("R")]
	public int r;
	[XmlAttribute("G")]
	public int g;
	[XmlAttribute("B")]
	public int b;

	public Color GetColor()
	{
		// Each 0 to 255 channel is scaled to Unity's 0 to 1 range, for example 128 becomes about
		// 0.502.
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
	}
}
