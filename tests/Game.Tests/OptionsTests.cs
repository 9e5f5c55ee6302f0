using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalriVo;
using GalriVo.UIFramework;
using UnityEngine;
using Xunit;

// The options of the main frame (OptionsMenu and its OptionContainView pages), the on-screen keyboard of the promo
// code, and the rating box, as the player uses them, signed in or (offline) on a phone without network.
public class OptionsTests
{
	/// <summary>
	/// The first wait covers a start of the game. Options skips it because MainFrame already
	/// waited.
	/// </summary>
	static readonly string[] ToOptions = { "wait 3", "tap 15 480", "wait 1", "tap 120 380", "wait 2" };

	// A player past the tutorials at the options: their first page, the app info; offline, it tries to go online and
	// says it couldn't (closed here).
	static GameRun Options(bool offline = false)
	{
		GameRun run = MainFrameTests.MainFrame(7, null, offline);
		run.Do(ToOptions.Skip(1).ToArray());
		if (offline)
		{
			// Opening the options offline brings up a box saying it couldn't go online. 320 360
			// closes it.
			Assert.Contains("text=\"Could not go online.", run.Screen());
			run.Do("tap 320 360", "wait 1");
		}
		return run;
	}

	// What the commands print on standard output (the stand-in's Application.OpenURL prints there).
	static string Printed(GameRun run, params string[] commands)
	{
		// Console.Out is swapped only for these commands. The finally puts it back even if a
		// command throws, so later output isn't captured.
		TextWriter output = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			run.Do(commands);
		}
		finally
		{
			Console.SetOut(output);
		}
		return printed.ToString();
	}

	// The keyboard (UI/Keyboard/DefaultKeyboardLayout): a tap on the key of each character.
	static readonly string[] Rows = { "1234567890", "QWERTYUIOP", "ASDFGHJKL", "ZXCVBNM" };
	static readonly int[] RowX = { 41, 41, 72, 134 };
	static readonly int[] RowY = { 400, 330, 260, 190 };
	const string More = "tap 100 120", Tab = "tap 320 120", Del = "tap 540 120";

	static string[] Type(string text)
	{
		return text.Select(c =>
		{
			// FindIndex returns -1 for a character on no row, such as '-', and RowX[-1] then
			// throws.
			int row = Array.FindIndex(Rows, r => r.IndexOf(char.ToUpper(c)) >= 0);
			// Keys are 62 apart, from the row's first key. For example, 'E' is index 2 on row 1:
			// 41 + 124 = 165, y 330. 'c' taps the C key, 134 + 124 = 258, y 190. Whether it types
			// c or C depends on the keyboard's current letters, which More switches.
			return "tap " + (RowX[row] + 62 * Rows[row].IndexOf(char.ToUpper(c))) + " " + RowY[row];
		}).ToArray();
	}

	[Fact]
	public void SettingsChangeVolumesSwitchesAndGemSkinWhichSoundManagerHearsAndTheNextStartShows()
	{
		using GameRun run = Options();
		// These taps change the music and sound-effect volumes, the two switches and the gem skin.
		run.Do("tap 560 840", "wait 1", "tap 590 740", "tap 230 660", "tap 550 560", "tap 550 470", "tap 580 270", "wait 1");
		Assert.Equal(0.8f, SeedSoundManager.GlobalMusicVolume, 3);
		Assert.Equal(0.8f, SeedSoundManager.MusicVolume, 3);
		Assert.Equal(0.6f, SeedSoundManager.GlobalSfxVolume, 3);
		Assert.Contains("sound 21 (T53N21/dwsoundmusic.mp3) plays at 0.60", run.Log.ToString());
		Assert.False(UserData.Instance.data.gameSettings.CutInAnimation);
		Assert.False(UserData.Instance.data.gameSettings.ActiveOTB);
		Assert.Contains("text=\"Bright\"", run.Screen());

		// Back to the news: the page saves what changed.
		run.Do("tap 100 50", "wait 1");
		Assert.Contains("NewsMenu", run.Screen());
		// Quitting writes the save that the next process reads.
		run.Do("quit");

		// A new start of the app, on the same save.
		string[] screens = PlayerProcess.Screens(run.DataPath, GameRun.SignIn, ToOptions, new[] { "tap 560 840", "wait 1", "screen" });
		string settings = screens[1];
		Assert.Contains("text=\"Bright\"", settings);
		// The sliders' sprites and the switches, as the saved settings draw them at the next
		// start.
		Assert.Equal(new[] { "08", "09", "06", "07", "08", "09" }, Regex.Matches(settings, "UISprite \"blank(\\d\\d)\"").Select(m => m.Groups[1].Value));
		Assert.Matches("UISprite \"off_bg\" \\[490,530 120x60\\]\\s+FSprite element=animation_button_green", settings);
		Assert.Matches("UISprite \"off_bg\" \\[490,440 120x60\\]\\s+FSprite element=animation_button_green", settings);
	}

	[Fact]
	public void SupportLinksAndTheDrawersLegalOpenTheirAddresses()
	{
		using GameRun run = Options();
		// Five support rows, then the drawer's legal entry at 120 40, make six addresses opened.
		string printed = Printed(run, "tap 400 840", "wait 1", "tap 320 740", "tap 320 640", "tap 320 540", "tap 320 440", "tap 320 340",
			"tap 15 480", "wait 1", "tap 120 40", "wait 1");
		string[] opened = Regex.Matches(printed, "OpenURL (\\S+)").Select(m => m.Groups[1].Value).ToArray();
		Assert.Equal(6, opened.Length);
		Assert.Equal("https://social.example/gamepage", opened[0]);
		Assert.StartsWith("mailto:support@studio.example?subject=android_Ver_", opened[1]);
		// "%3A+" is ": " as form-encoded in the mail's body.
		Assert.Contains("PlayerId%3A+" + UserData.Instance.data.loginData.PlayerId, opened[1]);
		Assert.Equal(new[] { "https://policy.example/terms", "https://help.studio.example/", "https://microblog.example/gameaccount",
			"https://www.licensor.example/home/mobile-apps/" }, opened.Skip(2));
	}

	[Fact]
	public void PromoCodeTypedOnTheKeyboardIsRefusedIncompleteThenSentOnceOnline()
	{
		using GameRun run = Options(true);
		run.Do("tap 240 840", "wait 1");
		// The keyboard comes only when a box is tapped.
		Assert.DoesNotContain("UIKeyboard", run.Screen());

		// A tap on the first box brings the keyboard; Del takes a letter back, "..." switches to the other letters.
		run.Do("tap 95 640", "wait 0.2");
		Assert.Contains("UIKeyboard", run.Screen());
		run.Do(Type("ABX"));
		run.Do(Del, More);
		run.Do(Type("c"));
		run.Do(More);
		run.Do(Type("D"));
		// 320 540 sends the code. A code missing boxes is refused before anything is sent.
		run.Do("wait 0.2", "tap 320 540", "wait 0.5");
		string screen = run.Screen();
		Assert.Contains("FLabel text=\"ABcD\"", screen);
		Assert.Contains("text=\"Enter the whole code.\"", screen);

		// Tab goes to the next box.
		run.Do("tap 320 360", "wait 0.5", Tab);
		run.Do(Type("EFGH"));
		run.Do(Tab);
		run.Do(Type("1234"));
		run.Do(Tab);
		run.Do(Type("WXYZ"));
		run.Do("wait 0.2", "tap 320 540", "wait 0.5");
		screen = run.Screen();
		Assert.Equal(new[] { "ABcD", "EFGH", "1234", "WXYZ" }, Regex.Matches(screen, "FLabel text=\"(\\w*)\"").Select(m => m.Groups[1].Value));
		Assert.DoesNotContain("UIKeyboard", screen);

		// Offline, under its own id, the player is asked to go online first, which fails.
		Assert.Contains("text=\"Go online now?\\n\"", screen);
		// 190 360 is Yes.
		run.Do("tap 190 360", "wait 1");
		Assert.Contains("text=\"Could not go online.", run.Screen());
		run.Do("tap 320 360", "wait 0.5", "quit");

		// Back with network, the player signs in and gets an id of the server's; the service server gives a code's items
		// once, and knows no other code.
		using GameRun online = new GameRun(run.DataPath);
		online.Do(GameRun.SignIn);
		online.Do(ToOptions);
		// Signed in, the player now has an id from the server rather than one made on the device.
		Assert.False(UserData.Instance.data.loginData.HasSelfGeneratedId());
		online.Do("tap 240 840", "wait 1", "tap 95 640", "wait 0.2");
		// Four boxes of "0000" make the code the service server answers with 5 crystals, once.
		online.Do(Type("0000"));
		for (int box = 1; box < 4; box++)
			online.Do(new[] { Tab }.Concat(Type("0000")).ToArray());
		online.Do("wait 0.2", "tap 320 540", "wait 1");
		Assert.Contains("text=\"You received 5 crystals!\\n\"", online.Screen());
		// The bag had no crystals before, so the count is exactly 5.
		Assert.Equal(5, UserData.Instance.data.bag_data.GetItemByID(45).count);
		// OK, and the two boxes of the crystals' tutorial.
		online.Do("tap 320 360", "wait 0.5", "tap 320 360", "wait 0.5", "tap 320 360", "wait 0.5", "tap 320 540", "wait 1");
		Assert.Contains("This code has been claimed", online.Screen());

		// The fourth box is cleared with four Dels and retyped, which makes a code the server
		// doesn't know.
		online.Do("tap 320 360", "wait 0.5", "tap 395 640", "wait 0.2", Del, Del, Del, Del);
		online.Do(Type("WXYZ"));
		online.Do("wait 0.2", "tap 320 540", "wait 1");
		Assert.Contains("text=\"This code is not valid.\"", online.Screen());
		// A refused code adds nothing to the bag.
		Assert.Equal(5, UserData.Instance.data.bag_data.GetItemByID(45).count);
	}

	// Signed in, the page shows the cloud save, the sign-out, the achievements and the restore. The cloud save keeps the
	// save in the player's Google Play Games account, and a device that lost its save gets it back at the next start.
	[Fact]
	public void SignedInTheCloudSaveKeepsTheSaveAndTheNextStartRestoresItOnceTheDeviceLostIt()
	{
		// A new player wins the tutorial battle (its victory reports the achievements' progress), goes through its results,
		// skips the guide and opens the options.
		using TutorialBattle level = new TutorialBattle();
		GameRun run = level.Run;
		level.Win();
		// These taps go through the battle's results and skip the guide.
		run.Do("wait 10", "tap 320 50", "wait 2", "tap 320 50", "wait 2", "tap 430 520", "wait 2");
		run.Do(ToOptions.Skip(1).ToArray());
		string screen = run.Screen();
		Assert.Contains("\"sync\"", screen);
		Assert.Contains("\"google_signout\"", screen);
		Assert.Contains("\"achievement\"", screen);
		Assert.Contains("\"restore_purchased_level\"", screen);
		Assert.DoesNotContain("\"google_signin\"", screen);

		// What the won level reported (Victorystate) went to Google Play Games, whose page lists it.
		Assert.Contains("  Matches 1", Printed(run, "tap 470 300", "wait 0.5"));

		// The store finds nothing of the player's to restore: nothing is said.
		run.Do("tap 320 480", "wait 1");
		Assert.DoesNotContain("MessageBox", run.Screen());

		// Sign-out (Yes) brings the sign-in back; sign-in (Yes) the rest.
		run.Do("tap 320 390", "wait 0.5", "tap 190 360", "wait 1");
		Assert.Contains("\"google_signin\"", run.Screen());
		Assert.DoesNotContain("\"sync\"", run.Screen());
		run.Do("tap 320 390", "wait 0.5", "tap 190 360", "wait 1");
		Assert.Contains("text=\"Signed in.\"", run.Screen());
		run.Do("tap 320 360", "wait 0.5");

		// The cloud save: a notice, then the save goes to the cloud and is read back.
		run.Do("tap 170 300", "wait 0.5", "tap 320 360", "wait 1");
		Assert.Contains("text=\"Sync complete.\\n\"", run.Screen());
		string player = UserData.Instance.data.loginData.PlayerId;

		// The developer menu's Delete DWDATA; the next start loads the cloud's save.
		run.Do("tap 320 360", "wait 0.5", "tap 100 50", "wait 1", "tap 15 480", "wait 1", "hold 120 150 4.5", "wait 1");
		run.Do("tap 165 360", "wait 0.5", "tap 190 360", "wait 0.5", "quit");
		// The device's own save is gone, so only the cloud has it.
		Assert.False(PlayerPrefs.HasKey("DWDATA"));
		using GameRun back = new GameRun(run.DataPath);
		bool loading = false;
		// The loading text shows only for a moment, so the screen is polled every 0.034 s, up to
		// 240 times (about 8 s), instead of after a fixed wait that could miss it.
		for (int frame = 0; frame < 240 && !loading; frame++)
		{
			back.Do("wait 0.034");
			loading = back.Screen().Contains("text=\"Loading Cloud Data");
		}
		Assert.True(loading);
		back.Do("wait 3", "tap 320 300", "wait 3");
		Assert.IsType<MainFrameScene>(SceneManager.instance.currentScene);
		// The same player id after the local save was deleted shows the save came back from the
		// cloud.
		Assert.Equal(player, UserData.Instance.data.loginData.PlayerId);
		Assert.Equal(7, UserData.Instance.data.UITutorialState);
	}

	[Fact]
	public void AppInfoShowsThePlayerIdTheSecretAfterAskingAndTheCredits()
	{
		using GameRun run = Options(true);
		string screen = run.Screen();
		Assert.Contains("text=\"" + UserData.Instance.data.loginData.PlayerId + "\"", screen);
		Assert.Contains("text=\"Not Authenticated\"", screen);
		// The getplayerid button is not on this page.
		Assert.DoesNotContain("\"getplayerid\"", screen);

		// The secret key is shown only after the player says Yes.
		run.Do("tap 170 570", "wait 0.5");
		Assert.Contains("text=\"Show your secret key?\"", run.Screen());
		run.Do("tap 190 360", "wait 0.5");
		screen = run.Screen();
		Assert.Contains("UINotificationBox", screen);
		Assert.Contains("text=\"Secret key: " + UserData.Instance.data.loginData.SecretKey + "\\n\"", screen);

		run.Do("tap 320 360", "wait 0.5", "tap 470 570", "wait 1");
		Assert.Contains("CreditsMenu", run.Screen());
		run.Do("tap 100 50", "wait 1");
		Assert.Contains("OptionsMenu", run.Screen());
		run.Do("tap 320 360", "wait 0.5");
	}

	// Without network, Google sign-in fails: the page offers only the sign-in; the sync, the achievements and the
	// sign-out it shows to a signed-in player are called here as their buttons would.
	[Fact]
	public void GoogleSignInSyncAndAchievementsSayNotSignedIn()
	{
		using GameRun run = Options(true);
		string screen = run.Screen();
		Assert.Contains("\"google_signin\"", screen);
		Assert.DoesNotContain("\"google_signout\"", screen);
		Assert.DoesNotContain("\"sync\"", screen);
		Assert.DoesNotContain("\"achievement\"", screen);

		run.Do("tap 320 390", "wait 0.5");
		Assert.Contains("text=\"Sign in?\"", run.Screen());
		run.Do("tap 190 360", "wait 1");
		Assert.Contains("text=\"Sign-in failed. Try again", run.Screen());
		run.Do("tap 450 360", "wait 0.5");

		OptionContainView view = (OptionContainView)UIEventBinder.GetRegisteredInstanceByName("OptionContainView");
		// Offline these buttons aren't shown, so their handlers are called directly with no
		// sender.
		view.ChooseSync(null);
		run.Do("wait 0.5");
		Assert.Contains("text=\"Sign in to keep your daily", run.Screen());
		run.Do("tap 320 360", "wait 0.5");
		Assert.Contains("text=\"The cloud save could not be\\nreached.", run.Screen());
		run.Do("tap 450 360", "wait 0.5");

		view.ChooseAchievement(null);
		run.Do("wait 0.5");
		Assert.Contains("text=\"You are not signed in to\\nGoogle Play Games.\"", run.Screen());
		run.Do("tap 320 360", "wait 0.5");

		view.GoogleSignOutPressed(null);
		run.Do("wait 0.5", "tap 190 360", "wait 0.5");
		// Yes on the sign-out box stores the "don't ask again" flag.
		Assert.Equal(1, PlayerPrefs.GetInt("google_pgp_dont_ask_again"));
		Assert.DoesNotContain("MessageBox", run.Screen());
	}

	// The result screen's Confirm asks through AppRateBox.ShowRateDialog, at most once a day.
	[Fact]
	public void RateBoxLaterAsksAgainNextDayRateNowOpensTheStoreNoNeverAgain()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		AppRateBox.ShowRateDialog();
		Assert.Contains("text=\"Enjoying the game? Rate it!\"", run.Screen());
		// 320 360 is Later.
		run.Do("tap 320 360", "wait 0.5");
		Assert.DoesNotContain("AppRateBox", run.Screen());
		// Later was picked today, so the box is not asked again until a day has passed.
		AppRateBox.ShowRateDialog();
		Assert.DoesNotContain("AppRateBox", run.Screen());

		// 86400 s is one day. Moving the last time shown back by a day makes the box due again.
		UserData.Instance.data.LastShowRateTime -= 86400;
		AppRateBox.ShowRateDialog();
		Assert.Contains("AppRateBox", run.Screen());
		// Rate now (120 360) opens the store's address and stops the box from asking again.
		Assert.Contains("OpenURL http://localhost/store", Printed(run, "tap 120 360", "wait 0.5"));
		Assert.False(UserData.Instance.data.ShowRateMessage);
		UserData.Instance.data.LastShowRateTime -= 86400;
		AppRateBox.ShowRateDialog();
		Assert.DoesNotContain("AppRateBox", run.Screen());

		// Another player's first question: No.
		UserData.Instance.data.ShowRateMessage = true;
		UserData.Instance.data.LastShowRateTime -= 86400;
		AppRateBox.ShowRateDialog();
		// 520 360 is No, which also stops the box for good.
		run.Do("tap 520 360", "wait 0.5");
		Assert.False(UserData.Instance.data.ShowRateMessage);
		UserData.Instance.data.LastShowRateTime -= 86400;
		AppRateBox.ShowRateDialog();
		Assert.DoesNotContain("AppRateBox", run.Screen());
	}
}
