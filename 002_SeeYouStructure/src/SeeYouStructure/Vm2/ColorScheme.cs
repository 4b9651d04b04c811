/*
 * Keeps a list of named colors, built from opaque RGB values, and looks colors up by name.
 */
namespace SeeYouStructure.Vm2
{
	using System.Collections.Generic;
	using System.Drawing;

	public class ColorScheme
	{
		public string name;
		public System.Drawing.Color color;

		public ColorScheme(string name, Color color)
		{
			this.name = name;
			this.color = color;
		}
	}
	public class ColorSchemes : List<ColorScheme>
	{
		public void Add(string name, int R, int G, int B)
		{
			this.Add(new ColorScheme(name, Color.FromArgb(R, G, B)));
		}

		public Color Get(string name)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].name.Equals(name))
					return this[i].color;
			}
			// Matching is case-sensitive and the first match wins, so later duplicate names are
			// never returned; unknown names give black.
			return Color.Black;
		}

	}
}
