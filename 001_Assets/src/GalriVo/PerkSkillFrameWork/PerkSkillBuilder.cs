using GalriVo.Utility.Tools;

namespace GalriVo.PerkSkillFrameWork
{
	// Puts the player's chosen perks in play for a level: every function of each chosen perk skill (perk content) is a
	// command of PerkSkillSys with the function's parameters.
	public class PerkSkillBuilder : Singleton<PerkSkillBuilder>
	{
		public void ParsePerkContent()
		{
			PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
			if (content == null)
			{
				return;
			}

			foreach (ChosePerkList.SavePerkData chosen in UserData.Instance.data.ChosePerk.ListData)
			{
				PerkConfigContent.PerkData perk = content.getPerkByID((uint)chosen.TypeID);
				PerkConfigContent.GroupData group = perk == null ? null : perk.getGroupByID((uint)chosen.GroupID);
				PerkConfigContent.SkillData skill = group == null ? null : group.getSkillByID((uint)chosen.SkillID);
				if (skill == null || skill.function_list == null)
				{
					continue;
				}

				foreach (PerkConfigContent.FunctionData function in skill.function_list)
				{
					Singleton<PerkSkillSys>.Instance.AddPerkCommand((int)function.function_id, function.function_parameters);
				}
			}
		}
	}
}
