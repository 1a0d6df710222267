using System.Collections.Generic;

// A rental: the upgrades on offer under one asset name (each a lifespan in minutes or, when negative, in races),
// and the unlock that the player rents through them.
public class RentalUpgrade
{
	public List<Upgrade> offers = new List<Upgrade>();

	private UnlockedUpgrade unlockedUpgrade;

	public void AddOffer(Upgrade offer)
	{
		offers.Add(offer);
	}

	// the player has just bought this offer
	public void AddPurchasedOffer(Upgrade offer, UnlockedUpgrade unlocked)
	{
		unlockedUpgrade = unlocked;
	}

	// the server reports the rented unlock
	public void AddUnlocked(Upgrade upgrade, UnlockedUpgrade unlocked)
	{
		unlockedUpgrade = unlocked;
	}
}
