using System.IO;
using GalriVo.CharacterFramework;
using Xunit;

public class PerkSkillTests
{
	// A perk of the perk content (here a downloaded PerkConfig, the shipped one has no perks) chosen by the player:
	// its function 2 (colour damage: colour 1, +50%) is put in play at the level's start and the team's turn adds it
	// to the red hit (the guided first move): 11 + 5 on the drone.
	[Fact]
	public void ChosenPerkRaisesItsColoursHit()
	{
		using var level = new TutorialBattle(dataPath =>
		{
			Directory.CreateDirectory(Path.Combine(dataPath, "Data"));
			// The file is written before the level loads, so this PerkConfig is used in place of
			// the shipped one.
			File.WriteAllText(Path.Combine(dataPath, "Data", "T8N1.json"), "{\"id\":1,\"type\":8,\"version\":2,\"name\":\"PerkConfig\","
				+ "\"perk_list\":[{\"perk_id\":1,\"perk_name\":\"Fire\",\"group_list\":[{\"group_id\":1,\"group_name\":\"Red\",\"skill_list\":"
				+ "[{\"skill_id\":3,\"skill_name\":\"Red+\",\"function_list\":[{\"function_id\":2,\"function_name\":\"COLOR_DAMAGE\","
				+ "\"function_parameters\":[\"1\",\"0.5\"]}]}]}]}],\"perk_function_config_list\":[]}");
			// Perk 1, group 1, skill 3: the ids of the JSON above.
			UserData.Instance.data.ChosePerk.ListData.Add(new ChosePerkList.SavePerkData(1, 1, 3));
		}, guide: false);
		level.Pick(level.Drone);
		level.Drag(TutorialBattle.Guided);
		// The drone starts at 40. The red hit's 11 plus half of it, 5, takes 16.
		Assert.Equal(40 - 16, TutorialBattle.Hp(level.Drone));
	}

	// Mira's ability (content heal_me, the Config's skill HealMe, 20) runs through GMTool once it is charged, and
	// charges again.
	[Fact]
	public void CompanionAbilityRunsItsSkillByName()
	{
		using var level = new TutorialBattle();
		// The ability of the team's second character object.
		CharacterAbility ability = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(DWCharacterManager.Instance.characterObjects[1].EID);
		level.Scene.playerHp = 150;
		// Uncharged, Use does nothing. Decrement(4) charges it.
		Assert.False(ability.Use(0));
		ability.Decrement(4);
		Assert.True(ability.Use(0));
		// 150 + 20 from HealMe.
		Assert.Equal(170, level.Scene.playerHp);
		// Once used it has to charge again, so the HP stays at 170.
		Assert.False(ability.Use(0));
		Assert.Equal(170, level.Scene.playerHp);
	}
}
