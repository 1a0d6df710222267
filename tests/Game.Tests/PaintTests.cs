using UnityEngine;
using Xunit;

// J13: the paint shop's colour sets fill the colour table, and a car's lighting paints itself from its config.
[Collection("engine")]
public class PaintTests
{
	public PaintTests()
	{
		StandInEngine.Reset();
	}

	[Fact]
	public void CarIsPaintedWithTheColourSetColoursItsConfigNames()
	{
		oobUIVehicleCustomizeData data = new GameObject("oobUIVehicleCustomizeData").AddComponent<oobUIVehicleCustomizeData>();
		oobUIVehicleCustomizeData.ColorSet set = new oobUIVehicleCustomizeData.ColorSet();
		set.upgradeId = 411;
		set.colors = new oobUIVehicleCustomizeData.ColorSet.ColorEntry[2];
		set.colors[0] = new oobUIVehicleCustomizeData.ColorSet.ColorEntry();
		set.colors[0].color = Color.red;
		set.colors[1] = new oobUIVehicleCustomizeData.ColorSet.ColorEntry();
		set.colors[1].color = Color.blue;
		data.colorSets = new oobUIVehicleCustomizeData.ColorSet[] { set };
		StandInEngine.RunFrame();

		CarLighting car = new GameObject("Car").AddComponent<CarLighting>();
		CarConfig config = new CarConfig();
		config.PaintColorPrimary = (411 << 8) | 1;
		config.PaintColorSecondary = 411 << 8;
		config.PaintFinishIndex = 2;
		car.SetCarColorsFromConfig(config, false);

		Assert.Equal((Vector4)Color.blue, car.m_paintColorPrimary);
		Assert.Equal((Vector4)Color.red, car.m_paintColorSecondary);
		CarConfig copy = new CarConfig();
		car.PopulateConfig(ref copy);
		Assert.Equal(config.PaintColorPrimary, copy.PaintColorPrimary);
		Assert.Equal(2, copy.PaintFinishIndex);
	}
}
