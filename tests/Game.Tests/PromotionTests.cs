/*
 * A returning player is moved to the code test scene, and one test sends a fixed code twice, then
 * two typed codes, closing each answer's box with Ok before the next send; Type writes the code
 * and Count reads the bag after each grant.
 */
using GalriVo.UIFramework;
using Xunit;

// Promotion codes sent with Promotion.SendPromotionRequest to the service-server stand-in, from
// PromotionCodeTestScene (reached as RootDebugScene reaches it); the answers the game shows and what a code grants.
public class PromotionTests
{
	static readonly string[] Ok = { "tap 320 360", "wait 1" };
	static readonly string[] SendCode1 = { "tap 320 760", "wait 1" };
	static readonly string[] SendTypedCode = { "tap 320 360", "wait 1" };

	static void Type(string code)
	{
		// Type casts the current scene, so it only works once goScene has switched to
		// PromotionCodeTestScene.
		PromotionCodeTestScene scene = (PromotionCodeTestScene)SceneManager.instance.currentScene;
		UIFrame frame = (UIFrame)scene.GetChildAt(0);
		((UITextbox)frame.GetObjectByPath("enter_promo_code.textbox1")).Text = code;
	}

	static int Count(uint item)
	{
		ItemData data = UserData.Instance.data.bag_data.GetItemByID(item);
		// An item never added has no entry, so it counts as 0 rather than failing.
		return data == null ? 0 : data.count;
	}

	[Fact]
	public void CodesAreClaimedOnceGrantWhatTheServerSaysAndBadCodesAreRefused()
	{
		using GameRun run = StoreTests.Returning(0);
		SceneManager.instance.goScene(new PromotionCodeTestScene());
		// The wait lets the scene switch finish before any tap or Type.
		run.Do("wait 1");

		run.Do(SendCode1);
		Assert.Contains("text=\"You received 5 crystals!\\n\"", run.Screen());
		Assert.Equal(5, Count(45));
		run.Do(Ok);
		run.Do(SendCode1);
		Assert.Contains("This code has been claimed", run.Screen());
		run.Do(Ok);
		// Still 5: the second claim granted nothing.
		Assert.Equal(5, Count(45));

		Type("NOPE-NOPE-NOPE-NOPE");
		run.Do(SendTypedCode);
		Assert.Contains("This code is not valid.", run.Screen());
		run.Do(Ok);

		Assert.True(UserData.Instance.data.IsFanAreaLocked);
		Type("gift-frag-pack-fans");
		run.Do(SendTypedCode);
		Assert.Contains("text=\"You received 10 crystals!\\n\"", run.Screen());
		run.Do(Ok);
		string gifts = run.Screen();
		Assert.Contains("Red Time Fragment!", gifts);
		Assert.Contains("You unlocked Dark Moons!", gifts);
		Assert.Contains("The fan area is unlocked!", gifts);
		run.Do(Ok);
		// 15 is the 5 from the first code plus these 10.
		Assert.Equal(15, Count(45));
		Assert.Equal(3, Count(37));
		Assert.True(IAPLevelKeyData.IsUnlock("Dark Moons"));
		Assert.False(UserData.Instance.data.IsFanAreaLocked);
		Assert.Empty(UIDialog.DialogStack);

		// This tap leaves the test scene for the main frame.
		run.Do("tap 320 100", "wait 1");
		Assert.IsType<MainFrameScene>(SceneManager.instance.currentScene);
	}
}
