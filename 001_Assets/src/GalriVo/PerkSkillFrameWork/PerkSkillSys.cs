using System;
using System.Collections.Generic;
using System.Reflection;
using GalriVo.Utility.Tools;

namespace GalriVo.PerkSkillFrameWork
{
	// The perks in play: each is a command id with its parameters. TriggetCommand runs the command method of every perk
	// of the input's command id on the input, and merges their outputs with the handle-output method of that id (so a
	// command no perk has still answers a neutral output).
	public class PerkSkillSys : Singleton<PerkSkillSys>
	{
		public enum PERKSKILL_INDEX
		{
			ADD_BASE_ATTR = (int)CommandIDConfig.ADD_BASE_ATTR_COMMAND_ID,
			STUNNED_RESISTANCE = (int)CommandIDConfig.STUNNED_RESISTANCE_COMMAND_ID
		}

		delegate CommandOutput CommandMethod(CommandInput input);
		delegate CommandOutput HandleOutputMethod(List<CommandOutput> outputs, CommandInput input);

		Dictionary<int, CommandMethod> m_Commands = new Dictionary<int, CommandMethod>();
		Dictionary<int, HandleOutputMethod> m_HandleOutputs = new Dictionary<int, HandleOutputMethod>();
		Dictionary<int, List<List<string>>> m_Perks = new Dictionary<int, List<List<string>>>();

		public PerkSkillSys()
		{
			PerkSkillCommand command = new PerkSkillCommand();
			foreach (MethodInfo method in typeof(PerkSkillCommand).GetMethods())
			{
				foreach (PerkSkillCommandMethodAttribute attr in method.GetCustomAttributes(typeof(PerkSkillCommandMethodAttribute), false))
				{
					m_Commands[attr.ID] = (CommandMethod)Delegate.CreateDelegate(typeof(CommandMethod), command, method);
				}
			}

			PerkSkillHandleOutput handleOutput = new PerkSkillHandleOutput();
			foreach (MethodInfo method in typeof(PerkSkillHandleOutput).GetMethods())
			{
				foreach (PerkSkillHandleOutputCommandMethodAttribute attr in method.GetCustomAttributes(typeof(PerkSkillHandleOutputCommandMethodAttribute), false))
				{
					m_HandleOutputs[attr.ID] = (HandleOutputMethod)Delegate.CreateDelegate(typeof(HandleOutputMethod), handleOutput, method);
				}
			}
		}

		// Puts a perk in play: the command commandID with the perk's parameters.
		public void AddPerkCommand(int commandID, List<string> parameters)
		{
			List<List<string>> perks;
			if (!m_Perks.TryGetValue(commandID, out perks))
			{
				perks = new List<List<string>>();
				m_Perks.Add(commandID, perks);
			}
			perks.Add(parameters);
		}

		public CommandOutput TriggetCommand(CommandInput input)
		{
			List<CommandOutput> outputs = new List<CommandOutput>();
			List<List<string>> perks;
			if (m_Perks.TryGetValue(input.commandID, out perks))
			{
				foreach (List<string> parameters in perks)
				{
					input.parameters = parameters;
					outputs.Add(m_Commands[input.commandID](input));
				}
			}
			return m_HandleOutputs[input.commandID](outputs, input);
		}
	}
}
