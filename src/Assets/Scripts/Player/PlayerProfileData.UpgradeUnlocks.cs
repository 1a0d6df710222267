/*
 * Keeps a player's upgrade unlocks, friend lists and saved progress, and gives a debug hook that
 * grants the paid game when the player lacks it. The static unlock helpers each take the object to
 * change and set one or more upgrade flags on it to true. Car flags go straight onto a CarConfig,
 * while weapon and player flags go through the weaponUpgrades and playerUpgrades members of a
 * RacerPlayerGameData. No helper clears a flag or reads any PlayerProfileData state. The nested
 * save-game class builds all its collections up front and writes itself to JSON. It also changes
 * player counters, and when a race win or online race is counted it reports the new total as
 * achievement progress and a leaderboard score.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using JsonFx.Json;

public partial class PlayerProfileData : MonoBehaviour
{
    #region New IAP Code
        /// <summary>
        /// This is a DEBUG function only,
        /// it sets the player to have the
        /// paid game for testing
        /// </summary>
        public void Debug_BuyGamePressed()
        {
            // The check makes repeated presses do nothing: once currentPlayer.hasFullGame is true,
            // GivePlayerFullGame is not called again.
            if (!currentPlayer.hasFullGame)
            {
                Debug.Log("DEBUG pressed buy game button, giving you full game now");
                GivePlayerFullGame(false);
            }
        }
    #endregion

    #region Car Upgrades
         
     
        
        /// <summary>
        /// Each car helper writes one Upgrade_ flag on the CarConfig it is given and nothing else.
        /// Calling it twice leaves the same state as calling it once. A null config throws
        /// NullReferenceException when the field is assigned. Because the helpers are static, they
        /// change only the car passed in and never the profile.
        /// </summary>
        private static void UnlockSpeedWeight(CarConfig c)
        {
            c.Upgrade_speed_Weight = true;
        }
        
        private static void UnlockSpeedEngine(CarConfig c)
        {
            c.Upgrade_speed_Engine = true;
        }
        private static void UnlockSpeedExhaust(CarConfig c)
        {
            c.Upgrade_speed_Exhaust = true;
        }
        private static void UnlockSpeedHeaders(CarConfig c)
        {
            c.Upgrade_speed_Headers = true;
        }
        private static void UnlockAccelGearbox(CarConfig c)
        {
            c.Upgrade_accel_Gearbox = true;
        }
        private static void UnlockAccelIntake(CarConfig c)
        {
            c.Upgrade_accel_Intake = true;
        }
        private static void UnlockAccelChip(CarConfig c)
        {
            c.Upgrade_accel_Chip = true;
        }
        private static void UnlockAccelStopGo(CarConfig c)
        {
            c.Upgrade_accel_StopGo = true;
        }
        /// <summary>
        /// The two capacity tiers are separate flags, so UnlockMeterAbilityCapacity2 sets only
        /// AbilityCapacity2 and leaves AbilityCapacity1 as it was.
        /// </summary>
        private static void UnlockMeterAbilityCapacity1(CarConfig c)
        {
            c.Upgrade_meter_AbilityCapacity1 = true;
        }
        private static void UnlockMeterAbilityCapacity2(CarConfig c)
        {
            c.Upgrade_meter_AbilityCapacity2 = true;
        }
        private static void UnlockMeterChargeRate(CarConfig c)
        {
            c.Upgrade_meter_ChargeRate = true;
        }
        private static void UnlockMeterStart(CarConfig c)
        {
            c.Upgrade_meter_Start = true;
        }
        private static void UnlockMeterComboBonus(CarConfig c)
        {
            c.Upgrade_meter_ComboBonus = true;
        }
        private static void UnlockMeterWeaponHit(CarConfig c)
        {
            c.Upgrade_meter_WeaponHit = true;
        }
        private static void UnlockSpecialSlowdown(CarConfig c)
        {
            c.Upgrade_special_Slowdown = true;
        }
        /// <summary>
        /// As with the capacity tiers, this sets only Upgrade_special_Slowdown2 and does not touch
        /// Upgrade_special_Slowdown.
        /// </summary>
        private static void UnlockSpecialSlowdown2(CarConfig c)
        {
            c.Upgrade_special_Slowdown2 = true;
        }
        private static void UnlockSpecialPSPlus1(CarConfig c)
        {
            c.Upgrade_special_PSPlus1 = true;
        }
        private static void UnlockSpecialMorePSWhilePS(CarConfig c)
        {
            c.Upgrade_special_MorePSWhilePS = true;
        }
        private static void UnlockSpecialLevel2Now(CarConfig c)
        {
            c.Upgrade_special_Level2Now = true;
        }
        private static void UnlockSpecialPhaseWeapons(CarConfig c)
        {
            c.Upgrade_special_PhaseWeapons = true;
        }
        private static void UnlockSpecialReload(CarConfig c)
        {
            c.Upgrade_special_Reload = true;
        }
        private static void UnlockSpecialHomingMissiles(CarConfig c)
        {
            c.Upgrade_special_HomingMissiles = true;
        }
        private static void UnlockSpecialCloseWarp(CarConfig c)
        {
            c.Upgrade_special_CloseWarp = true;
        }
        private static void UnlockSpecialFastWarpWeapon(CarConfig c)
        {
            c.Upgrade_special_FastWarpWeapon = true;
        }
        private static void UnlockSpecialBoxToMeter(CarConfig c)
        {
            c.Upgrade_special_BoxToMeter = true;
        }
        private static void UnlockSpecialBigBombs(CarConfig c)
        {
            c.Upgrade_special_BigBombs = true;
        }
        private static void UnlockSpecialHomingBombs(CarConfig c)
        {
            c.Upgrade_special_HomingBombs = true;
        }
        private static void UnlockSpecialNoSlow(CarConfig c)
        {
            c.Upgrade_special_NoSlow = true;
        }
        private static void UnlockSpecialWarpBomb(CarConfig c)
        {
            c.Upgrade_special_WarpBomb = true;
        }
        private static void UnlockSpecialRailMe(CarConfig c)
        {
            c.Upgrade_special_RailMe = true;
        }
        private static void UnlockSpecialPSSteal(CarConfig c)
        {
            c.Upgrade_special_PSSteal = true;
        }
        private static void UnlockSpecialAOEMissile(CarConfig c)
        {
            c.Upgrade_special_AOEMissile = true;
        }
        
    #endregion
    
    #region weapon upgrades
        #region Bombs
            /// <summary>
            /// Weapon helpers reach their flag through d.weaponUpgrades, so both d and its
            /// weaponUpgrades member must be non-null or the assignment throws
            /// NullReferenceException. Each single helper sets exactly one flag to true and never
            /// sets one back to false.
            /// </summary>
            private static void UnlockAllowMultipleBombs(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowMultipleBombs = true;
            }
            
            private static void UnlockBombLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isBombLvl2 = true;
            }
            
            private static void UnlockBombFuseDecreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.bombfuseDecreaseLvl1 = true;
            }
            
            private static void UnlockBombFuseDecreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.bombfuseDecreaseLvl2 = true;
            }
            
            /// <summary>
            /// Level flags are independent: unlocking level 3 leaves isBombLvl2 unchanged, so a
            /// racer can hold isBombLvl3 true with isBombLvl2 still false.
            /// </summary>
            private static void UnlockBombLvl3(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isBombLvl3 = true;
            }
            
            private static void UnlockBombSpeedIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.bombSpeedIncreaseLvl1 = true;
            }
            
            private static void UnlockBombSpeedIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.bombSpeedIncreaseLvl2 = true;
            }
            
            private static void UnlockAllowDropTimeBomb(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowDropTimeBomb = true;
            }
            
            private static void UnlockBombSplashRadiusLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.bombSplashRadiusLvl1 = true;
            }
            
            private static void UnlockBombSplashRadiusLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.bombSplashRadiusLvl2 = true;
            }
            
            /// <summary>
            /// Sets the same ten bomb flags that the ten single bomb helpers above set, one each,
            /// so one call here gives the same result as calling all ten. Flags that were already
            /// true stay true.
            /// </summary>
            private static void UnlockAllBombUpgrades(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowMultipleBombs = true;
                d.weaponUpgrades.isBombLvl2 = true;
                d.weaponUpgrades.bombfuseDecreaseLvl1 = true;
                d.weaponUpgrades.bombfuseDecreaseLvl2 = true;
                d.weaponUpgrades.isBombLvl3 = true;
                d.weaponUpgrades.bombSpeedIncreaseLvl1 = true;
                d.weaponUpgrades.bombSpeedIncreaseLvl2 = true;
                d.weaponUpgrades.bombSplashRadiusLvl1 = true;
                d.weaponUpgrades.bombSplashRadiusLvl2 = true;
                d.weaponUpgrades.allowDropTimeBomb = true;
            }
            
            /// <summary>
            /// Writes the same ten bomb flags to true as UnlockAllBombUpgrades, so after either
            /// call weaponUpgrades is in the same state.
            /// </summary>
            private static void UnlockAllBombUpgradesAlt(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowMultipleBombs = true;
                d.weaponUpgrades.isBombLvl2 = true;
                d.weaponUpgrades.bombfuseDecreaseLvl1 = true;
                d.weaponUpgrades.bombfuseDecreaseLvl2 = true;
                d.weaponUpgrades.isBombLvl3 = true;
                d.weaponUpgrades.bombSpeedIncreaseLvl1 = true;
                d.weaponUpgrades.bombSpeedIncreaseLvl2 = true;
                d.weaponUpgrades.bombSplashRadiusLvl1 = true;
                d.weaponUpgrades.bombSplashRadiusLvl2 = true;
                d.weaponUpgrades.allowDropTimeBomb = true;
            }
        #endregion
        
        #region missile
            
            /// <summary>
            /// Rocket helpers follow the bomb pattern: one flag per helper, written through
            /// d.weaponUpgrades, with level 2 and level 3 kept as separate flags.
            /// </summary>
            private static void UnlockRocketLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isRocketLvl2 = true;
            }
            
            private static void UnlockRocketLvl3(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isRocketLvl3 = true;
            }
            
            private static void UnlockAllowMultipleRockets(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowMultipleRockets = true;
            }
            
            private static void UnlockRocketDurationIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.rocketDurationIncreaseLvl1 = true;
            }
            
            private static void UnlockRocketDurationIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.rocketDurationIncreaseLvl2 = true;
            }
            
            private static void UnlockRocketSpeedIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.rocketSpeedIncreaseLvl1 = true;
            }
            
            private static void UnlockRocketSpeedIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.rocketSpeedIncreaseLvl2 = true;
            }
            
            private static void UnlockAllowDropRocket(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowDropRocket = true;
            }
            
            private static void UnlockRocketImpactIncrease(RacerPlayerGameData d)
            {
                d.weaponUpgrades.rocketImpactIncrease = true;
            }
            
            /// <summary>
            /// Sets all nine rocket flags, matching the nine single rocket helpers above one for
            /// one, so the order of the assignments has no effect on the result.
            /// </summary>
            private static void UnlockAllRocketUpgrades(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isRocketLvl2 = true;
                d.weaponUpgrades.isRocketLvl3 = true;
                d.weaponUpgrades.allowMultipleRockets = true;
                d.weaponUpgrades.rocketDurationIncreaseLvl1 = true;
                d.weaponUpgrades.rocketDurationIncreaseLvl2 = true;
                d.weaponUpgrades.rocketSpeedIncreaseLvl1 = true;
                d.weaponUpgrades.rocketSpeedIncreaseLvl2 = true;
                d.weaponUpgrades.rocketImpactIncrease = true;
                d.weaponUpgrades.allowDropRocket = true;
            }
            
            /// <summary>
            /// Produces the same nine rocket flags as UnlockAllRocketUpgrades.
            /// </summary>
            private static void UnlockAllRocketUpgradesAlt(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isRocketLvl2 = true;
                d.weaponUpgrades.isRocketLvl3 = true;
                d.weaponUpgrades.allowMultipleRockets = true;
                d.weaponUpgrades.rocketDurationIncreaseLvl1 = true;
                d.weaponUpgrades.rocketDurationIncreaseLvl2 = true;
                d.weaponUpgrades.rocketSpeedIncreaseLvl1 = true;
                d.weaponUpgrades.rocketSpeedIncreaseLvl2 = true;
                d.weaponUpgrades.rocketImpactIncrease = true;
                d.weaponUpgrades.allowDropRocket = true;
            }
        #endregion
        #region flame
            /// <summary>
            /// Flame helpers each set one flame flag through d.weaponUpgrades. The two duration
            /// tiers, two distance tiers and two track-width tiers are independent flags.
            /// </summary>
            private static void UnlockFlameDurationIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameDurationIncreaseLvl1 = true;
            }
            
            private static void UnlockFlameDurationIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameDurationIncreaseLvl2 = true;
            }
            
            private static void UnlockFlameSlowdownUpgrade(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameSlowdownUpgrade = true;
            }
            
            private static void UnlockFlameDistanceIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameDistanceIncreaseLvl1 = true;
            }
            
            private static void UnlockFlameDistanceIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameDistanceIncreaseLvl2 = true;
            }
            
            private static void UnlockFlameLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isFlameLvl2 = true;
            }
            
            private static void UnlockFlameLvl3(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isFlameLvl3 = true;
            }
            
            private static void UnlockAllowDropFlameThrower(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowDropFlameThrower = true;
            }
            
            private static void UnlockFlameTrackWidthLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameTrackWidthLvl1 = true;
            }
            
            private static void UnlockFlameTrackWidthLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameTrackWidthLvl2 = true;
            }
            
            /// <summary>
            /// Sets all ten flame flags covered by the single flame helpers above,
            /// flameSlowdownUpgrade included.
            /// </summary>
            private static void UnlockAllFlameUpgrades(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameDurationIncreaseLvl1 = true;
                d.weaponUpgrades.flameDurationIncreaseLvl2 = true;
                d.weaponUpgrades.flameDistanceIncreaseLvl1 = true;
                d.weaponUpgrades.flameDistanceIncreaseLvl2 = true;
                d.weaponUpgrades.isFlameLvl2 = true;
                d.weaponUpgrades.isFlameLvl3 = true;
                d.weaponUpgrades.flameSlowdownUpgrade = true;
                d.weaponUpgrades.flameTrackWidthLvl1 = true;
                d.weaponUpgrades.flameTrackWidthLvl2 = true;
                d.weaponUpgrades.allowDropFlameThrower = true;
            }
            
            /// <summary>
            /// Sets nine flame flags and never writes flameSlowdownUpgrade, so that flag keeps
            /// whatever value it had. For example, after UnlockFlameSlowdownUpgrade followed by
            /// this method, all ten flame flags are true. On fresh upgrade data, only the nine are
            /// true.
            /// </summary>
            private static void UnlockAllFlameUpgradesExceptSlowdown(RacerPlayerGameData d)
            {
                d.weaponUpgrades.flameDurationIncreaseLvl1 = true;
                d.weaponUpgrades.flameDurationIncreaseLvl2 = true;
                d.weaponUpgrades.flameDistanceIncreaseLvl1 = true;
                d.weaponUpgrades.flameDistanceIncreaseLvl2 = true;
                d.weaponUpgrades.isFlameLvl2 = true;
                d.weaponUpgrades.isFlameLvl3 = true;
                d.weaponUpgrades.flameTrackWidthLvl1 = true;
                d.weaponUpgrades.flameTrackWidthLvl2 = true;
                d.weaponUpgrades.allowDropFlameThrower = true;
            }
        #endregion
        #region rail
            /// <summary>
            /// Rail helpers each set one rail flag through d.weaponUpgrades. Level, strip-power and
            /// target-distance tiers are separate flags, and none sets a lower tier.
            /// </summary>
            private static void UnlockAllowMultipleRail(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowMultipleRail = true;
            }
            
            private static void UnlockRailLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isRailLvl2 = true;
            }
            
            private static void UnlockRailLvl3(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isRailLvl3 = true;
            }
            
            private static void UnlockRailStripPowerIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.railStripPowerIncreaseLvl1 = true;
            }
            
            private static void UnlockRailStripPowerIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.railStripPowerIncreaseLvl2 = true;
            }
            
            private static void UnlockRailTargetDistanceIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.railTargetDistanceIncreaseLvl1 = true;
            }
            
            private static void UnlockRailTargetDistanceIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.railTargetDistanceIncreaseLvl2 = true;
            }
            
            private static void UnlockAllowDropRailgun(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowDropRailgun = true;
            }
            
            private static void UnlockRailGunDragIncrease(RacerPlayerGameData d)
            {
                d.weaponUpgrades.railGunDragIncrease = true;
            }
            
            /// <summary>
            /// Sets all nine rail flags that the single rail helpers above set, one for one.
            /// </summary>
            private static void UnlockAllRailUpgrades(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowMultipleRail = true;
                d.weaponUpgrades.isRailLvl2 = true;
                d.weaponUpgrades.isRailLvl3 = true;
                d.weaponUpgrades.railStripPowerIncreaseLvl1 = true;
                d.weaponUpgrades.railStripPowerIncreaseLvl2 = true;
                d.weaponUpgrades.railTargetDistanceIncreaseLvl1 = true;
                d.weaponUpgrades.railTargetDistanceIncreaseLvl2 = true;
                d.weaponUpgrades.railGunDragIncrease = true;
                d.weaponUpgrades.allowDropRailgun = true;
            }
            
            /// <summary>
            /// Produces the same nine rail flags as UnlockAllRailUpgrades.
            /// </summary>
            private static void UnlockAllRailUpgradesAlt(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowMultipleRail = true;
                d.weaponUpgrades.isRailLvl2 = true;
                d.weaponUpgrades.isRailLvl3 = true;
                d.weaponUpgrades.railStripPowerIncreaseLvl1 = true;
                d.weaponUpgrades.railStripPowerIncreaseLvl2 = true;
                d.weaponUpgrades.railTargetDistanceIncreaseLvl1 = true;
                d.weaponUpgrades.railTargetDistanceIncreaseLvl2 = true;
                d.weaponUpgrades.railGunDragIncrease = true;
                d.weaponUpgrades.allowDropRailgun = true;
            }
        #endregion
        #region portal
            /// <summary>
            /// Portal helpers write the fields as they are named on weaponUpgrades,
            /// portalAoEIncreaselvl1 and portalDurationInceaseLvl1 among them, so a search for
            /// these flags must use those exact spellings.
            /// </summary>
            private static void UnlockPortalAoEIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalAoEIncreaselvl1 = true;
            }
            
            private static void UnlockPortalAoEIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalAoEIncreaselvl2 = true;
            }
            
            private static void UnlockAllowDropPortal(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowDropPortal = true;
            }
            
            private static void UnlockPortalSlowEffectIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalSlowEffectIncreaseLvl1 = true;
            }
            
            private static void UnlockPortalSlowEffectIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalSlowEffectIncreaseLvl2 = true;
            }
            
            private static void UnlockPortalDurationIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalDurationInceaseLvl1 = true;
            }
            
            private static void UnlockPortalLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isPortalLvl2 = true;
            }
            
            private static void UnlockPortalDurationIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalDurationInceaseLvl2 = true;
            }
            
            private static void UnlockPortalLvl3(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isPortalLvl3 = true;
            }
            
            /// <summary>
            /// Sets all nine portal flags covered by the single portal helpers above.
            /// </summary>
            private static void UnlockAllPortalUpgrades(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalAoEIncreaselvl1 = true;
                d.weaponUpgrades.portalAoEIncreaselvl2 = true;
                d.weaponUpgrades.allowDropPortal = true;
                d.weaponUpgrades.portalSlowEffectIncreaseLvl1 = true;
                d.weaponUpgrades.portalSlowEffectIncreaseLvl2 = true;
                d.weaponUpgrades.portalDurationInceaseLvl1 = true;
                d.weaponUpgrades.isPortalLvl2 = true;
                d.weaponUpgrades.portalDurationInceaseLvl2 = true;
                d.weaponUpgrades.isPortalLvl3 = true;
            }
            
            /// <summary>
            /// Produces the same nine portal flags as UnlockAllPortalUpgrades.
            /// </summary>
            private static void UnlockAllPortalUpgradesAlt(RacerPlayerGameData d)
            {
                d.weaponUpgrades.portalAoEIncreaselvl1 = true;
                d.weaponUpgrades.portalAoEIncreaselvl2 = true;
                d.weaponUpgrades.allowDropPortal = true;
                d.weaponUpgrades.portalSlowEffectIncreaseLvl1 = true;
                d.weaponUpgrades.portalSlowEffectIncreaseLvl2 = true;
                d.weaponUpgrades.portalDurationInceaseLvl1 = true;
                d.weaponUpgrades.isPortalLvl2 = true;
                d.weaponUpgrades.portalDurationInceaseLvl2 = true;
                d.weaponUpgrades.isPortalLvl3 = true;
            }
        #endregion
        #region effect
        
            /// <summary>
            /// Dissipator helpers each set one flag through d.weaponUpgrades, and the level,
            /// spark-radius and duration tiers are independent.
            /// </summary>
            private static void UnlockDissipatorLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isDissipatorLvl2 = true;
            }
            
            private static void UnlockDissipatorLvl3(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isDissipatorLvl3 = true;
            }
            
            private static void UnlockAllowDropDissipator(RacerPlayerGameData d)
            {
                d.weaponUpgrades.allowDropDissipator = true;
            }
            
            /// <summary>
            /// The flag written here is named dissipatorCanAsorb on weaponUpgrades, which differs
            /// in spelling from this method's name.
            /// </summary>
            private static void UnlockDissipatorCanAbsorb(RacerPlayerGameData d)
            {
                d.weaponUpgrades.dissipatorCanAsorb = true;
            }
            
            private static void UnlockDissipatorCanSpark(RacerPlayerGameData d)
            {
                d.weaponUpgrades.dissipatorCanSpark = true;
            }
            
            private static void UnlockDissipatorSparkRadiusLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.dissipatorSparkRadiusLvl1 = true;
            }
            
            private static void UnlockDissipatorSparkRadiusLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.dissipatorSparkRadiusLvl2 = true;
            }
            
            private static void UnlockDissipatorDurationIncreaseLvl1(RacerPlayerGameData d)
            {
                d.weaponUpgrades.dissipatorDurationIncreaseLvl1 = true;
            }
            
            private static void UnlockDissipatorDurationIncreaseLvl2(RacerPlayerGameData d)
            {
                d.weaponUpgrades.dissipatorDurationIncreaseLvl2 = true;
            }
            
            /// <summary>
            /// Sets all nine dissipator flags that the single dissipator helpers above set.
            /// </summary>
            private static void UnlockAllDissipatorUpgrades(RacerPlayerGameData d)
            {
                d.weaponUpgrades.isDissipatorLvl2 = true;
                d.weaponUpgrades.isDissipatorLvl3 = true;
                d.weaponUpgrades.allowDropDissipator = true;
                d.weaponUpgrades.dissipatorCanAsorb = true;
                d.weaponUpgrades.dissipatorCanSpark = true;
                d.weaponUpgrades.dissipatorSparkRadiusLvl1 = true;
                d.weaponUpgrades.dissipatorSparkRadiusLvl2 = true;
                d.weaponUpgrades.dissipatorDurationIncreaseLvl1 = true;
                d.weaponUpgrades.dissipatorDurationIncreaseLvl2 = true;
            }
        #endregion
        #region player
        
        
            /// <summary>
            /// Player helpers write through d.playerUpgrades rather than weaponUpgrades, so
            /// d.playerUpgrades must be non-null. Each sets one flag to true.
            /// </summary>
            private static void UnlockOobDuration(RacerPlayerGameData d)
            {
                d.playerUpgrades.oobDuration = true;
            }
            
            private static void UnlockPickupLevel2(RacerPlayerGameData d)
            {
                d.playerUpgrades.pickupLevel2Upgrade = true;
            }
            
            private static void UnlockFreeWeaponReload(RacerPlayerGameData d)
            {
                d.playerUpgrades.freeWeaponReload = true;
            }
            
            private static void UnlockFreeCanisterAtStart(RacerPlayerGameData d)
            {
                d.playerUpgrades.freeCanisterAtStart = true;
            }
            
            private static void UnlockFreeRaceStartBoost(RacerPlayerGameData d)
            {
                d.playerUpgrades.freeRaceStartBoost = true;
            }
            
            private static void UnlockFreeWeaponDrop(RacerPlayerGameData d)
            {
                d.playerUpgrades.freeWeaponDrop = true;
            }
            
            private static void UnlockPsTricks(RacerPlayerGameData d)
            {
                d.playerUpgrades.psTricks = true;
            }
        #endregion 
    #endregion 

    #region Facebook stuff 

        /// <summary>
        /// Pairs a userId with a list of friend ids. friendIds is created only on the first Add, so
        /// an instance built by the empty constructor, or one whose list is null, reports Count 0
        /// and Contains false instead of throwing.
        /// </summary>
        [System.Serializable, ObfuscationAttribute(Exclude = true)]
        public class FacebookUserFriendIdList
        {  
            public string userId;
            public List<string> friendIds;

            /// <summary>
            /// Leaves userId and friendIds null. Add, Contains and Count all handle the null list.
            /// </summary>
            public FacebookUserFriendIdList()
            {
                
            }

            /// <summary>
            /// Add does not check for duplicates. Adding the same id twice stores it twice, and
            /// Count then counts both copies. The first Add creates the list with capacity 1 before
            /// appending.
            /// </summary>
            public void Add(string friendId)
            {
                if (friendIds == null )
                {
                    friendIds = new List<string>(1);
                }

                friendIds.Add(friendId); 
            }

            public bool Contains(string friendId)
            {
                if (friendIds == null)
                {
                    return false;
                }

                // Find scans the list in order and returns the first element for which
                // string.Equals, an ordinal case-sensitive comparison, is true. It returns null
                // when nothing matches, so a non-null result means found. The cost grows linearly
                // with the number of ids.
                return friendIds.Find(v => v.Equals(friendId)) != null;             
            }

            public int Count
            {
                get
                {
                    // A null list counts as empty, so callers can read Count without checking
                    // friendIds first.
                    return (friendIds == null) ? 0 : friendIds.Count;
                }
            }
        }        
    #endregion 

    [System.Serializable, ObfuscationAttribute(Exclude = true)]	// Exclude from obfuscation.
	protected partial class PlayerProfileDataSavegame
	{
        /// <summary>
        /// Creates every collection and a new PlayerData so that code working on a fresh save never
        /// meets a null list or dictionary. Fields not set here keep their defaults: version 0,
        /// every hasGoneTo flag false, and lastShownGoalUnlock and lastCrewUnlockCount 0. In
        /// particular, version starts at 0 rather than currentVersion.
        /// </summary>
        public PlayerProfileDataSavegame()
        {         
            currentPlayer = new PlayerData();
            playerVehicles = new List<CarConfig>();
            unlockedUpgrades = new List<UnlockedUpgrade>();   
            paywallFriendsInvited = new List<string>();
            playerVehicleUseCounts = new Dictionary<string, int>();
            facebookCrewMembers = new List<FacebookUserFriendIdList>();                     
        }

        /// <summary>
        /// As a const, this value belongs to the type and not to each save instance. The per-save
        /// number is the separate version field.
        /// </summary>
        public const int currentVersion = 2;
   
        public List<CarConfig> playerVehicles;
        public Dictionary<string, int> playerVehicleUseCounts;
               
        public PlayerData currentPlayer;
        public List<UnlockedUpgrade> unlockedUpgrades;

        public int version;
        public bool hasGoneToGarage;
        public bool hasGoneToSinglePlayer;
        public bool hasGoneToTutorial;
        public bool hasGoneToMultiplayer;
        public bool hasGoneToTimeTrial;
        public bool hasGoneToUpgradeShop;
        public bool hasGoneToCustomizeShop;  
        public bool hasGoneToWeaponShop;
        public int lastShownGoalUnlock;
        public bool hasGoneToFriendsList;
        public List<string> paywallFriendsInvited;
        public List<FacebookUserFriendIdList> facebookCrewMembers;
        public int lastCrewUnlockCount;
		
		/// <summary>
		/// NonSerialized keeps this field out of .NET and Unity serialization, and JsonIgnore keeps
		/// it out of the text that Serialize produces. It is therefore never stored, and a newly
		/// constructed object starts with it false.
		/// </summary>
		[System.NonSerialized, JsonIgnore]
		public bool dirty = false;
	
		/// <summary>
		/// Writes this object's members, including the nested PlayerData, car list and friend
		/// lists, into the StringBuilder through JsonFx's JsonWriter. The using block disposes the
		/// writer before the builder is read into a string. Serializing does not reset dirty.
		/// </summary>
		public string Serialize()
		{
			StringBuilder json = new StringBuilder();
			using (var writer = new JsonFx.Json.JsonWriter(json))
	            writer.Write(this);
			return json.ToString();
		}
        
        /// <summary>
        /// Replaces the ticket count rather than adding to it: with 10 tickets, UpdateTickets(3)
        /// leaves 3. It also sets dirty so the change can be noticed.
        /// </summary>
        public void UpdateTickets(int newTickets)
        {
            currentPlayer.tickets = newTickets;
			dirty = true;
        }
        
        
        public void IncrementNumRaces()
        {
            currentPlayer.numRaces++;
        }

        /// <summary>
        /// After the win count goes up, progress is reported against four fixed targets and the
        /// leaderboard gets the new total, on every call. The fourth argument is true for wins_5,
        /// and for each later target only when the count is strictly above the previous target. At
        /// 6 wins it is true for wins_5 and wins_20 and false for wins_100 and wins_500. At exactly
        /// 5 wins it is false for wins_20.
        /// </summary>
        public void IncrementNumRacesWon()
        {
            currentPlayer.numRaceWins++;
            
            Debug.Log("Incresing the number of wins for the player! Now at " + currentPlayer.numRaceWins);
            
            GameCenterSingleton.Instance.ReportAchievementProgress("wins_5", currentPlayer.numRaceWins, 5, true);
            GameCenterSingleton.Instance.ReportAchievementProgress("wins_20", currentPlayer.numRaceWins, 20, (currentPlayer.numRaceWins > 5 ));
            GameCenterSingleton.Instance.ReportAchievementProgress("wins_100", currentPlayer.numRaceWins, 100, (currentPlayer.numRaceWins > 20 ));
            GameCenterSingleton.Instance.ReportAchievementProgress("wins_500", currentPlayer.numRaceWins,500, (currentPlayer.numRaceWins > 100 ));
            GameCenterSingleton.Instance.ReportLeaderboardScore ("race_wins", currentPlayer.numRaceWins);
        }

        /// <summary>
        /// Follows the same pattern as race wins, with targets 25, 50 and 100 and a strict
        /// greater-than test on the previous target. At 26 online races the fourth argument is true
        /// for online_25 and online_50 and false for online_100. At exactly 50 races it is still
        /// false for online_100.
        /// </summary>
        public void IncrementNumRacesOnline()
        {
            currentPlayer.numOnlineRaces++;
            
            Debug.Log("Incresing the number of online races for the player! Now at " + currentPlayer.numOnlineRaces);
            
            GameCenterSingleton.Instance.ReportAchievementProgress("online_25", currentPlayer.numOnlineRaces, 25, true);
            GameCenterSingleton.Instance.ReportAchievementProgress("online_50", currentPlayer.numOnlineRaces, 50, (currentPlayer.numOnlineRaces > 25));
            GameCenterSingleton.Instance.ReportAchievementProgress("online_100", currentPlayer.numOnlineRaces, 100, (currentPlayer.numOnlineRaces > 50));
            GameCenterSingleton.Instance.ReportLeaderboardScore ("race_online", currentPlayer.numOnlineRaces);
        }
    }
}
