/*
 * Static color lookups: named colors, dot-separated "r.g.b" or "r.g.b.a" strings with values from
 * 0 to 255, NGUI color tags, random picks, and item quality grades 1 to 5. A grade maps to a
 * color, a letter, or a localized name. All the tables are filled once, in the static constructor.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class XColorTable
{
	static Dictionary<string, Color> s_clrTable;
	static List<Color> s_quality_colorTable;
	public static Color purple;
	public static Color orange;
	public static Color pink;
	static XColorTable()
	{
		s_clrTable = new Dictionary<string, Color>();
		s_quality_colorTable = new List<Color>();
		
		// Colors are given as 0–255 bytes and converted to 0–1 floats.
		purple = (Color)new Color32(163, 73, 164, 255);
		orange = (Color)new Color32(255, 128, 64, 255);
		pink = (Color)new Color32(218, 96, 164, 255);
		
		s_clrTable["blue"] = Color.blue;
		s_clrTable["black"] = Color.black;
		s_clrTable["cyan"] = Color.cyan;
		s_clrTable["green"] = Color.green;
		s_clrTable["gray"] = Color.gray;
		s_clrTable["magenta"] = Color.magenta;
		s_clrTable["red"] = Color.red;
		s_clrTable["white"] = Color.white;
		s_clrTable["yellow"] = Color.yellow;
		s_clrTable["purple"] = purple;		
		s_clrTable["orange"] = orange;
		s_clrTable["pink"] = pink;

		// The quality lists are indexed by grade minus one: grade 1 is white/"D" and grade 5 is
		// orange/"S".
		s_quality_colorTable.Add(Color.white);
		s_quality_colorTable.Add(Color.green);
		s_quality_colorTable.Add(Color.blue);
		s_quality_colorTable.Add(purple);
		s_quality_colorTable.Add(orange);

		// s_quality_letters already exists at this point, even though it is declared further down.
		// Static field initializers run before the static constructor body.
		s_quality_letters.Add("D");
		s_quality_letters.Add("C");
		s_quality_letters.Add("B");
		s_quality_letters.Add("A");
		s_quality_letters.Add("S");
	}

	static List<string> s_quality_letters = new List<string>();
	
	
	public static Color NameToColor(string name)
	{
		Color v;
		if (s_clrTable.TryGetValue(name, out v))
		{			
			return v;
		}

		string[] array = name.Split(new char[] {'.'});
		float a = 1.0f;

		if (array.Length < 3 || array.Length > 4)
		{
			return Color.black;
		}
		
		if (array.Length == 4)
		{
			a = Convert.ToInt32(array[3]) / 255.0f;
		}
		
		return new Color(
			Convert.ToInt32(array[0]) / 255.0f,
			Convert.ToInt32(array[1]) / 255.0f,
			Convert.ToInt32(array[2]) / 255.0f,
			a);
	}

	public static Color BBCodeToColor(string bbcode)
	{
		return NGUIText.ParseColor(bbcode, 0);
	}

	public static string NameToBBCode(string name)
	{
		return ColorToBBCode(NameToColor(name));
	}

	/// <summary>
	/// Wraps NGUI's encoded color in square brackets, the form NGUI labels read as a color tag.
	/// </summary>
	public static string ColorToBBCode(Color clr)
	{
		StringBuilder sb = new StringBuilder();

		sb.Append("[");
		sb.Append(NGUIText.EncodeColor(clr));
		sb.Append("]");

		return sb.ToString();
	}


	
	public static Color GetRandomColor()
	{
		List<Color> colors = s_clrTable.Values.ToList();
		int idx = GlobalManager.GetRandomRangeInt(0, colors.Count - 1);

		return colors[idx];
	}
	
	public static string GetRandomColorName()
	{
		List<string> names = s_clrTable.Keys.ToList();
		int idx = GlobalManager.GetRandomRangeInt(0, names.Count - 1);
		
		return names[idx];		
	}

	public static Color QualityToColor(int q)
	{
		// The grade is 1-based, so 1 gives white and 5 gives orange. A grade of 0, 6 or a negative
		// number falls back to white.
		q -= 1;
		if (q >= 0 && q < s_quality_colorTable.Count)
		{
			return s_quality_colorTable[q];
		}
		
		return Color.white;
	}


	public static string QualityToLetter(int q)
	{
		q -= 1;
		if (q >= 0 && q < s_quality_letters.Count)
		{
			return s_quality_letters[q];
		}

		// An out-of-range grade gives the lowest letter, "D".
		return s_quality_letters[0];
	}

	public static string QualityToName(int q)
	{
		// Grades outside 1–5 use the localized name for grade 1.
		if (q >= 1 && q <= 5)
		{
			return Localization.Get("s_quality_" + q);
		}
		
		return Localization.Get("s_quality_1");
	}


};
