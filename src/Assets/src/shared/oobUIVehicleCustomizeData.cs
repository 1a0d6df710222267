/*
 * Holds the serialized customization catalogs, meaning stripe and decal packs, paint finishes and
 * color sets, and at Start registers every color set's colors in the ColorPresetTable singleton.
 * The nested FindPackByUpgradeId helpers map an upgrade id to its entry, where id 0 always means
 * the first entry. isPurchased is NonSerialized, so it is not stored with the asset and starts
 * false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class oobUIVehicleCustomizeData : MonoBehaviour
{
	[Serializable]
	public class CustomizationPack
	{
		public int upgradeId;					// The server ID for this pack.  Used for PlayerProfileData fetches and purchasing.

		public Texture2D[] uiTextures;
		public bool colorable = false;
		[NonSerialized]
		public bool isPurchased = false;

		/// <summary>
		/// Id 0 returns packs[0] without checking that it exists; otherwise it returns the first
		/// pack with that id, or null if none has it.
		/// </summary>
		public static CustomizationPack FindPackByUpgradeId(CustomizationPack[] packs, int upgradeId)
		{
			if (upgradeId == 0)
			{
				// Default item. It's always the first.
				return packs[0];
			}

			foreach (var customPack in packs)
			{
				if (customPack.upgradeId == upgradeId)
					return customPack;
			}

			return null;
		}
	}

	[Serializable]
	public class ColorSet
	{
		[Serializable]
		public class ColorEntry
		{
			public Color color;
		}

		public string name;
		public int upgradeId;
		[NonSerialized]
		public bool isPurchased = false;

		public ColorEntry[] colors;

		public static ColorSet FindPackByUpgradeId(ColorSet[] packs, int upgradeId)
		{
			if (upgradeId == 0)
			{
				// Default item. It's always the first.
				return packs[0];
			}

			foreach (var customPack in packs)
			{
				if (customPack.upgradeId == upgradeId)
					return customPack;
			}

			return null;
		}
	}

	public CustomizationPack[]					stripePacks;
	public CustomizationPack[]					decalPacks;

	[Serializable]
	public class PaintFinish
	{
		public int upgradeId;
		public int unlockId;
		public bool dualColors = false;
	}

	public List<PaintFinish>					paintFinishes;
	public ColorSet[]							colorSets;

	void Start()
	{
		// Add colors to global color table
		ColorPresetTable presetsTable = ColorPresetTable.GetInstance();
		if (presetsTable != null)
		{
			foreach (var colorSet in colorSets)
			{
				int i = 0;
				foreach (var color in colorSet.colors)
				{
					// The preset id packs the set's upgrade id above the color index, e.g. upgrade
					// 3, color 5 gives (3 << 8) | 5 = 773; ids stay distinct only while a set has
					// at most 256 colors.
					int id = (colorSet.upgradeId << 8) | i;
					presetsTable.AddColor(id, color.color);
					i++;
				}
			}
		}
	}
}
