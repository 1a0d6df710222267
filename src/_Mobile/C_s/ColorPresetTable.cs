using System.Collections.Generic;
using UnityEngine;

// The car colours by id (a colour set's upgrade id << 8 | the colour's index in the set), filled in by the paint shop's
// colour sets, and the reflection and glass tint presets.
public class ColorPresetTable
{
	private static ColorPresetTable instance = null;

	private Dictionary<int, Vector4> m_colorPresets = new Dictionary<int, Vector4>();

	public Vector4[] m_reflectionColorPresets = new Vector4[]
	{
		new Vector4(1.0f, 1.0f, 1.0f, 1.0f),
		new Vector4(0.9f, 0.9f, 1.0f, 1.0f),
		new Vector4(1.0f, 0.95f, 0.85f, 1.0f),
		new Vector4(0.85f, 1.0f, 0.9f, 1.0f),
		new Vector4(0.8f, 0.8f, 0.8f, 1.0f)
	};

	public Vector4[] m_glassTintColorPresets = new Vector4[]
	{
		new Vector4(0.1f, 0.1f, 0.1f, 1.0f),
		new Vector4(0.1f, 0.12f, 0.2f, 1.0f),
		new Vector4(0.2f, 0.15f, 0.1f, 1.0f),
		new Vector4(0.1f, 0.2f, 0.12f, 1.0f),
		new Vector4(0.2f, 0.2f, 0.2f, 1.0f)
	};

	public static ColorPresetTable GetInstance()
	{
		if (instance == null)
		{
			instance = new ColorPresetTable();
		}
		return instance;
	}

	public void AddColor(int id, Color color)
	{
		m_colorPresets[id] = color;
	}

	public Vector4 GetColorPreset(int id)
	{
		Vector4 color;
		if (m_colorPresets.TryGetValue(id, out color))
		{
			return color;
		}
		return Vector4.zero;
	}
}
