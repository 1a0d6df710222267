using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using JsonFx;
using JsonFx.Json;
using MiniJSON;
using PubNub;
using ManagedSteam;

public partial class PlayerProfileData : MonoBehaviour {

	public WWW WWWFacebookJson(string postJson) {
   		if (OOB.environment != OOB.Environment.PROD) print("[WWW] FBJson: " + postJson);
        WWWForm form = new WWWForm();
        form.AddField("access_token", PrimaryAccessToken);
        form.AddField("batch", postJson);

        WWW www = new WWW("https://graph.facebook.com/", form);
        return www;
    }

    public WWW WWWMessageJson(string postJson) {
   		if (OOB.environment != OOB.Environment.PROD) print("[WWW] MsgJson: " + postJson);

        UTF8Encoding encoding = new UTF8Encoding();
        WWW www = new WWW(oobmsgUrl, encoding.GetBytes(postJson));
        return www;
    }

    public bool UploadVehicleColorChanges(CarConfig vehicle, int estimatedCoinCost) {
        if (currentPlayer.coins < estimatedCoinCost) {
            return false;
        }

        var updatedSuccessfully = false;
        foreach (var v in playerVehicles) {
            if (v.id == vehicle.id) {
                v.PaintColorPrimary = vehicle.PaintColorPrimary;
                v.PaintColorSecondary = vehicle.PaintColorSecondary;
                v.DecalIndex = vehicle.DecalIndex;
                v.DecalColor = vehicle.DecalColor;
                v.StripeIndex = vehicle.StripeIndex;
                v.StripeColor = vehicle.StripeColor;
                v.PaintFinishIndex = vehicle.PaintFinishIndex;
                updatedSuccessfully = true;
                break;
            }
        }

        if (!updatedSuccessfully) {
            return false;
        }

        currentPlayer.coins -= estimatedCoinCost;
        savegame.dirty = true;

		Analytics.GarageCustomizationPurchased(GetUpgrade(vehicle.id).name,
				vehicle.PaintFinishIndex, vehicle.StripeIndex, 
				vehicle.DecalIndex, estimatedCoinCost);

        var changeDataOnServerDidFinish = new OnPlayerDataChangedParams();
        changeDataOnServerDidFinish.upgradesChanged = true;
        OOB.BroadcastAll("onPlayerDataChanged", changeDataOnServerDidFinish);

        var changeDataJson = "[" +
            "{\"command\" : \"CustomizeVehicleColor\"," +
            "\"id\":\"" + PrimaryUserId + "\"," +
            "\"vehicleId\":" + vehicle.id + "," +
            "\"coins\":" + estimatedCoinCost + "," +
            "\"primaryColor\":" + vehicle.PaintColorPrimary + "," +
            "\"secondaryColor\":" + vehicle.PaintColorSecondary + "," +
            "\"stripe\":" + vehicle.StripeIndex + "," +
            "\"stripeColor\":" + vehicle.StripeColor + "," +
            "\"decal\":" + vehicle.DecalIndex + "," +
            "\"decalColor\":" + vehicle.DecalColor + "," +
            "\"paintFinish\":" + vehicle.PaintFinishIndex + "}" +
                GenerateAdditionalServerUpdateCommands() + "]";

        WWWPostSignedJson(changeDataJson, false, "CustomizeVehicleColor");
        return true;
    }

    string GenerateAdditionalServerUpdateCommands() {
        if (SendSecondaryUserIdToServer) {
            SendSecondaryUserIdToServer = false;
            return ",{\"command\" : \"SetSecondaryUserId\"," +
            "\"id\":\"" + PrimaryUserId + "\"," +
            "\"id2\":\"" + SecondaryUserId + "\"," +
            "\"name\":" + Json.Serialize(SecondaryUserName) + "}";
        }

        return string.Empty;
    }

	void SetupUpgrades(UpgradeList upgradeList) {
		var dict = new Dictionary<int, Upgrade> (upgradeList.upgrades.Length);

		rentalUpgrades = new Dictionary<string, RentalUpgrade> (upgradeList.upgrades.Length / 2);
		foreach (Upgrade u in upgradeList.upgrades) {
			dict.Add (u.id, u);
			if (u.type == eUpgradeType.RENTAL) {
				if (rentalUpgrades.ContainsKey (u.assetName)) {
					rentalUpgrades [u.assetName].AddOffer (u);
				}
				else {
					var ru = new RentalUpgrade();
					ru.AddOffer(u);
					rentalUpgrades.Add (u.assetName, ru);
				}
			}
		}

		upgrades = dict;
	}

	void SetupExperienceLevels(ExperienceLevelDataList experienceLevelData) {
		experienceLevels = new List<ExperienceLevelData> (experienceLevelData.experienceLevels.Length);
		foreach (ExperienceLevelData d in experienceLevelData.experienceLevels) {
			experienceLevels.Add(d);
		}	
	}

	void LoadLocalUpgradeData() {
		var ta = (TextAsset)SystemAssets.Load("Game/Upgrades", typeof(TextAsset));

		var ms = new MemoryStream(ta.bytes);
		var reader = new JsonReader (ms);
		var upgradeList = (UpgradeList)reader.Deserialize(typeof(UpgradeList));

		if (upgradeList != null) {
			SetupUpgrades(upgradeList);
		}
	}

	void LoadLocalExperienceLevelData() {
		var ta = (TextAsset)SystemAssets.Load("Game/ExperienceLevels", typeof(TextAsset));
		
		var ms = new MemoryStream(ta.bytes);
		var reader = new JsonReader (ms);
		var dataList = (ExperienceLevelDataList)reader.Deserialize(typeof(ExperienceLevelDataList));
		
		if (dataList != null) {
			SetupExperienceLevels(dataList);
		}
	}

	void SaveLocalUpgradeData(UpgradeList upgrades) {
		using (var writer = new JsonWriter ("Assets/Resources/Game/Upgrades.txt")) {
			writer.Write(upgrades);
		}
	}

	void SaveLocalExperienceLevelData(ExperienceLevelDataList experienceLevels) {
		using (var writer = new JsonWriter ("Assets/Resources/Game/ExperienceLevels.txt")) {
			writer.Write(experienceLevels);
		}
	}

	void LoadSavegame() {

		bool loaded = false;
		string json = null;

        byte[] savegameFileBytes = null;
        if (steam) {
            ICloud steamCloud = Steamworks.SteamInterface.Cloud;
            if (steamCloud.Exists(savegameFilename)) {
                int size = steamCloud.GetSize(savegameFilename);
                if (size > 0) {
                    IntPtr p = Marshal.AllocHGlobal(size);
                    int bytesRead = steamCloud.Read(savegameFilename, p, size);
                    if (bytesRead != size) {
                        Debug.LogWarning("PlayerProfileData::LoadSavegame() failed 1 readSize:" + bytesRead + " fileSize:" + size);
                    }
                    else {
                        savegameFileBytes = new byte[size];
                        Marshal.Copy(p, savegameFileBytes, 0, size);
                    }
                    Marshal.FreeHGlobal(p);
                }
            }
        }
        else {
            string filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + savegameFilename;
            if (File.Exists(filePath)) {
                try {
                    savegameFileBytes = File.ReadAllBytes(filePath);
                }
                catch (Exception) {
                    Debug.LogWarning("PlayerProfileData::LoadSavegame() failed 1");
                }
            }
        }

        if (savegameFileBytes != null) {
            try {
                string encryptedKey = steam ? PrimaryUserId : SystemInfo.deviceUniqueIdentifier;

                byte[] keyData = System.Text.Encoding.UTF8.GetBytes(PubNub.Tools.MD5 (encryptedKey));
                using (RijndaelManaged rijndaelKey = new RijndaelManaged() ) {
                    Rfc2898DeriveBytes secretKeyGenerator = new Rfc2898DeriveBytes (encryptedKey, keyData, 25);

					rijndaelKey.Padding = PaddingMode.PKCS7;
					rijndaelKey.Mode = CipherMode.CBC;
					ICryptoTransform transform = rijndaelKey.CreateDecryptor(secretKeyGenerator.GetBytes(kTricksterUnlock), secretKeyGenerator.GetBytes(16));

                    byte[] encryptedsavegameFileBytes = transform.TransformFinalBlock(savegameFileBytes, 0, savegameFileBytes.Length);

                    json = System.Text.Encoding.UTF8.GetString(encryptedsavegameFileBytes);
                }
            }
            catch (Exception e) {
                Debug.LogWarning("PlayerProfileData::LoadSavegame() failed 2 : " + e.ToString());
            }
        }

        if (json != null) {
            var jsonReader = new JsonReader(json);

			try {
				PlayerProfileDataSavegame saveGame = (PlayerProfileDataSavegame)jsonReader.Deserialize(typeof(PlayerProfileDataSavegame));
				if (saveGame != null && saveGame.version == 2) {
					foreach (UnlockedUpgrade unlockedUpgrade in saveGame.unlockedUpgrades) {
						int id = unlockedUpgrade.id;
						Upgrade u;
						if (upgrades.TryGetValue(id, out u)) {
							unlockedUpgrade.upgrade = u;
						}
					}
					foreach (CarConfig vehicle in saveGame.playerVehicles) {
						int id = vehicle.id;
						Upgrade u;
						if (upgrades.TryGetValue(id, out u)) {
							vehicle.VehicleType = u.assetName;
						}
					}					

					savegame = saveGame;	
                    savegame.dirty = false;

                    loaded = true;
					if (OOB.environment != OOB.Environment.PROD) Debug.Log("LOAD SAVEGAME: " + json);
                }
            }
            catch (Exception e) {
				Debug.LogError("PlayerProfileData::LoadSavegame() failed 2: Exception = " + e);
				Analytics.PlayerAction("Error", "Corrupt SaveGame");
            }
        }

        if (loaded == false) {
            SetupNewLocalSavegame();
        }

		foreach (CarConfig vehicle in savegame.playerVehicles) {
			UpdateCarConfigUpgrades(vehicle);
		}
		savegame.VerifyPlayerCurrentVehicle(upgrades);

			bool sfxDisabled = GetSfxDisabled();
			AudioListener.volume = sfxDisabled ? 0f : 1f;

	        isDataReady = true;

			var onDataChangedStruct = new OnPlayerDataChangedParams();
			onDataChangedStruct.upgradesChanged = true;
			onDataChangedStruct.vehicleDataChanged = true;
			onDataChangedStruct.playerPersonalDataChanged = true;
			OOB.BroadcastAll("onPlayerDataChanged", onDataChangedStruct);

		}

	public void SaveSavegame() {
        if (!savegame.dirty || !useSavefile) return;

		// 150310: 設定画面等で頻繁な保存がないように制限かける
		saveDirtyFameCount ++;
		if (saveDirtyFameCount < 5) return;
		if (lastSaveTime + SAVEGAME_WRITE_COOLDOWN > Time.realtimeSinceStartup) return; // 10秒に一回は実行されないようにする

		saveDirtyFameCount = 0;
		lastSaveTime = Time.realtimeSinceStartup;
        savegame.version = 2;
        savegame.dirty = false;

        string json = savegame.Serialize();

        byte[] encryptedsavegameFileBytes = EncodeSave(json);

        if (encryptedsavegameFileBytes != null) {
            if (steam) {
                ICloud steamCloud = Steamworks.SteamInterface.Cloud;
                IntPtr p = Marshal.AllocHGlobal(encryptedsavegameFileBytes.Length);
                Marshal.Copy(encryptedsavegameFileBytes, 0, p, encryptedsavegameFileBytes.Length);
                if (!steamCloud.Write(savegameFilename, p, encryptedsavegameFileBytes.Length)) {
                    Debug.LogWarning("PlayerProfileData::SaveSavegame() failed to write to Steam cloud: " + savegameFilename);
                }
                Marshal.FreeHGlobal(p);
            }
            else {
                string filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + savegameFilename;
                Stream stream = File.Create(filePath);
                if (stream == null) {
                    Debug.LogWarning("PlayerProfileData::SaveSavegame() opening file for writing failed: " + filePath);
                }
                else {
                    stream.Write(encryptedsavegameFileBytes,0,encryptedsavegameFileBytes.Length);
                    stream.Close();
                }
            }
        }
		if (OOB.environment != OOB.Environment.PROD) Debug.Log("SAVE SAVEGAME: " + json);
	}


    byte[] EncodeSave(string savedataJson) {
        string encryptedKey = steam ? PrimaryUserId : SystemInfo.deviceUniqueIdentifier;
        byte[] keyData = System.Text.Encoding.UTF8.GetBytes(PubNub.Tools.MD5(encryptedKey));

        byte[] encryptedsavegameFileBytes = null;

        byte[] savegameFileBytes = System.Text.Encoding.UTF8.GetBytes(savedataJson);
        using (RijndaelManaged rijndaelKey = new RijndaelManaged()) {

            Rfc2898DeriveBytes secretKeyGenerator = new Rfc2898DeriveBytes(encryptedKey, keyData, 25);

            rijndaelKey.Padding = PaddingMode.PKCS7;
			rijndaelKey.Mode = CipherMode.CBC;

			ICryptoTransform transform = rijndaelKey.CreateEncryptor(
				secretKeyGenerator.GetBytes(kTricksterUnlock), secretKeyGenerator.GetBytes(16));

            encryptedsavegameFileBytes = transform.TransformFinalBlock(
                savegameFileBytes, 0, savegameFileBytes.Length);
        }
        return encryptedsavegameFileBytes;
    }

    public void DeleteSavegame() {
        // 基本的にユーザーが自分のデータを消すことはないので、強制的にデバック通知を行う
        Logger.AddMessage("****** USER IS DELETING THEIR SAVE GAME!!! ******", Logger_Message.eRemoteLog.YES );
		if (NetworkManager.Instance.IsStarted())
		{
		    NetworkManager.Instance.Disconnect();
		}
        if (leaderboardData != null)
            leaderboardData.ClearQueryCache();

		Destroy (gameObject);

        if (steam) {
            ICloud steamCloud = Steamworks.SteamInterface.Cloud;
            steamCloud.Delete(savegameFilename);
            // for development, always start over when the savefile is deleted
            if (Debug.isDebugBuild) {
                Steamworks.SteamInterface.Stats.ResetAllStats(true);
                Steamworks.SteamInterface.Stats.StoreStats();
            }
        }
        else {
		    string filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + savegameFilename;
		    File.Delete(filePath);
        }
		PlayerPrefs.DeleteKey("Quality");

        if (steam) {
            Application.LoadLevel("garsavel_BootSteam");
            return;
        }

		Application.LoadLevel("garsavel_Boot");
	}


    public void GiveInitialCar(string assetName) {

        List<Upgrade> upgrades = GetUpgradesByAssetName(assetName);

        if (upgrades != null) {
            var u = upgrades[0];
            AddUnlockUpgrade(u, true);

            savegame.currentPlayer.currentVehicle = u.id;
            
            CarConfig carConfig = new CarConfig();
            Vehicle vehicle = new Vehicle();
            vehicle.id = u.id;
            var id = vehicle.id;

            var colorPrimary = garsavelUICarSelect.vehicleColors[id];
            var colorSecondary = garsavelUICarSelect.vehicleColorSecondary[id];
            var colorStripes = garsavelUICarSelect.vehicleColorStripes[id];
            var colorDecals = garsavelUICarSelect.vehicleColorDecals[id];
            var stripeIndex = garsavelUICarSelect.vehicleColorStripeIndex[id];
            var decalIndex = garsavelUICarSelect.vehicleColorDecalIndex[id];
            var paintFinish = garsavelUICarSelect.vehiclePaintFinishes[id];

            vehicle.colorPrimary     = colorPrimary;
            vehicle.colorSecondary   = colorSecondary;
            vehicle.colorStripe      = colorStripes;
            vehicle.colorDecal       = colorDecals;
            vehicle.decal            = decalIndex;
            vehicle.stripe           = stripeIndex;
            vehicle.paintFinish      = paintFinish;

            SetupCarConfig(carConfig, vehicle);

            playerVehicles.Add(carConfig);
            currentPlayer.currentVehicle = u.id;
        }
    }

    void SetupNewLocalSavegame() {
        savegame = new PlayerProfileDataSavegame();

        PlayerData newPlayer = new PlayerData();
        newPlayer.fullname = "Savegame Test";
        newPlayer.cash = 0;
        newPlayer.coins = 0;
        newPlayer.tickets = 0;
        newPlayer.proxy = "proxy.example";
		newPlayer.locale = ApplicationUtils.GetLocale();
        newPlayer.crewBonusUnclaimed = false;
        newPlayer.lastCrewBonusProcessTime = DateTime.Now;
        if (steam) {
            newPlayer.hasFullGame = true;
            newPlayer.controlTypeIndex = (int)InputProfile.InputType.STEAM_CONTROLLER;
        }
        savegame.currentPlayer = newPlayer;

		// Must call AddUnlockUpgrade after savegame is created, because adding
        // unlocks can update the current player's vehicle information
        UnlockSeriesBasedOnPoints(0);
		AddUnlockUpgrade (GetUpgrade (150), false);
		AddUnlockUpgrade (GetUpgrade (151), false);
		AddUnlockUpgrade (GetUpgrade (152), false);
		AddUnlockUpgrade (GetUpgrade (153), false);

        // Start new players off with starter car
		AddUnlockUpgrade(GetUpgrade(400), /* purchased=*/ true);
        DidUnlockNewSeries();
    }

    void SetupDefaultData() {
        Debug.LogError("SetupDefaultData : this function is no longer valid - you probably have some kind of auth error in the logs");
    }

    Color32 ColorConvert(uint color) {
        Color32 colorRaw;
        colorRaw.r = (byte)(color >> 24);
        colorRaw.g = (byte)((color >> 16) & 0xFF);
        colorRaw.b = (byte)((color >> 8) & 0xFF);
        colorRaw.a = (byte)((color) & 0xFF);
        return colorRaw;
    }

    public void UpdateCarConfigUpgrades(CarConfig config) {
        int vehicleId = config.id;
        foreach (UnlockedUpgrade unlock in unlockedUpgrades) {
            if (unlock.isPurchased) {
                if (unlock.vehicleId == vehicleId || unlock.vehicleId == -1) {
                    if (unlock.upgrade != null) {
                        SetConfigUpgradeByAssetName(unlock.upgrade.assetName, config);
                    }
                }
            }
        }
    }

    public void SetConfigUpgradeByAssetName(string assetName, CarConfig config) {
        if (assetName != null && vehicleUpgradeMapping.ContainsKey(assetName)) {
            Action<CarConfig> carAction = vehicleUpgradeMapping[assetName];
            if (carAction != null) {
                carAction(config);
            }
        }
    }

    public void SetWeaponUpgradeByAssetName(string assetName, RacerPlayerGameData data) {
        if (assetName != null && playerUpgradeMapping.ContainsKey(assetName)) {
            Action<RacerPlayerGameData> playerAction = playerUpgradeMapping[assetName];
            if (playerAction != null) {
                playerAction(data);
            }
        }
    }

    void SetupCarConfig(CarConfig config, Vehicle v) {
        var id = v.id;
        config.id = id;
        config.VehicleType = upgrades[id].assetName;
        config.PaintColorPrimary = v.colorPrimary;
        config.PaintColorSecondary = v.colorSecondary;
        config.StripeIndex = v.stripe;
        config.StripeColor = v.colorStripe;
        config.DecalIndex = v.decal;
        config.DecalColor = v.colorDecal;
        config.PaintFinishIndex = v.paintFinish;
        UpdateCarConfigUpgrades(config);
    }

    public void SetupPlayerGameData(CarConfig vehicleConfig) {
        var playerGO = GameObject.Find("RacerPlayer");

        if (playerGO) {
            RacerPlayerGameData gameData = playerGO.GetComponent<RacerPlayerGameData>();
            foreach (UnlockedUpgrade unlock in unlockedUpgrades) {
                if (unlock.isPurchased) {
                    if (unlock.vehicleId == -1 || unlock.vehicleId == vehicleConfig.id) {
                        if (unlock.upgrade != null && unlock.upgrade.assetName != null && playerUpgradeMapping.ContainsKey(unlock.upgrade.assetName)) {
                            Action<RacerPlayerGameData> action = playerUpgradeMapping[unlock.upgrade.assetName];
                            if (action != null) {
                                action(gameData);
                            }
                        }
                    }
                }
            }
        }
    }

    public void SetupPlayerExtras() {
        var playerGO = GameObject.Find("RacerPlayer");

        if (playerGO) {
            RacerPlayerGameData gameData = playerGO.GetComponent<RacerPlayerGameData>();
            foreach (UnlockedUpgrade unlock in unlockedUpgrades) {
                if (unlock.isPurchased && unlock.vehicleId == -1) {
                    if (unlock.upgrade != null && unlock.upgrade.assetName != null && playerUpgradeMapping.ContainsKey(unlock.upgrade.assetName)) {
                        Action<RacerPlayerGameData> action = playerUpgradeMapping[unlock.upgrade.assetName];
                        if (action != null) {
                            action(gameData);
                        }
                    }
                }
            }
        }
    }

#if OOB_SOCKET_MESSAGING // also declared in Assets/ZooLaunch (the PubNub messaging, which the game uses)
    IEnumerator SetupPlayerMessaging(string userId = null, string accessToken = null) {
        if (userId != null && accessToken != null) {
            OOB.messageSocket.Setup(userId, accessToken);
            OOB.messageSocket.SetupSocket(null, null, 0);
            yield break;
        }

        string oobmsg_host;
        if (OOB.environment == OOB.Environment.PROD) {
            oobmsg_host = "messaging.example";
            
        }
        else {
            oobmsg_host = "messaging-dev.example:7001";
            Status.message("Using DEV oobmsg_host");
        }


        oobmsgUrl = "https://" + oobmsg_host + "/?user=" +
            PrimaryUserId + "&token=";

        WWWForm msgform = new WWWForm();
        msgform.AddField("grant_type", "client_credentials");
        msgform.AddField("client_id", OOB.CLIENT_ID);
        msgform.AddField("client_secret", OOB.CLIENT_SECRET);
        msgform.AddField("scope", "problemdetailsvisible;");
        msgform.AddField("oobname", fullname);
        string authpath = "https://" + oobmsg_host + "/connect/token";

        WWW www_msg = new WWW(authpath, msgform.data, msgform.headers);
        if (!string.IsNullOrEmpty(www_msg.error)) {
            HandleNetworkError(www_msg.error);
            yield break;
        }

        yield return www_msg;
        if (!string.IsNullOrEmpty(www_msg.error)) {
            HandleNetworkError(www_msg.error);
            yield break;
        }

        string json = www_msg.text;

        Dictionary<string, object> msg_data = (Dictionary<string, object>)Json.Deserialize(json);
        string token = (string)msg_data["access_token"];

        oobmsgUrl += WWW.EscapeURL(token);
        if (OOB.environment != OOB.Environment.PROD) Debug.Log("oobmsgUrl set for user " + PrimaryUserId);

        OOB.messageSocket.Setup(PrimaryUserId, token);
        // wait and try again if the socket isn't set up yet
        while (!OOB.messageSocket.SetupSocket(null, null, 0)) {
            yield return new WaitForSeconds(0.5f);
        }
    }
#endif

    public RacerPlayer LoadPlayerVehicle() {
        RacerPlayer result = null;

        if (currentPlayer.currentVehicle < 0) {
            Debug.LogError("LoadPlayerVehicle: Aborted, currentPlayer currentVehicle is not valid!");
            return null;
        }

        print("LoadPlayerVehicle: Looking for vehicle id " + 
              currentPlayer.currentVehicle + " in player's vehicles");
 		foreach (CarConfig carConfig in playerVehicles) {
            if (carConfig.id == currentPlayer.currentVehicle) {

                print("LoadPlayerVehicle: Found vehicle id " + 
                      currentPlayer.currentVehicle);

                var rm = RacerManager.GetInstance();
			 	if (rm.racerPlayer != null) {
                    result = rm.racerPlayer;
                    result.VehicleInstance.setConfig(carConfig);
			 	}
				else {
					var racerGO = rm.CreateRacerPlayer(carConfig);
                    result = racerGO.GetComponent<RacerPlayer>();
				}

                if (SinglePlayer.instance == null ||
                    !SinglePlayer.instance.challengeMode) {

                    SetupPlayerGameData(carConfig);
                }
				break;
			}
		}

        if (result == null) {
            Debug.LogError("LoadPlayerVehicle: Failed, did not find a matching car config for currentVehicle id" + 
                           currentPlayer.currentVehicle + "?");
        }

        return result;
	}
			
	public List<Upgrade> GetUpgradesByType(eUpgradeType type) {
		List<Upgrade> upgradeList = new List<Upgrade>();
		if (upgrades != null) {
			foreach (Upgrade u in upgrades.Values) {
				if (u.type == type) {
					upgradeList.Add (u);
				}
			}
		}
		return upgradeList;
	}

	public List<Upgrade> GetUpgradesByVehicleID(int vehicleID) {
		List<Upgrade> upgradeList = new List<Upgrade>();
		if (upgrades != null) {
			foreach (Upgrade u in upgrades.Values) {
				if (u.vehicleId == vehicleID) {
					upgradeList.Add (u);
				}
			}
		}
		return upgradeList;
	}

	public List<Upgrade> GetUpgradesByAssetName(string name) {
        List<Upgrade> upgradeList = null;

		foreach (Upgrade upgrade in upgrades.Values) {
			if (upgrade.assetName != null && 
                upgrade.assetName.Equals(name, StringComparison.OrdinalIgnoreCase)) {

                if (upgradeList == null) {
                    upgradeList = new List<Upgrade>(3);
                }
                upgradeList.Add(upgrade);
			}
		}
        return upgradeList;
	}

	public Upgrade GetUpgradeByAssetName(string name) {
		foreach (Upgrade upgrade in upgrades.Values) {
			if (upgrade.assetName != null && 
                upgrade.assetName.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                return upgrade;
			}
		}
        return null;
	}

	public List<Upgrade> GetUpgradesByPrerequisite(int prerequisiteId) {
		List<Upgrade> upgradeList = new List<Upgrade>();

		foreach (Upgrade u in upgrades.Values) {
			if (u.prerequisiteId == prerequisiteId) {
				upgradeList.Add (u);
			}
		}		

		return upgradeList;
	}

	public UnlockedUpgrade FindInUnlockedUpgrades(Upgrade upgrade) {
		return unlockedUpgrades.Find (unlockedUpgrade => unlockedUpgrade.upgrade == upgrade);
	}

	public UnlockedUpgrade FindInUnlockedUpgrades(int upgradeId) {
		return unlockedUpgrades.Find (unlockedUpgrade => unlockedUpgrade.upgrade != null && unlockedUpgrade.upgrade.id == upgradeId);
	}

	public UnlockedUpgrade FindInUnlockedUpgradesByAssetName(string assetName) {
	    var versionsOfUpgrade = GetUpgradesByAssetName(assetName);
        if (versionsOfUpgrade == null) {
            return null;
        }

        foreach (Upgrade upgrade in versionsOfUpgrade) {
            var u = upgrade;
            var unlockedUpgrade = unlockedUpgrades.Find(unlockedU => unlockedU.upgrade != null && unlockedU.upgrade.id == u.id);
            if (unlockedUpgrade != null) {
                return unlockedUpgrade;
            }
        }
        return null;
	}

	public RentalUpgrade FindRentalUpgradeByAssetName(string assetName) {
		RentalUpgrade ru;
		if (rentalUpgrades.TryGetValue (assetName, out ru)) {
			return ru;
		}
		return null;
	}

	public void PurchaseUpgrade(Upgrade upgrade, bool cashUpgrade) {
		RequestPurchaseUpgrade (upgrade, cashUpgrade);

		/* Deal with rentals */
		Upgrade upgradeBase = upgrade;
		if (upgrade.lifespan != 0 && upgrade.prerequisiteId >= 0) {
			upgradeBase = upgrades[upgrade.prerequisiteId];
		}
				
		UnlockedUpgrade unlockedUpgrade = unlockedUpgrades.Find (u => upgradeBase.id == u.id && upgradeBase.vehicleId == u.vehicleId);
		if (unlockedUpgrade == null) {
			unlockedUpgrade = AddUnlockUpgrade(upgradeBase);
		}
		if (unlockedUpgrade != null) {
			unlockedUpgrade.isPurchased = true;

			/* Deal with rentals */
			if (upgrade.type == eUpgradeType.RENTAL) {
				if (upgrade.lifespan < 0) {
					unlockedUpgrade.expirationRaceCount = 
						(unlockedUpgrade.expirationRaceCount > 0) ? unlockedUpgrade.expirationRaceCount - upgrade.lifespan : -upgrade.lifespan;
				}
				else if (upgrade.lifespan > 0) {
					unlockedUpgrade.expiresIn = upgrade.lifespan * 60 + (int)Time.realtimeSinceStartup; 
				}

				foreach (RentalUpgrade ru in rentalUpgrades.Values) {
					Upgrade u = ru.offers.Find(uu => uu.id == upgrade.id);
					if (u != null) {
						ru.AddPurchasedOffer(u, unlockedUpgrade);
					}
				}
			}

			if (upgrade.type == eUpgradeType.VEHICLE) {
				CarConfig carConfig = new CarConfig();
				Vehicle vehicle = new Vehicle();
                vehicle.id = upgrade.id;

                var id = vehicle.id;

                var colorPrimary     = 106755;
                var colorSecondary   = 105984;
                var colorStripes     = 106763;
                var colorDecals      = 106763;
                var stripeIndex      = 0;
                var decalIndex       = 0;
                var paintFinish      = 0;

                if (id < 8) {
                    colorPrimary     = garsavelUICarSelect.vehicleColors[id];
                    colorSecondary   = garsavelUICarSelect.vehicleColorSecondary[id];
                    colorStripes     = garsavelUICarSelect.vehicleColorStripes[id];
                    colorDecals      = garsavelUICarSelect.vehicleColorDecals[id];
                    stripeIndex      = garsavelUICarSelect.vehicleColorStripeIndex[id];
                    decalIndex       = garsavelUICarSelect.vehicleColorDecalIndex[id];
                    paintFinish      = garsavelUICarSelect.vehiclePaintFinishes[id];
                }

                vehicle.colorPrimary     = colorPrimary;
                vehicle.colorSecondary   = colorSecondary;
                vehicle.colorStripe      = colorStripes;
                vehicle.colorDecal       = colorDecals;
                vehicle.paintFinish      = paintFinish;
                vehicle.stripe           = stripeIndex;
                vehicle.decal            = decalIndex;

                SetupCarConfig(carConfig, vehicle);

                playerVehicles.Add(carConfig);
                currentPlayer.currentVehicle = upgrade.id;
            }

            Analytics.UpgradePurchase (upgrade);

            if (cashUpgrade && upgrade.hardCashCost > 0) {
                currentPlayer.cash -= upgrade.hardCashCost;
            }
            else {
                currentPlayer.coins -= upgrade.purchaseCost;
            }

            savegame.dirty = true;

            var onDataChangedStruct = new OnPlayerDataChangedParams();
            onDataChangedStruct.upgradesChanged = true;
            onDataChangedStruct.vehicleDataChanged = (upgrade.type == eUpgradeType.VEHICLE);
            onDataChangedStruct.playerPersonalDataChanged = true;
            OOB.BroadcastAll("onPlayerDataChanged", onDataChangedStruct);
        }
    }

    public UnlockedUpgrade UnlockUpgrade(Upgrade upgrade) {
        RequestUnlockUpgrade(upgrade);

        UnlockedUpgrade unlockedUpgrade = AddUnlockUpgrade(upgrade);
        currentPlayer.xp -= upgrade.unlockCost;
        savegame.dirty = true;

        var onDataChangedStruct = new OnPlayerDataChangedParams();
        onDataChangedStruct.upgradesChanged = true;
        onDataChangedStruct.playerPersonalDataChanged = true;
        OOB.BroadcastAll("onPlayerDataChanged", onDataChangedStruct);
        return unlockedUpgrade;
    }

    public UnlockedUpgrade AddUnlockUpgrade(Upgrade upgrade, bool purchased = true) {
        var searchId = upgrade.id;
        if (unlockedUpgrades.Find(u => searchId == u.id && 
                                  upgrade.vehicleId == u.vehicleId) != null) {
            return null;
        }
        UnlockedUpgrade unlockedUpgrade = new UnlockedUpgrade();
        unlockedUpgrade.id = upgrade.id;
        unlockedUpgrade.vehicleId = upgrade.vehicleId;
        unlockedUpgrade.upgrade = upgrade;
        unlockedUpgrade.isPurchased = purchased;
        unlockedUpgrades.Add(unlockedUpgrade);
        savegame.dirty = true;

        return unlockedUpgrade;
    }
}
