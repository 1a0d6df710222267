using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using SimpleJSON;

public partial class PlayerProfileData : MonoBehaviour
{
    #region Private methods
    private void Awake()
    {
        OOB.SetGamma();
        SystemAssets.CreateSingleton();
        gameObject.AddComponent<DontDestroyOnLoad>();
        
        savegame = new PlayerProfileDataSavegame();
        startupChallengeData = new ChallengeDataStartup();
        gameObject.AddComponent<Analytics>();

        if(CarnageConfig.overrideLanguage != null)
        {
            Debug.Log("Overriding language to: "+CarnageConfig.overrideLanguage);
            Language.SwitchLanguage((LanguageCode)CarnageConfig.overrideLanguage);
        }

        #region Server settings
        if (OOB.environment != OOB.Environment.PROD)
        {
            Debug.Log("Application.absoluteURL : " + Application.absoluteURL);
        }

        versionNumberString = "0.0000";
        netVersionNumberString = "0.0000";

        facebookAppFriends = new PlayerFacebookFriendList();
        facebookAllFriends = new PlayerFacebookFriendList();
        crewAcceptedRequestFriends = new PlayerFacebookFriendList();
        crewInviteRequestFriends = new PlayerFacebookFriendList();
        facebookCrew = new PlayerFacebookFriendList();

        Debug.Log("STEAMIOS SERVER");
        oobdataUrl = oobdataUrl_steamios;
        oobmsgUrl = oobmsgUrl_steamios;
        oobGraphUrl = null;
        oobStorageUrl = oobStorageUrl_steamios;
        oobUploadUrl = oobUploadUrl_steamios;
        oobNetworkGameNameBaseQuickMatch = oobNetworkGameName_steamios;
        oobNetworkGameNameBaseFriendsMatch = oobNetworkGameNameShort_steamios;
        oobmsgPubnubSubKey = oobmsgPubnubSubKey_steamios;
        oobFacebookAppId = oobFacebookAppId_steamios;

            
        if (Debug.isDebugBuild)
        {
            OOB.environment = OOB.Environment.DEV;
        }
        else
        {
            OOB.environment = OOB.Environment.PROD;
        }
        
        if (Application.isWebPlayer)
        {
            // Parse out version number from base url
            string url = Application.absoluteURL;
            int netIndex = url.IndexOf(".net/");
            if ( netIndex >= 0 )
            {
                if ( url[netIndex+5+6] == '/' )
                {
                    versionNumberString = url.Substring(netIndex+5, 6);
                    netVersionNumberString = versionNumberString;
                    oobStorageUrl = url.Substring(0, netIndex+5+6+1);
                }
            }
            
        }
        
        
        oobNetworkGameNameBaseQuickMatch += "i";
        oobNetworkGameNameBaseFriendsMatch += "i";
        if (OOB.GetDeviceGfxPerformance() == OOB.DeviceGfxPerformance.Q0_Low_NonRetina)
        {
            oobNetworkGameNameBaseQuickMatch += "low";
            oobNetworkGameNameBaseFriendsMatch += "l";
        }
        
        if (CarnageConfig.overrideNetworkGameName != null)
        {
            oobNetworkGameNameBaseQuickMatch = CarnageConfig.overrideNetworkGameName;
            oobNetworkGameNameBaseFriendsMatch = CarnageConfig.overrideNetworkGameName;
        }
        
        if (CarnageConfig.overrideVersionNumber == null)
        {
            if ( !Application.isWebPlayer )
            {
                StartCoroutine(LoadVersionNumber(this));
            }
        }
        else
        {
            versionNumberString = CarnageConfig.overrideVersionNumber;
            netVersionNumberString = CarnageConfig.overrideVersionNumber;
            Debug.Log("Version Number = " + versionNumberString + "(OVERRIDEN!)");
        }

        messages = new List<MessageData>();
        oobNetworkGameNameQuickMatch = oobNetworkGameNameBaseQuickMatch + "_" + netVersionNumberString;
        oobNetworkGameNameFriendsMatch = oobNetworkGameNameBaseFriendsMatch + netVersionNumberString;

        if(vehicleUpgradeMapping == null)
        {
            vehicleUpgradeMapping = new Dictionary<string, Action<CarConfig>>()
            {
                // weight
                { "vweight", c => {
                    c.Upgrade_speed_Weight = true;
                }},
                // engine
                { "vengine", c => {
                    c.Upgrade_speed_Engine = true;
                }},
                // exhaust
                { "vexhaust", c => {
                    c.Upgrade_speed_Exhaust = true;
                }},
                // headers
                { "vheaders", c => {
                    c.Upgrade_speed_Headers = true;
                }},
                // gears
                { "vgear", c => {
                    c.Upgrade_accel_Gearbox = true;
                }},
                // intake
                { "vintake", c => {
                    c.Upgrade_accel_Intake = true;
                }},
                // chip
                { "vchip", c => {
                    c.Upgrade_accel_Chip = true;
                }},
                // stop and go
                { "vstopgo", c => {
                    c.Upgrade_accel_StopGo = true;
                }},
                // capacity 1
                { "vcapacity1", c => {
                    c.Upgrade_meter_AbilityCapacity1 = true;
                }},
                // capacity 2
                { "vcapacity2", c => {
                    c.Upgrade_meter_AbilityCapacity2 = true;
                }},
                // charge rate
                { "vcharge", c => {
                    c.Upgrade_meter_ChargeRate = true;
                }},
                // starting ps
                { "vstartps", c => {
                    c.Upgrade_meter_Start = true;
                }},
                // combo
                { "vcombobonus", c => {
                    c.Upgrade_meter_ComboBonus = true;
                }},
                // weapon
                { "vwmeterbonus", c => {
                    c.Upgrade_meter_WeaponHit = true;
                }},
                // def1
                { "vdef1", c => {
                    c.Upgrade_special_Slowdown = true;
                }},
                // def2
                { "vdefslow", c => {
                    c.Upgrade_special_Slowdown2 = true;
                }},
                // cost reduction
                { "vplus1", c => {
                    c.Upgrade_special_PSPlus1 = true;
                }},
                // ps while ps
                { "vpswhileps", c => {
                    c.Upgrade_special_MorePSWhilePS = true;
                }},
                // lvl2 ab
                { "vleveltwonow", c => {
                    c.Upgrade_special_Level2Now = true;
                }},
                // phase weapons
                { "vphaseweapon", c => {
                    c.Upgrade_special_PhaseWeapons = true;
                }},
                // reload
                { "vreload", c => {
                    c.Upgrade_special_Reload = true;
                }},
                // homing missiles
                { "vhomingmiss", c => {
                    c.Upgrade_special_HomingMissiles = true;
                }},
                // close warp
                { "vclosewarp", c => {
                    c.Upgrade_special_CloseWarp = true;
                }},
                // fast warp gun
                { "vfastwarpgun", c => {
                    c.Upgrade_special_FastWarpWeapon = true;
                }},
                // box to meter
                { "vboxtometer", c => {
                    c.Upgrade_special_BoxToMeter = true;
                }},
                // big bombs
                { "vbigbombs", c => {
                    c.Upgrade_special_BigBombs = true;
                }},
                // homing bombs
                { "vhomingbombs", c => {
                    c.Upgrade_special_HomingBombs = true;
                }},
                // no slow
                { "vnoslow", c => {
                    c.Upgrade_special_NoSlow = true;
                }},
                // warp bomb
                { "vwarpbomb", c => {
                    c.Upgrade_special_WarpBomb = true;
                }},
                // rail me
                { "vrailme", c => {
                    c.Upgrade_special_RailMe = true;
                }},
                // ps steal
                { "vpssteal", c => {
                    c.Upgrade_special_PSSteal = true;
                }},
                // aoe missile
                { "vaoemissile", c => {
                    c.Upgrade_special_AOEMissile = true;
                }},
                
            };
        }
        if(playerUpgradeMapping == null)
        {
            playerUpgradeMapping = new Dictionary<string, Action<RacerPlayerGameData>>()
            {
                // bomb mult
                { "wbombmult", d => {
                    d.weaponUpgrades.allowMultipleBombs = true;
                }},
                // bomb lvl 2
                { "wbomblvl2", d => {
                    d.weaponUpgrades.isBombLvl2 = true;
                }},
                // bomb fuse 1
                { "wbombfuse1", d => {
                    d.weaponUpgrades.bombfuseDecreaseLvl1 = true;
                }},
                // bomb fuse 2
                { "wbombfuse2", d => {
                    d.weaponUpgrades.bombfuseDecreaseLvl2 = true;
                }},
                // bomb lvl 3
                { "wbomblvl3", d => {
                    d.weaponUpgrades.isBombLvl3 = true;
                }},
                // bomb spd 1
                { "wbombspd1", d => {
                    d.weaponUpgrades.bombSpeedIncreaseLvl1 = true;
                }},
                // bomb spd 2
                { "wbombspd2", d => {
                    d.weaponUpgrades.bombSpeedIncreaseLvl2 = true;
                }},
                // bomb drop
                { "wbombdrop", d => {
                    d.weaponUpgrades.allowDropTimeBomb = true;
                }},
                // bomb spl 1
                { "wbombspl1", d => {
                    d.weaponUpgrades.bombSplashRadiusLvl1 = true;
                }},
                // bomb spl 2
                { "wbombspl2", d => {
                    d.weaponUpgrades.bombSplashRadiusLvl2 = true;
                }},
                // bomb rent
                { "rentbomb", d => {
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
                }},
                // bomb buy
                { "buybomb", d => {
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
                }},
                // missile lvl 2
                { "wmisslvl2", d => {
                    d.weaponUpgrades.isRocketLvl2 = true;
                }},
                // missile lvl 3
                { "wmisslvl3", d => {
                    d.weaponUpgrades.isRocketLvl3 = true;
                }},
                // missile mult
                { "wmissmult", d => {
                    d.weaponUpgrades.allowMultipleRockets = true;
                }},
                // missile duration 1
                { "wmissdur1", d => {
                    d.weaponUpgrades.rocketDurationIncreaseLvl1 = true;
                }},
                // missile duration 2
                { "wmissdur2", d => {
                    d.weaponUpgrades.rocketDurationIncreaseLvl2 = true;
                }},
                // missile speed 1
                { "wmissspd1", d => {
                    d.weaponUpgrades.rocketSpeedIncreaseLvl1 = true;
                }},
                // missile speed 2
                { "wmissspd2", d => {
                    d.weaponUpgrades.rocketSpeedIncreaseLvl2 = true;
                }},
                // missile drop
                { "wmissdrop", d => {
                    d.weaponUpgrades.allowDropRocket = true;
                }},
                // missile impact
                { "wmissimpact", d => {
                    d.weaponUpgrades.rocketImpactIncrease = true;
                }},
                // missile rent
                { "rentmiss", d => {
                    d.weaponUpgrades.isRocketLvl2 = true;
                    d.weaponUpgrades.isRocketLvl3 = true;
                    d.weaponUpgrades.allowMultipleRockets = true;
                    d.weaponUpgrades.rocketDurationIncreaseLvl1 = true;
                    d.weaponUpgrades.rocketDurationIncreaseLvl2 = true;
                    d.weaponUpgrades.rocketSpeedIncreaseLvl1 = true;
                    d.weaponUpgrades.rocketSpeedIncreaseLvl2 = true;
                    d.weaponUpgrades.rocketImpactIncrease = true;
                    d.weaponUpgrades.allowDropRocket = true;
                }},
                // missile buy
                { "buymiss", d => {
                    d.weaponUpgrades.isRocketLvl2 = true;
                    d.weaponUpgrades.isRocketLvl3 = true;
                    d.weaponUpgrades.allowMultipleRockets = true;
                    d.weaponUpgrades.rocketDurationIncreaseLvl1 = true;
                    d.weaponUpgrades.rocketDurationIncreaseLvl2 = true;
                    d.weaponUpgrades.rocketSpeedIncreaseLvl1 = true;
                    d.weaponUpgrades.rocketSpeedIncreaseLvl2 = true;
                    d.weaponUpgrades.rocketImpactIncrease = true;
                    d.weaponUpgrades.allowDropRocket = true;
                }},
                // flame duration 1
                { "wflamedur1", d => {
                    d.weaponUpgrades.flameDurationIncreaseLvl1 = true;
                }},
                // flame duration 2
                { "wflamedur2", d => {
                    d.weaponUpgrades.flameDurationIncreaseLvl2 = true;
                }},
                // flame slow
                { "wflameslw", d => {
                    d.weaponUpgrades.flameSlowdownUpgrade = true;
                }},
                // flame dist 1
                { "wflamedst1", d => {
                    d.weaponUpgrades.flameDistanceIncreaseLvl1 = true;
                }},
                // flame dist 2
                { "wflamedst2", d => {
                    d.weaponUpgrades.flameDistanceIncreaseLvl2 = true;
                }},
                // flame lvl 2
                { "wflamelvl2", d => {
                    d.weaponUpgrades.isFlameLvl2 = true;
                }},
                // flame lvl 3
                { "wflamelvl3", d => {
                    d.weaponUpgrades.isFlameLvl3 = true;
                }},
                // flame drop
                { "wflamedrop", d => {
                    d.weaponUpgrades.allowDropFlameThrower = true;
                }},
                // flame track 1
                { "wflametrk1", d => {
                    d.weaponUpgrades.flameTrackWidthLvl1 = true;
                }},
                // flame track 2
                { "wflametrk2", d => {
                    d.weaponUpgrades.flameTrackWidthLvl2 = true;
                }},
                // flame rent
                { "rentflame", d => {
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
                }},
                // flame buy
                { "buyflame", d => {
                    d.weaponUpgrades.flameDurationIncreaseLvl1 = true;
                    d.weaponUpgrades.flameDurationIncreaseLvl2 = true;
                    d.weaponUpgrades.flameDistanceIncreaseLvl1 = true;
                    d.weaponUpgrades.flameDistanceIncreaseLvl2 = true;
                    d.weaponUpgrades.isFlameLvl2 = true;
                    d.weaponUpgrades.isFlameLvl3 = true;
                    d.weaponUpgrades.flameTrackWidthLvl1 = true;
                    d.weaponUpgrades.flameTrackWidthLvl2 = true;
                    d.weaponUpgrades.allowDropFlameThrower = true;
                }},
                // rail mult
                { "wrailmult", d => {
                    d.weaponUpgrades.allowMultipleRail = true;
                }},
                // rail lvl 2
                { "wraillvl2", d => {
                    d.weaponUpgrades.isRailLvl2 = true;
                }},
                // rail lvl 3
                { "wraillvl3", d => {
                    d.weaponUpgrades.isRailLvl3 = true;
                }},
                // rail str 1
                { "wrailstr1", d => {
                    d.weaponUpgrades.railStripPowerIncreaseLvl1 = true;
                }},
                // rail str 2
                { "wrailstr2", d => {
                    d.weaponUpgrades.railStripPowerIncreaseLvl2 = true;
                }},
                // rail dist 1
                { "wraildst1", d => {
                    d.weaponUpgrades.railTargetDistanceIncreaseLvl1 = true;
                }},
                // rail dist 2
                { "wraildst2", d => {
                    d.weaponUpgrades.railTargetDistanceIncreaseLvl2 = true;
                }},
                // rail drop
                { "wraildrop", d => {
                    d.weaponUpgrades.allowDropRailgun = true;
                }},
                // rail force
                { "wrailforce", d => {
                    d.weaponUpgrades.railGunDragIncrease = true;
                }},
                // rail rent
                { "rentrail", d => {
                    d.weaponUpgrades.allowMultipleRail = true;
                    d.weaponUpgrades.isRailLvl2 = true;
                    d.weaponUpgrades.isRailLvl3 = true;
                    d.weaponUpgrades.railStripPowerIncreaseLvl1 = true;
                    d.weaponUpgrades.railStripPowerIncreaseLvl2 = true;
                    d.weaponUpgrades.railTargetDistanceIncreaseLvl1 = true;
                    d.weaponUpgrades.railTargetDistanceIncreaseLvl2 = true;
                    d.weaponUpgrades.railGunDragIncrease = true;
                    d.weaponUpgrades.allowDropRailgun = true;
                }},
                // rail buy
                { "buyrail", d => {
                    d.weaponUpgrades.allowMultipleRail = true;
                    d.weaponUpgrades.isRailLvl2 = true;
                    d.weaponUpgrades.isRailLvl3 = true;
                    d.weaponUpgrades.railStripPowerIncreaseLvl1 = true;
                    d.weaponUpgrades.railStripPowerIncreaseLvl2 = true;
                    d.weaponUpgrades.railTargetDistanceIncreaseLvl1 = true;
                    d.weaponUpgrades.railTargetDistanceIncreaseLvl2 = true;
                    d.weaponUpgrades.railGunDragIncrease = true;
                    d.weaponUpgrades.allowDropRailgun = true;
                }},
                // portal spd 1
                { "wportspd1", d => {
                    d.weaponUpgrades.portalAoEIncreaselvl1 = true;
                }},
                // portal spd 2
                { "wportspd2", d => {
                    d.weaponUpgrades.portalAoEIncreaselvl2 = true;
                }},
                // portal drop
                { "wportdrop", d => {
                    d.weaponUpgrades.allowDropPortal = true;
                }},
                // portal slow 1
                { "wportdrag1", d => {
                    d.weaponUpgrades.portalSlowEffectIncreaseLvl1 = true;
                }},
                // portal slow 2
                { "wportdrag2", d => {
                    d.weaponUpgrades.portalSlowEffectIncreaseLvl2 = true;
                }},
                // portal dur 1
                { "wportdur1", d => {
                    d.weaponUpgrades.portalDurationInceaseLvl1 = true;
                }},
                // portal lvl 2
                { "wportlvl2", d => {
                    d.weaponUpgrades.isPortalLvl2 = true;
                }},
                // portal dur 2
                { "wportdur2", d => {
                    d.weaponUpgrades.portalDurationInceaseLvl2 = true;
                }},
                // portal lvl 3
                { "wportlvl3", d => {
                    d.weaponUpgrades.isPortalLvl3 = true;
                }},
                // portal rent
                { "rentport", d => {
                    d.weaponUpgrades.portalAoEIncreaselvl1 = true;
                    d.weaponUpgrades.portalAoEIncreaselvl2 = true;
                    d.weaponUpgrades.allowDropPortal = true;
                    d.weaponUpgrades.portalSlowEffectIncreaseLvl1 = true;
                    d.weaponUpgrades.portalSlowEffectIncreaseLvl2 = true;
                    d.weaponUpgrades.portalDurationInceaseLvl1 = true;
                    d.weaponUpgrades.isPortalLvl2 = true;
                    d.weaponUpgrades.portalDurationInceaseLvl2 = true;
                    d.weaponUpgrades.isPortalLvl3 = true;
                }},
                // portal buy
                { "buyport", d => {
                    d.weaponUpgrades.portalAoEIncreaselvl1 = true;
                    d.weaponUpgrades.portalAoEIncreaselvl2 = true;
                    d.weaponUpgrades.allowDropPortal = true;
                    d.weaponUpgrades.portalSlowEffectIncreaseLvl1 = true;
                    d.weaponUpgrades.portalSlowEffectIncreaseLvl2 = true;
                    d.weaponUpgrades.portalDurationInceaseLvl1 = true;
                    d.weaponUpgrades.isPortalLvl2 = true;
                    d.weaponUpgrades.portalDurationInceaseLvl2 = true;
                    d.weaponUpgrades.isPortalLvl3 = true;
                }},
                // dissipator lvl 2
                { "wdisslvl2", d => {
                    d.weaponUpgrades.isDissipatorLvl2 = true;
                }},
                // dissipator lvl 3
                { "wdisslvl3", d => {
                    d.weaponUpgrades.isDissipatorLvl3 = true;
                }},
                // dissipator drop
                { "wdissdrop", d => {
                    d.weaponUpgrades.allowDropDissipator = true;
                }},
                // dissipator absorb
                { "wdissasrb", d => {
                    d.weaponUpgrades.dissipatorCanAsorb = true;
                }},
                // dissipator spark
                { "wdisssprk", d => {
                    d.weaponUpgrades.dissipatorCanSpark = true;
                }},
                // dissipator rad 1
                { "wdissrad1", d => {
                    d.weaponUpgrades.dissipatorSparkRadiusLvl1 = true;
                }},
                // dissipator rad 2
                { "wdissrad2", d => {
                    d.weaponUpgrades.dissipatorSparkRadiusLvl2 = true;
                }},
                // dissipator dur 1
                { "wdissdur1", d => {
                    d.weaponUpgrades.dissipatorDurationIncreaseLvl1 = true;
                }},
                // dissipator dur 2
                { "wdissdur2", d => {
                    d.weaponUpgrades.dissipatorDurationIncreaseLvl2 = true;
                }},
                // dissipator rent
                { "rentdiss", d => {
                    d.weaponUpgrades.isDissipatorLvl2 = true;
                    d.weaponUpgrades.isDissipatorLvl3 = true;
                    d.weaponUpgrades.allowDropDissipator = true;
                    d.weaponUpgrades.dissipatorCanAsorb = true;
                    d.weaponUpgrades.dissipatorCanSpark = true;
                    d.weaponUpgrades.dissipatorSparkRadiusLvl1 = true;
                    d.weaponUpgrades.dissipatorSparkRadiusLvl2 = true;
                    d.weaponUpgrades.dissipatorDurationIncreaseLvl1 = true;
                    d.weaponUpgrades.dissipatorDurationIncreaseLvl2 = true;
                }},
                
                
                // ability hold
                { "poobdur", d => {
                    d.playerUpgrades.oobDuration = true;
                }},
                // pickup lvl 2
                { "pwlvl2", d => {
                    d.playerUpgrades.pickupLevel2Upgrade = true;
                }},
                // weapon reload
                { "pwreload", d => {
                    d.playerUpgrades.freeWeaponReload = true;
                }},
                // canister
                { "pcanister", d => {
                    d.playerUpgrades.freeCanisterAtStart = true;
                }},
                // boost
                { "pboost", d => {
                    d.playerUpgrades.freeRaceStartBoost = true;
                }},
                // weapon drop
                { "pwdrop", d => {
                    d.playerUpgrades.freeWeaponDrop = true;
                }},
                // tricks
                { "ptricks", d => {
                    d.playerUpgrades.psTricks = true;
                }},
            };
        }

        #endregion // Server setttings

        leaderboardData = gameObject.AddComponent<LeaderboardData>();

        leaderboardData.Init(this);
        Debug.Log("PlayerProfileData done waking up");

#if UNITY_IOS
        SetNonGameCenterUserIOS();
#endif // UNITY_IOS
    }

    public void SetNonGameCenterUserIOS()
    {
        string id = PubNub.Tools.MD5(SystemInfo.deviceUniqueIdentifier);
        string name = Language.Get("Player");
        SetFacebookUserNameAndPicture(name + ",");
        string token = "x";
        SetFacebookUserAndAccessToken("i:" + id + " i:" + id + ":" + token);
        SetPageParams("");
        AddFacebookAllFriends("", PlayerFacebookFriend.FriendSource.GAMECENTER);
        AddFacebookAppFriends("", PlayerFacebookFriend.FriendSource.GAMECENTER);
        SetUserCurrencyConversion("USD,0.1,100");
    }

    private void Start()
    {
        bool unlockAll = true;
        if(useSavefile)
        {
            LoadLocalUpgradeData();
            LoadLocalExperienceLevelData();
            if(!steam)
            {
                LoadSavegame();
            }   
        }

        if(steam)
        {
            currentPlayer.hasFullGame |= unlockAll;
            currentPlayer.controlTypeIndex = 4;
            SetSteamUser();
        }
    }

    #endregion // Private methods
}
