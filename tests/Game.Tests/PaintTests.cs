/*
 * Follows paint from the paint shop's data to a car's material. A ColorSet is registered under an
 * upgrade id, and a CarConfig's paint values point into it by that id and a colour index.
 * CreateVehInstance builds the car and sets the Body material's primary and second colours from
 * the set. CarLighting.PopulateConfig then reads the paint back into a config, so the test checks
 * both directions.
 */
using UnityEngine;
using Xunit;

// J13: the paint shop's colour sets fill the colour table, and a shipped car loaded with a config is painted
// in its colours.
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
		new GameObject("FxManager").AddComponent<FxManager>(); // as oobUIGarage makes it
		new GameObject("EnvironmentLighting").AddComponent<EnvironmentLighting>(); // the garage scene's lighting
		// One frame lets the customize data, FxManager and lighting objects start before the car
		// is made.
		StandInEngine.RunFrame();

		CarConfig config = new CarConfig();
		config.VehicleType = "oob_Van01_resource";
		// A paint value packs the colour set's upgrade id above the low 8 bits and the colour
		// index in them. (411 << 8) | 1 = 105217 picks colours[1], blue, and 411 << 8 = 105216
		// picks colours[0], red.
		config.PaintColorPrimary = (411 << 8) | 1;
		config.PaintColorSecondary = 411 << 8;
		config.PaintFinishIndex = 1;
		GameObject car = RacerManager.CreateVehInstance(new GameObject("GarageVehicle"), config, false).Vehicle;
		// A frame passes before the material is read.
		StandInEngine.RunFrame();

		Material paint = car.transform.Find("Body").renderer.material;
		Assert.Equal((Vector4)Color.blue, paint.GetVector("_PrimaryColor"));
		Assert.Equal((Vector4)Color.red, paint.GetVector("_SecondColor"));
		CarLighting lighting = car.GetComponent<CarLighting>();
		CarConfig copy = new CarConfig();
		// The packed primary value and the finish index come back unchanged.
		lighting.PopulateConfig(ref copy);
		Assert.Equal(config.PaintColorPrimary, copy.PaintColorPrimary);
		Assert.Equal(1, copy.PaintFinishIndex);
	}
}
