/*
 * Redeems promotion codes against the game server and grants the rewards it returns, and also
 * credits crystals for store purchases by SKU. SendPromotionRequest first requires a player id
 * that is not self-generated, otherwise offering to log in and retrying after login; it then
 * encrypts the claim, starts one web request and hooks Update into the per-frame signal. Update
 * polls that request; on timeout, connection error, or an empty, unparseable, error-bearing or
 * undecryptable reply it shows a numbered failure message and calls the fail callback. Otherwise
 * it decrypts the reward list and dispatches each entry to the grant helpers. Static fields carry
 * the pending request, deadline, callbacks and message-box flag between calls, so only one claim
 * can be in flight.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using GalriVo.Text;
using GalriVo.Utility;
using GalriVo.UIFramework;
using GalriVo.DoctorWho.Config;


namespace GalriVo {

	public class Promotion {

		/// <summary>
		/// Minimum crystals in one purchase that also unlocks the fan area when GiveCrystals is
		/// called with unlockFanArea set; a pack of 6 qualifies, a pack of 1 does not.
		/// </summary>
		const int UnlockFanAreaCrystalCount = 5;

		/// <summary>
		/// The pending claim request; non-null means a claim is in flight, and SendPromotionRequest
		/// ignores new codes until Update disposes it and sets it back to null.
		/// </summary>
		static WWW wwwPromotionRequest = null;
		/// <summary>
		/// Time.time deadline for the pending request; a value of zero or below disables the
		/// timeout check in Update.
		/// </summary>
		static float RequestTimeOut = -1f;

		/// <summary>
		/// Replaced by a freshly generated IV on every request before encryption.
		/// </summary>
		static byte[] iv = new byte[8]{0x35, 0x37, 0x41, 0x36, 0x51, 0x33, 0x45, 0x53};
		static readonly byte[] pk = new byte[8] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

		/// <summary>
		/// Crystal counts per Android SKU, used by PerformPromotion only when the SKU is absent
		/// from the loaded config product list.
		/// </summary>
		public static readonly Dictionary<string, int> defaultSku = new Dictionary<string, int>() 
		{
			{ "android_dwlegacy_crystalpack_100", 1 },
			{ "android_dwlegacy_crystalpack_200", 6 },
			{ "android_dwlegacy_crystalpack_300", 13 },
			{ "android_dwlegacy_crystalpack_400", 27 },
			{ "android_dwlegacy_crystalpack_500", 70 },
			{ "android_dwlegacy_crystalpack_600", 170 }
		};

		public delegate void OnSuccess();
		public delegate void OnFail();

		/// <summary>
		/// Callbacks stored per request and invoked at most once by Update; each is cleared after
		/// it runs.
		/// </summary>
		static OnSuccess onSuccessDelegate;
		static OnFail onFailDelegate;
		/// <summary>
		/// When false, Update fails without message boxes, still logging and calling the callbacks.
		/// </summary>
		static bool shouldDisplayMessageBoxes = false;

		static SimpleDownloader.handleComplete ama;
		static NotificationManager.Notification.Action amb;

		// http://docs.unity3d.com/Documentation/ScriptReference/WWW.html

		public static void SendPromotionRequest(string code, bool showMessageBoxes, OnSuccess successDelegate=null, OnFail failDelegate=null) {

			// A missing login, no player id, or a self-generated id all stop the claim here; the
			// code only proceeds with a player id that is not self-generated.
			if(UserData.Instance.data.loginData == null || !UserData.Instance.data.loginData.HasPlayerId() || UserData.Instance.data.loginData.HasSelfGeneratedId()) {

				var msgBox = new UIMessageBox(Localization.GetString("id_msgbox_ask_to_go_online"), UIMessageBox.ShowButton.YesNo);

				msgBox.SetOnYES(delegate(UIObject obj) {

					UIWaitingMessageBox.instance.Open(string.Empty);

					LoginManager.Instance.PerformLogin(
						() => {
							UIWaitingMessageBox.instance.Close();
							// After a successful login the claim is retried with the same
							// arguments, which rechecks the login state.
							SendPromotionRequest(code, showMessageBoxes, successDelegate, failDelegate);
						},
						() => {
							UIWaitingMessageBox.instance.Close();

							var logoutErrorMsg = Localization.GetString("id_msgbox_could_not_go_online");

							var lastErrorString = LoginManager.Instance.GetLastErrorString();
							if (!string.IsNullOrEmpty(lastErrorString)) {
								logoutErrorMsg += "\nCode:" + lastErrorString;
							}

							new UIMessageBox(logoutErrorMsg, UIMessageBox.ShowButton.Ok).Start(false, false);
						});
				});

				// The session unlock and return below run right after the box opens, whatever the
				// player answers; the claim itself only continues through the YES login path.
				msgBox.Start(true, true);

				DebugUtils.Log("No player id is found!");

				Sessions.UnlockSession(
					FB.UserId, 
					delegate (WWW wwwUnlock) {
						Debug.Log ("Session unlocked...");
					});

				return;
			}

			// A second call while a request is pending does nothing, and its callbacks and
			// message-box flag are dropped.
			if(wwwPromotionRequest == null) {
				// Send the code to the server

				Dictionary<string, string> request_data = new Dictionary<string, string>();

				request_data.Add("PlayerID", UserData.Instance.data.loginData.PlayerId);
				request_data.Add("Code", code);
				request_data.Add("Platform", AppInformation.ClientPlatform);

				string request_json = Json.Serialize(request_data);

				// The JSON of PlayerID, Code and Platform is encrypted with a new IV; IV and
				// ciphertext go out Base64-encoded and URL-escaped as d1 and d2, and the reply
				// uses the same d1/d2 layout.
				iv = EncryptUtil.generateIV();
				string final_iv_str = Convert.ToBase64String(iv);
				string final_json = Convert.ToBase64String(EncryptUtil.encrypt(request_json, pk, iv));

				wwwPromotionRequest = new WWW(AppInformation.SERVICE_SERVER_IP + "/Claim?d1=" + WWW.EscapeURL(final_iv_str) + "&d2=" + WWW.EscapeURL(final_json));

				// Update gives up 15 seconds of game time after sending.
				RequestTimeOut = Time.time + 15f;

				UIWaitingMessageBox.instance.Open(string.Empty);
				// Update is subscribed per request and unsubscribes itself on every terminal path,
				// so it only runs while a claim is pending.
				Futile.instance.SignalUpdate += Update;

				onSuccessDelegate = successDelegate;
				onFailDelegate = failDelegate;

				shouldDisplayMessageBoxes = showMessageBoxes;
			}
		}

		/// <summary>
		/// Polled each frame while subscribed. Every failure path below disposes the request, nulls
		/// it and calls onFailDelegate; the codes 0001 to 0008 in the messages identify which stage
		/// failed.
		/// </summary>
		public static void Update() {
			
			if(wwwPromotionRequest != null) {

				// Check for time outs:
				if(RequestTimeOut > 0f && Time.time >= RequestTimeOut) {
					
					// Timeout is checked before isDone, so a reply finishing after the deadline is
					// discarded.
					Futile.instance.SignalUpdate -= Update;
					UIWaitingMessageBox.instance.Close();
					
					if(shouldDisplayMessageBoxes) {
						
						new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0001)"), UIMessageBox.ShowButton.Ok)
							.Start(false, false);
						
						SeedSoundManager.PlaySound("42");
					}
					
					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;
					RequestTimeOut = -1f;
					
					if(onFailDelegate != null) {
						
						onFailDelegate();
						onFailDelegate = null;
					}
					
					return;
				}

				if(!wwwPromotionRequest.isDone) {
					return;
				}

				// We're done waiting for the response:

				Futile.instance.SignalUpdate -= Update;

				UIWaitingMessageBox.instance.Close();

				// Check for connection error:
				if(!string.IsNullOrEmpty(wwwPromotionRequest.error)) { 
					if(shouldDisplayMessageBoxes) {
						new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0002)"), UIMessageBox.ShowButton.Ok).Start(false, false);
					}

					Debug.Log("Promotion request falied: "+wwwPromotionRequest.error);
					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;

					if(onFailDelegate != null) {

						onFailDelegate();
						onFailDelegate = null;
					}

					return;
				}

				// Got return from server...

				DebugUtils.Log("Decrypt json promotion: "+wwwPromotionRequest.text);

				if(string.IsNullOrEmpty(wwwPromotionRequest.text)) {

					if(shouldDisplayMessageBoxes) {

						new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0003)"), UIMessageBox.ShowButton.Ok).Start(false, false);

						SeedSoundManager.PlaySound("42");
					}

					DebugUtils.Log("Promotion return empty.");

					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;

					if(onFailDelegate != null) {

						onFailDelegate();
						onFailDelegate = null;
					}

					return;
				}

				// The outer reply is a flat string map; a null result means it did not parse as
				// one.
				Dictionary<string, string> respond_data = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(wwwPromotionRequest.text);

				if(respond_data == null) {
					if(shouldDisplayMessageBoxes) {
						new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0006)"), UIMessageBox.ShowButton.Ok).Start(false, false);
					}

					DebugUtils.Log("Promotion return parse fail");

					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;

					if(onFailDelegate != null) {

						onFailDelegate();
						onFailDelegate = null;
					}

					return;
				}


				// A non-empty error field ends the claim; 10005, 10006 and 10007 map to the
				// already-claimed, invalid-code and invalid-device messages, and any other value
				// to code 0004.
				if((respond_data.ContainsKey("error")) && (!string.IsNullOrEmpty(respond_data["error"]))) {
					if(shouldDisplayMessageBoxes) {

						if(respond_data["error"].CompareTo("10005") == 0) {

							new UIMessageBox(Localization.GetString("id_promotion_code_already_claimed"), UIMessageBox.ShowButton.Ok).Start(false, false);

							SeedSoundManager.PlaySound("42");

						} else if(respond_data["error"].CompareTo("10006") == 0) {

							new UIMessageBox(Localization.GetString("id_promotion_code_is_invalid"), UIMessageBox.ShowButton.Ok).Start(false, false);

							SeedSoundManager.PlaySound("42");

						} else if(respond_data["error"].CompareTo("10007") == 0) {

							new UIMessageBox(Localization.GetString("id_promotion_code_invalid_device"), UIMessageBox.ShowButton.Ok).Start(false, false);

							SeedSoundManager.PlaySound("42");

						} else {
							new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0004)"), UIMessageBox.ShowButton.Ok).Start(false, false);

							SeedSoundManager.PlaySound("42");
						}


					}

					DebugUtils.Log("Promotion request failed from server: " + respond_data["error"]);

					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;

					if(onFailDelegate != null) {

						onFailDelegate();
						onFailDelegate = null;
					}

					return;
				}

				// Without both d1 (the IV) and d2 (the ciphertext) there is nothing to decrypt.
				if(!respond_data.ContainsKey("d1") || !respond_data.ContainsKey("d2")) { 
					if(shouldDisplayMessageBoxes) {
						new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0005)"), UIMessageBox.ShowButton.Ok).Start(false, false);

						SeedSoundManager.PlaySound("42");
					}

					DebugUtils.Log("Promotion parse error.");

					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;

					if(onFailDelegate != null) {

						onFailDelegate();
						onFailDelegate = null;
					}

					return;
				}

				byte[] iv_bytes = Convert.FromBase64String(respond_data["d1"]);

				// Decrypts with the IV the server sent back, not the one generated for the
				// request.
				string final_json = EncryptUtil.decrypt(Convert.FromBase64String(respond_data["d2"]), pk, iv_bytes);
				if(string.IsNullOrEmpty(final_json)) {
					if(shouldDisplayMessageBoxes) {
						new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0007)"), UIMessageBox.ShowButton.Ok).Start(false, false);
					}

					DebugUtils.Log("d2 is null or empty.");

					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;

					if(onFailDelegate != null) {

						onFailDelegate();
						onFailDelegate = null;
					}

					return;
				}

				DebugUtils.Log("Process json promotion: " + final_json);

				PromotionItem[] reward_items;

				// Deserialization exceptions are folded into the null case, so a malformed reward
				// list reports code 0008 instead of throwing out of Update.
				try {
					reward_items = JsonFx.Json.JsonReader.Deserialize<PromotionItem[]>(final_json);
				} catch (Exception) {
					reward_items = null;
				}

				if(reward_items == null) {
					if(shouldDisplayMessageBoxes) {
						new UIMessageBox(string.Format(Localization.GetString("id_promotion_could_not_claim_code"),"(0008)"), UIMessageBox.ShowButton.Ok).Start(false, false);
					}

					DebugUtils.Log("Promotion return wrong format.");

					wwwPromotionRequest.Dispose();
					wwwPromotionRequest = null;

					if(onFailDelegate != null) {

						onFailDelegate();
						onFailDelegate = null;
					}

					return;
				}

				// Set once any grant changes user data; the |= keeps it true after a later grant
				// returns false, and a single Save runs after the loop.
				bool should_save = false;

				// Grant helpers queue their texts in MessageData between this reset and
				// ShowMessageBox, so those rewards appear together; crystal grants use the
				// notification queue instead.
				MessageData.ResetMessageData();

				foreach(PromotionItem item in reward_items) {

					// Entries with no Type, and Type values matching no branch, are skipped.
					if(string.IsNullOrEmpty(item.Type))
						continue;

					if(item.Type.CompareTo("Level") == 0) {

						// Split the id:
						if(!string.IsNullOrEmpty(item.Id)) {

							// A Level id is season,level,sublevel; for example A,,3,2 splits to A,
							// 3, 2 because empty entries are removed, then unlocks level 3
							// sublevel 2 in season A. Any other piece count is logged and skipped.
							var pieces = item.Id.Split(new string[1] {","}, StringSplitOptions.RemoveEmptyEntries);

							if(pieces.Length != 3) {
								DebugUtils.Log("Error splitting promotion item level:" + item.Id);
								continue;
							}

							int level = int.Parse(pieces[1]);
							int sublevel = int.Parse(pieces[2]);

							UnlockLevel(pieces[0], level, sublevel);
							should_save = true;
						}

					} else if(item.Type.CompareTo("Character") == 0) {

						if(!string.IsNullOrEmpty(item.Id)) {
							uint character_id = uint.Parse(item.Id);
							should_save |= GiveCharacter(character_id);
						}

					} else if(item.Type.CompareTo("Outfit") == 0) {

						if(!string.IsNullOrEmpty(item.Id)) {
							uint outfit_id = uint.Parse(item.Id);
							should_save |= GiveSuit(outfit_id);
						}

					} else if(item.Type.CompareTo("TimeFragment") == 0) {

						if(!string.IsNullOrEmpty(item.Id)) {
							// TimeFragment and TimeCrystal grants need a positive Qty; zero or
							// negative quantities grant nothing.
							uint fragments_id = uint.Parse(item.Id);

							// Make sure the quantity value is not 0
							if(item.Qty > 0) {
								should_save |= GiveFragments(fragments_id, item.Qty);
							}

						}

					} else if(item.Type.CompareTo("TimeCrystal") == 0) {

						// Make sure the quantity value is not 0
						if(item.Qty > 0) {
							// Called without unlockFanArea, so promotion crystals do not unlock
							// the fan area here; the UnlockFanArea item type does that.
							should_save |= GiveCrystals(item.Qty);

							// Log the crystals given out from the promotion.
							LogData.LogCrystal(new LogData.CrystalLogData() { Type = "PROMOTION", Price = item.Qty });
						}

					} else if(item.Type.CompareTo("UnlockFanArea") == 0) {

						if(UserData.Instance.data.IsFanAreaLocked) {

							// have Flurry log this
							FlurryBindings.LogEventParams("UnlockFanArea", "Promotion,Type");

							should_save |= UnlockFanArea();
						}

					} else if(item.Type.CompareTo("TeamSlots") == 0) {
						
						if(item.Qty > 0) {
							// Slots are added and saving is forced regardless of what ExpandSlots
							// does with the count.
							UserData.Instance.data.team_data.ExpandSlots(item.Qty, true);
							should_save = true;
						}

					} else if(item.Type.CompareTo("PaidPack") == 0) {
						// Id is used as the SKU; this is the only Id-based branch that does not
						// check the Id for empty first.
						should_save |= UnlockPaidPack(item.Id);
					}

				}

				MessageData.ShowMessageBox();

				wwwPromotionRequest.Dispose();
				wwwPromotionRequest = null;

				if(should_save) {
					// Saved once for the whole reward list.
					UserData.Instance.Save(true);
				}
				
				if(onSuccessDelegate != null) {

					onSuccessDelegate();
					onSuccessDelegate = null;
				}
			}

		}


		// The skuId only works for crystal packs, level packs are queried from server.
		public static void PerformPromotion(string skuId) {

			// Credits a completed store purchase: the SKU is looked up in the config product list
			// first, then in defaultSku. For example android_dwlegacy_crystalpack_200 missing from
			// config still grants 6 crystals and logs CreditError-001, while an unknown SKU only
			// logs CreditError-002 and grants nothing. Both granting paths add to crystalPurchased
			// and let the purchase unlock the fan area.
			DebugUtils.Log("Promotion: "+skuId);

			var config = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);

			foreach(ConfigContent.Product product in config.product_list) {
				if(string.Compare(skuId, product.android_product_id) == 0) {

					UserData.Instance.data.crystalPurchased += product.crystal;
					GiveCrystals(product.crystal, true);

					FlurryBindings.LogEventParams("InAppPurchase", skuId + ",Sku");

					// Log the crystals given out from the promotion.
					LogData.LogCrystal(new LogData.CrystalLogData() { Type = "STORE(Android)", Price = product.crystal });

					return;
				}
			}

			if(defaultSku.ContainsKey(skuId)) {

				// Content file failed to load, maybe not downloaded yet?
				FlurryBindings.LogError("CreditError-001", skuId);
				LogData.LogMessageKVP("CreditError-001", skuId, false);

				UserData.Instance.data.crystalPurchased += defaultSku[skuId];

				GiveCrystals(defaultSku[skuId], true);

				// Log the crystals given out from the promotion.
				LogData.LogCrystal(new LogData.CrystalLogData() { Type = "STORE(Android)", Price = defaultSku[skuId] });

				return;
			}

			// Don't know what purchase this is...
			FlurryBindings.LogError("CreditError-002", skuId);
			LogData.LogMessageKVP("CreditError-002", skuId, false);
		}

		/// <summary>
		/// Adds crystals as bag item 45u and queues a notification; quantity 1 uses the singular
		/// text, anything else the formatted plural. Always returns true.
		/// </summary>
		static bool GiveCrystals(int quantity, bool unlockFanArea=false) {

			// Give the crystals to the user
			UserData.Instance.data.bag_data.AddItem(45u, quantity);

			string message;

			if(quantity == 1)
				message = Localization.GetString("id_promotion_receive_one_crystal");
			else
				message = string.Format(Localization.GetString("id_promotion_receive_more_crystals"), quantity.ToString());

			// Runs when the notification action fires and reads the bag at that moment: it starts
			// the crystal tutorial when TutorialCrystal is false and the player holds at least 4
			// of item 45u.
			NotificationManager.Notification.Action show_crystal_box = () => {
				// Tutorial crystal is happen

				ItemData temp_item = UserData.Instance.data.bag_data.GetItemByID( 45u );
				if( UserData.Instance.data.TutorialCrystal == false && temp_item != null
				    && temp_item.count >= 4) {
					UserData.Instance.CrystalTutorialIsHappen(
						Localization.GetString(TutorialCrystal.ENOUGH_CRYSTAL_1),
						Localization.GetString(TutorialCrystal.ENOUGH_CRYSTAL_2));
				}
			};

			// See if we should unlock the fan area:

			bool unlock_fan_area = false;
			if(unlockFanArea) {

				if(UserData.Instance.data.IsFanAreaLocked && quantity >= UnlockFanAreaCrystalCount) {
					unlock_fan_area = UnlockFanArea();
				}	
			}
								
			if(unlock_fan_area) {

				// have Flurry log this
				FlurryBindings.LogEventParams("UnlockFanArea", "Purchase,Type");

				// Chains notifications: the crystal message first, then the fan-area
				// congratulations, then the tutorial check.
				NotificationManager.Instance.QueueNotification(message, () => {
					NotificationManager.Instance.QueueNotification(Localization.GetString("id_promotion_congrats_unlock_fan_area"), show_crystal_box);
				});

			} else {
				NotificationManager.Instance.QueueNotification(message, show_crystal_box);
			}

			return true;
		}

		/// <summary>
		/// Adds fragments under the given id and names them from the unit content; if no content is
		/// found, the message uses an empty name. Always returns true.
		/// </summary>
		static bool GiveFragments(uint id, int quantity) {

			// Give the fragments to the user
			UserData.Instance.data.bag_data.AddItem(id, quantity);

			// We need to find the name of this character in the bag explorer content file...
			var name = string.Empty;

			var unit_content = ContentManager.instance.getUnitInfo(id);
			if(unit_content != null) {
				name = unit_content.name;
			}

			var message = string.Format(Localization.GetString("id_promotion_receive_time_fragments"), name);

			MessageData.AddMessageData(id.ToString(), message);

			return true;
		}

		/// <summary>
		/// Queues and loads the unit content before adding the unit to the bag; the result is
		/// AddNewUnit's, and only a success is logged.
		/// </summary>
		static bool GiveCharacter(uint id) {

			// Load and give character
			ContentManager.instance.addLoadFile(id, ContentType.Unit, true);
			ContentManager.instance.load(false, true);
			var success = UserData.Instance.data.bag_data.AddNewUnit(id, true, true);
			if (success)
			{
				LogData.LogCharacterGot(id, "Promotion", 0);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same flow as GiveCharacter, for suits, with AddNewSuit's second argument false.
		/// </summary>
		static bool GiveSuit(uint id) {

			ContentManager.instance.addLoadFile(id, ContentType.Suit, true);
			ContentManager.instance.load(false, true);

			var success = UserData.Instance.data.bag_data.AddNewSuit(id, false, true);

			if (success)
			{
				LogData.LogSuitGot(id, "Promotion", 0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Progress per season is a two-element array of level and sublevel that only moves
		/// forward: with stored 3,5, a grant of 3,2 changes nothing, while 4,1 overwrites it to
		/// 4,1. The array is edited in place inside the dictionary, and an unknown season is added
		/// with the granted values.
		/// </summary>
		static void UnlockLevel(string season, int level, int sublevel) {

			// Check for season
			if(UserData.Instance.data.levelProgressData.HasSeason(season)) {
				int[] progress_value = UserData.Instance.data.levelProgressData.progress[season];

				if(level > progress_value[0] || (level == progress_value[0] && sublevel > progress_value[1])) {
					progress_value[0] = level;
					progress_value[1] = sublevel;
				}
			} else {
				// Create new season
				int[] progress_value = new int[2] { level, sublevel };
				UserData.Instance.data.levelProgressData.progress.Add(season, progress_value);
			}

		}

		/// <summary>
		/// Returns false when the area is already unlocked, so repeated unlock grants add no
		/// message and ask for no save.
		/// </summary>
		static bool UnlockFanArea() {

			if(UserData.Instance.data.IsFanAreaLocked) {
				UserData.Instance.data.IsFanAreaLocked = false;

				var message = Localization.GetString("id_promotion_unlock_fan_area");

				MessageData.AddMessageData(LevelProgress.FAN_LEVELS, message);

				return true;
			}

			return false;
		}
	
		/// <summary>
		/// Returns what UserData.UnlockPaidLevelPack reports, but adds a message in either case,
		/// keyed by the pack title when it has one and by the SKU otherwise.
		/// </summary>
		public static bool UnlockPaidPack(string sku) {

			var new_paid_level = UserData.UnlockPaidLevelPack(sku);

			// Get the level pack title
			var paid_level_data = IAPLevelKeyData.GetPaidLevelPackData(sku);
			if(paid_level_data != null && !string.IsNullOrEmpty(paid_level_data.title)) {
				// Got the title, generate message
				var message = string.Format(Localization.GetString("id_promotion_receive_paid_pack"), paid_level_data.title);

				MessageData.AddMessageData(paid_level_data.title, message);

			} else {
				// Can't get the title, give old out message
				var message = Localization.GetString("id_promotion_receive_paid_pack_no_title");

				MessageData.AddMessageData(sku, message);
			}

			return new_paid_level;
		}

		/// <summary>
		/// Shape of each reward entry in the decrypted JSON array; Qty is read only by the
		/// TimeFragment, TimeCrystal and TeamSlots branches.
		/// </summary>
		public class PromotionItem {
			public string Type;
			public string Id;
			public int Qty;
		}
	

	}
}
