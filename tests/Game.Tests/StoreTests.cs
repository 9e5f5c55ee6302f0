using GalriVo.DoctorWho.Config;
using GalriVo.InAppPurchase;
using Xunit;

// The store (InAppPurchaseMenu, from the drawer's Store entry): crystals bought through the billing stand-in, rolls,
// sets; and a paid episode pack on the same billing path. The billing stand-in answers unpaid; only
// GoogleIAB.SetPaidForTest makes it pay.
public class StoreTests
{
	const uint Crystal = 45;

	static readonly string[] ToStore = { "tap 15 480", "wait 1", "tap 120 480", "wait 2" };
	static readonly string[] CrystalsTab = { "tap 510 830", "wait 1" };
	static readonly string[] OkOrYes = { "tap 320 360", "wait 1" };
	// Back to the news page: the store ends and lets go of the billing events.
	static readonly string[] Leave = { "tap 100 50", "wait 1" };

	// A player past the tutorials (the store's crystal tutorial too) with this many crystals, back on the main frame.
	internal static GameRun Returning(int crystals)
	{
		return MainFrameTests.MainFrame(7, data =>
		{
			data.TutorialCrystal = true;
			data.bag_data.AddItem(Crystal, crystals);
		});
	}

	static int Crystals()
	{
		ItemData item = UserData.Instance.data.bag_data.GetItemByID(Crystal);
		return item == null ? 0 : item.count;
	}

	[Fact]
	public void CrystalPageListsTheStoreItemsAnUnpaidPurchaseFailsAPaidOneAddsCrystalsAndIsVerified()
	{
		using GameRun run = Returning(0);
		run.Do(ToStore);
		run.Do(CrystalsTab);
		string page = run.Screen();
		Assert.Contains("text=\"android_dwlegacy_crystalpack_100\"", page);
		Assert.Contains("text=\"170 crystals\"", page);
		Assert.Contains("text=\"US$0.99\"", page);

		run.Do("tap 320 710", "wait 1");
		Assert.Contains("The purchase failed", run.Screen());
		Assert.Equal(0, Crystals());
		run.Do(OkOrYes);

		GoogleIAB.SetPaidForTest(true);
		run.Do("tap 320 200", "wait 1");
		Assert.Equal(70, Crystals());
		Assert.False(UserData.Instance.data.IsFanAreaLocked);
		run.Do(OkOrYes);
		Assert.Contains("You received 70 crystals!", run.Screen());
		Assert.Equal("{}", IAPBindingsAndroid.GetUnverifiedPurchases().Trim());
		Assert.DoesNotContain("Verify failed", run.Log.ToString());
		run.Do(OkOrYes);
		run.Do(OkOrYes);
		run.Do(Leave);
		Assert.Contains("NewsMenu", run.Screen());
	}

	[Fact]
	public void AReceiptTheServerCannotCheckIsKeptAndCheckedAtTheNextVisitToTheCrystalPage()
	{
		using GameRun run = Returning(0);
		string server = AppInformation.SERVICE_SERVER_IP;
		try
		{
			AppInformation.SERVICE_SERVER_IP = "http://unreachable.invalid/service";
			run.Do(ToStore);
			run.Do(CrystalsTab);
			GoogleIAB.SetPaidForTest(true);
			run.Do("tap 320 710", "wait 1");
			Assert.Equal(1, Crystals());
			Assert.Contains("\"unverified_", IAPBindingsAndroid.GetUnverifiedPurchases());
		}
		finally
		{
			AppInformation.SERVICE_SERVER_IP = server;
		}

		run.Do(OkOrYes);
		run.Do(Leave);
		run.Do("tap 15 480", "wait 1", "tap 120 480", "wait 2");
		run.Do(CrystalsTab);
		Assert.Equal("{}", IAPBindingsAndroid.GetUnverifiedPurchases().Trim());
		Assert.Equal(1, Crystals());
		run.Do(Leave);
	}

	static bool Owns(uint unit)
	{
		BagData bag = UserData.Instance.data.bag_data;
		return bag.DoctorUnit.Exists(u => u.id == unit) || bag.CompanionUnit.Exists(u => u.id == unit);
	}

	[Fact]
	public void ARollSpendsTheSeasonsCrystalsAddsTheRolledUnitAndShowsItThenTooFewCrystalsLeadToTheCrystalPage()
	{
		using GameRun run = Returning(7);
		run.Do(ToStore);
		Assert.Contains("text=\"Season 7\"", run.Screen());
		run.Do("tap 320 710", "wait 1");
		Assert.Contains("text=\"Spend 5 crystals?\"", run.Screen());
		run.Do("tap 190 360", "wait 1");
		string result = run.Screen();
		Assert.Contains("UIText \"roll_result_text\"", result);
		Assert.Equal(2, Crystals());
		Assert.True(Owns(16) ^ Owns(30));
		Assert.Contains(Owns(16) ? "The Archivist" : "Jonah Reyes", result);
		// Logged for the service server with the time of day it happened (UTC, on the 24-hour clock).
		string logged = (string)Newtonsoft.Json.Linq.JArray.Parse(GalriVo.LogData.GetUnhandledCharacterData())[0]["GetTime"];
		Assert.InRange(System.DateTime.UtcNow - System.DateTime.ParseExact(logged, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), System.TimeSpan.Zero, System.TimeSpan.FromMinutes(1));

		run.Do("tap 320 50", "wait 1");
		Assert.DoesNotContain("roll_result_text", run.Screen());
		run.Do("tap 320 710", "wait 1");
		Assert.Contains("text=\"Not enough crystals.\"", run.Screen());
		run.Do("tap 190 360", "wait 1");
		Assert.Contains("text=\"170 crystals\"", run.Screen());
		Assert.Equal(2, Crystals());
		run.Do(Leave);
	}

	[Fact]
	public void ASetBoughtWithCrystalsAddsItsUnitAndOutfitAndLeavesTheList()
	{
		using GameRun run = Returning(12);
		run.Do(ToStore);
		run.Do("tap 320 830", "wait 1");
		Assert.Contains("text=\"Starter Set\"", run.Screen());
		run.Do("tap 320 710", "wait 1");
		Assert.Contains("text=\"Spend 8 crystals on Jonah\\nReyes and the Formal Coat?\"", run.Screen());
		run.Do("tap 190 360", "wait 1");
		Assert.Equal(4, Crystals());
		Assert.True(Owns(30));
		Assert.True(UserData.Instance.data.bag_data.UserSuitList.Exists(suit => suit.id == 105));
		string after = run.Screen();
		Assert.Contains("Jonah Reyes has joined you!", after);
		Assert.Contains("text=\"No sets to buy.\"", after);
		run.Do(OkOrYes);
		run.Do(Leave);
	}

	// A paid episode pack (the episodes page's Premium tab) through the Google helper and the billing stand-in: unpaid
	// it stays locked; paid it unlocks; for a save that lost it, the restore the page asks first finds it again.
	[Fact]
	public void APaidPackBoughtFromTheEpisodesIsUnlockedAndRestoredForASaveThatLostIt()
	{
		using GameRun run = Returning(0);
		run.Do("tap 15 480", "wait 1", "tap 120 780", "wait 2", "tap 500 840", "wait 1");
		Assert.Contains("text=\"Dark Moons\"", run.Screen());
		run.Do("tap 320 710", "wait 2");
		Assert.Contains("The purchase failed", run.Screen());
		run.Do(OkOrYes);
		Assert.False(IAPLevelKeyData.IsUnlock("Dark Moons"));

		GoogleIAB.SetPaidForTest(true);
		run.Do("tap 320 710", "wait 2");
		Assert.Contains("The level pack is unlocked.", run.Screen());
		Assert.True(IAPLevelKeyData.IsUnlock("Dark Moons"));
		run.Do(OkOrYes);

		// A save that lost the pack: the episodes page asks the store for what the player owns before it sells.
		UserData.Instance.data.PaidPackList.Clear();
		run.Do("tap 320 710", "wait 2");
		Assert.Contains("You own these levels already", run.Screen());
		Assert.True(IAPLevelKeyData.IsUnlock("Dark Moons"));
		run.Do(OkOrYes);
		Assert.Empty(GalriVo.UIFramework.UIDialog.DialogStack);
	}
}
