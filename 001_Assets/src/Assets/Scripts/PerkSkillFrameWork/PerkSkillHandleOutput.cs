/*
 * Merges the outputs of several perk skills that share one command into one combined result. Each
 * public method is tagged with a distinct integer from 1 to 30 through
 * PerkSkillHandleOutputCommandMethodAttribute, and all share one signature: a list of
 * CommandOutput and a CommandInput. Most build a fresh result object, cast every list entry to
 * that command's concrete output type and add up its fields. A few (ids 7, 8, 9) also rebase the
 * sum on an original value, compare it with the input and clamp it. The class keeps no state, so
 * the methods can be called in any order and on a shared instance.
 */
using UnityEngine;
using System.Collections.Generic;


namespace GalriVo.PerkSkillFrameWork
{
	public class PerkSkillHandleOutput
	{
		/// <summary>
		/// Holds nothing to set up; every handler works only on its arguments.
		/// </summary>
		public PerkSkillHandleOutput()
		{
		
		}

		/// <summary>
		/// Entries are pooled by their type field. Heal and hp entries add their value field, while
		/// atk entries add their percentage field instead. Entries of any other type add nothing
		/// because the switch has no default. Each cast throws InvalidCastException if an entry is
		/// not an ADD_BASE_ATTR_OPT, and this holds for every handler below. A null list throws at
		/// the foreach.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(1)]
		public CommandOutput HandleAddBaseAttrOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.ADD_BASE_ATTR_OPT addAttrOpt = new Output.ADD_BASE_ATTR_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				switch (((Output.ADD_BASE_ATTR_OPT)baseOutput).type)
				{
					case Output.ADD_BASE_ATTR_OPT.AttrType.heal:
						addAttrOpt.playeraddheal += ((Output.ADD_BASE_ATTR_OPT)baseOutput).value;
						break;
					case Output.ADD_BASE_ATTR_OPT.AttrType.hp:
						addAttrOpt.playeraddhp += ((Output.ADD_BASE_ATTR_OPT)baseOutput).value;
						break;
					case Output.ADD_BASE_ATTR_OPT.AttrType.atk:
						addAttrOpt.atkpercentage += ((Output.ADD_BASE_ATTR_OPT)baseOutput).percentage;
						break;
				}
			}
			return addAttrOpt;
		}

		/// <summary>
		/// Sums damage across all entries. An empty list returns the new object with its starting
		/// damage. Ids 2, 3, 5, 10 to 19, 21, 23 to 26, 28 and 30 follow this same sum-one-field
		/// pattern and ignore input.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(2)]
		public CommandOutput HandleColorDamageOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.COLOR_DAMAGE_OPT output = new Output.COLOR_DAMAGE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.damage += ((Output.COLOR_DAMAGE_OPT)baseOutput).damage;
			}
			return output;
		}

		[PerkSkillHandleOutputCommandMethodAttribute(3)]
		public CommandOutput HandleColorHurtDamageOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.COLOR_HURT_DAMAGE_OPT output = new Output.COLOR_HURT_DAMAGE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.hutrdamage += ((Output.COLOR_HURT_DAMAGE_OPT)baseOutput).hutrdamage;
			}
			return output;
		}


		/// <summary>
		/// Resistance percentages add without any cap here, so three entries of 30 give 90 and more
		/// can pass 100.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(5)]
		public CommandOutput HandlePoisonResistanceOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.POISON_RESISTANCE_OPT output = new Output.POISON_RESISTANCE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.percentage += ((Output.POISON_RESISTANCE_OPT)baseOutput).percentage;
			}
			return output;
		}

		/// <summary>
		/// Both TimeBombDamage and totalpercentage are summed independently in the same pass.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(6)]
		public CommandOutput HandleTimeBombResistancceOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.TIME_BOMB_RESISTANCE_OPT output = new Output.TIME_BOMB_RESISTANCE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.TimeBombDamage += ((Output.TIME_BOMB_RESISTANCE_OPT)baseOutput).TimeBombDamage;
				output.totalpercentage += ((Output.TIME_BOMB_RESISTANCE_OPT)baseOutput).totalpercentage;
			}
			return output;
		}



		/// <summary>
		/// The per-entry stunnedturn values are treated as deltas. Only the first entry's
		/// originallyStunnedturn is added as the base, so the base is expected to be the same on
		/// every entry.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(7)]
		public CommandOutput HandleStunnedResistancceOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.STUNNED_RESISTANCE_OPT output = new Output.STUNNED_RESISTANCE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.stunnedturn += ((Output.STUNNED_RESISTANCE_OPT)baseOutput).stunnedturn;
			}
			// With no entries the turn count falls back to the input's value, so input must be a
			// STUNNED_RESISTANCE_IPT even when the list is empty.
			if (outputs.Count > 0)
			{
				output.stunnedturn = ((Output.STUNNED_RESISTANCE_OPT)outputs[0]).originallyStunnedturn + output.stunnedturn;
			}
			else
			{
				output.stunnedturn = ((Input.STUNNED_RESISTANCE_IPT)input).stunnedturn;
			}
			// The resist flag is tested before clamping, against the unclamped result. For
			// example, an input of 3 with a base of 3 and deltas of -1 and -2 gives 0. That is
			// below 3, so the flag is set, and then the count is raised to 1.
			if (output.stunnedturn < ((Input.STUNNED_RESISTANCE_IPT)input).stunnedturn)
			{
				output.isShowResist = true;
			}
			// A stun always lasts at least one turn, whatever the resistance adds up to.
			if (output.stunnedturn < 1)
			{
				output.stunnedturn = 1;
			}
			return output;
		}



		/// <summary>
		/// Works like the stun handler: per-entry LockTurn deltas are added to the first entry's
		/// originallyLockTurn, or the input's LockTurn is used when the list is empty.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(8)]
		public CommandOutput HandleTurnLockGemResistancceOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.TURN_LOCK_GEM_RESISTANCE_OPT output = new Output.TURN_LOCK_GEM_RESISTANCE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.LockTurn += ((Output.TURN_LOCK_GEM_RESISTANCE_OPT)baseOutput).LockTurn;
			}
			if (outputs.Count > 0)
			{
				output.LockTurn = ((Output.TURN_LOCK_GEM_RESISTANCE_OPT)outputs[0]).originallyLockTurn + output.LockTurn;
			}
			else
			{
				output.LockTurn = ((Input.TURN_LOCK_GEM_RESISTANCE_IPT)input).LockTurn;
			}
			// The flag is raised only when resistance cut the lock below the input's turns. Equal
			// or longer locks leave it unset.
			if (output.LockTurn < ((Input.TURN_LOCK_GEM_RESISTANCE_IPT)input).LockTurn)
			{
				output.isShowResistance = true;
			}
			// Unlike the stun handler, the floor here is 0, so resistance can remove the lock
			// entirely.
			if (output.LockTurn < 0)
			{
				output.LockTurn = 0;
			}
			return output;
		}


		/// <summary>
		/// LockCount entries are summed as deltas on top of the first entry's originallyLockCount.
		/// TotalGemCount is also taken from that first entry.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(9)]
		public CommandOutput HandleCountLockGemResistancceOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.COUNT_LOCK_GEM_RESISTANCE_OPT output = new Output.COUNT_LOCK_GEM_RESISTANCE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.LockCount += ((Output.COUNT_LOCK_GEM_RESISTANCE_OPT)baseOutput).LockCount;
			}
			if (outputs.Count > 0)
			{
				output.TotalGemCount = ((Output.COUNT_LOCK_GEM_RESISTANCE_OPT)outputs[0]).TotalGemCount;
				output.LockCount = ((Output.COUNT_LOCK_GEM_RESISTANCE_OPT)outputs[0]).originallyLockCount + output.LockCount;
			}
			else
			{
				output.TotalGemCount = ((Input.COUNT_LOCK_GEM_RESISTANCE_IPT)input).TotalGemCount;
				output.LockCount = ((Input.COUNT_LOCK_GEM_RESISTANCE_IPT)input).LockCount;
			}
			// This is checked before either clamp, so a count that later gets raised to 1 still
			// shows resistance if it fell below the input.
			if (output.LockCount < ((Input.COUNT_LOCK_GEM_RESISTANCE_IPT)input).LockCount)
			{
				output.isShowResistance = true;
			}
			// The result is clamped into 1..TotalGemCount. For example, TotalGemCount 5 with a
			// base of 4 and a delta of +3 gives 7, which is cut to 5.
			if (output.LockCount < 1)
			{
				output.LockCount = 1;
			}
			// The upper clamp runs last, so if TotalGemCount is 0 or negative it wins over the
			// floor of 1 and the count ends at TotalGemCount.
			if (output.LockCount > output.TotalGemCount)
			{
				output.LockCount = output.TotalGemCount;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(10)]
		public CommandOutput HandleCountColor2ColorDamageOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.COLOR_2_COLOR_DAMAGE_OPT output = new Output.COLOR_2_COLOR_DAMAGE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.magnification += ((Output.COLOR_2_COLOR_DAMAGE_OPT)baseOutput).magnification;
			}
			return output;
		}


		/// <summary>
		/// Cooldown additions from every entry are summed. Ids 12, 13 and 14 also sum a single
		/// addCombo field, each on its own output type.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(11)]
		public CommandOutput HandleAddDoctorSkillCDOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.ADD_DOCTOR_SKILL_CD_OPT output = new Output.ADD_DOCTOR_SKILL_CD_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.ADD_SkillCD += ((Output.ADD_DOCTOR_SKILL_CD_OPT)baseOutput).ADD_SkillCD;

			}
			return output;
		}



		[PerkSkillHandleOutputCommandMethodAttribute(12)]
		public CommandOutput HandleComboToDoctorSkillCDOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.COMBO_TO_ADD_DOCTOR_CD_OPT output = new Output.COMBO_TO_ADD_DOCTOR_CD_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addCombo += ((Output.COMBO_TO_ADD_DOCTOR_CD_OPT)baseOutput).addCombo;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(13)]
		public CommandOutput HandleEnemyDieToAddDoctorCDOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT output = new Output.ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addCombo += ((Output.ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT)baseOutput).addCombo;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(14)]
		public CommandOutput HandleHurtToAddDoctorCdOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.HURT_TO_ADD_DOCTOR_CD_OPT output = new Output.HURT_TO_ADD_DOCTOR_CD_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addCombo += ((Output.HURT_TO_ADD_DOCTOR_CD_OPT)baseOutput).addCombo;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(15)]
		public CommandOutput HandleDefencePenetrationOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.DEFENCE_PENETRATION_OPT output = new Output.DEFENCE_PENETRATION_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addDefence += ((Output.DEFENCE_PENETRATION_OPT)baseOutput).addDefence;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(16)]
		public CommandOutput HandleStoreSkillToStrongOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.STORE_SKILL_TO_STRONG_COMMAND_OPT output = new Output.STORE_SKILL_TO_STRONG_COMMAND_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.value += ((Output.STORE_SKILL_TO_STRONG_COMMAND_OPT)baseOutput).value;
			}
			return output;
		}



		[PerkSkillHandleOutputCommandMethodAttribute(17)]
		public CommandOutput HandleAutoHealHpOrLessOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.AUTO_HEAL_HP_OR_LESS_OPT output = new Output.AUTO_HEAL_HP_OR_LESS_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addHP += ((Output.AUTO_HEAL_HP_OR_LESS_OPT)baseOutput).addHP;
			}
			return output;
		}



		[PerkSkillHandleOutputCommandMethodAttribute(18)]
		public CommandOutput HandleAddDamageHpOrLessOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.ADD_DAMAGE_HP_OR_LESS_OPT output = new Output.ADD_DAMAGE_HP_OR_LESS_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addDAmage += ((Output.ADD_DAMAGE_HP_OR_LESS_OPT)baseOutput).addDAmage;
			}
			return output;
		}




		[PerkSkillHandleOutputCommandMethodAttribute(19)]
		public CommandOutput HandleHurtHpOrLessOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.HURT_HP_OR_LESS_OPT output = new Output.HURT_HP_OR_LESS_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.hurtValue += ((Output.HURT_HP_OR_LESS_OPT)baseOutput).hurtValue;
			}
			return output;
		}




		/// <summary>
		/// Percentages are grouped per color in the result's totalPercentage dictionary. The loop
		/// adds into that dictionary without creating it, so the new object must already hold one.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(20)]
		public CommandOutput HandleWaveStrongOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.WAVE_STRONG_OPT output = new Output.WAVE_STRONG_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				Output.WAVE_STRONG_OPT wo = (Output.WAVE_STRONG_OPT)baseOutput;
				// Entries whose color is 0 are skipped and never get a dictionary key.
				if (wo.colortodamage.color == 0)
				{
					continue;
				}
				// A repeated color adds to its existing entry and a new color gets its first
				// entry. For example, (2,10), (2,5) and (3,7) give {2:15, 3:7}.
				if (output.totalPercentage.ContainsKey(wo.colortodamage.color))
				{
					output.totalPercentage[wo.colortodamage.color] += wo.colortodamage.percentage;
				}
				else
				{
					output.totalPercentage.Add(wo.colortodamage.color, wo.colortodamage.percentage);
				}
			}
			return output;
		}




		/// <summary>
		/// Damage and percentage are summed. The label flag is ORed, so it ends true if any one
		/// entry has it set.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(22)]
		public CommandOutput HandleComboStrongOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.COMBO_STRONG_OPT output = new Output.COMBO_STRONG_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.damage += ((Output.COMBO_STRONG_OPT)baseOutput).damage;
				output.totalpercentage += ((Output.COMBO_STRONG_OPT)baseOutput).totalpercentage;
				output.isShowFlabel |= ((Output.COMBO_STRONG_OPT)baseOutput).isShowFlabel;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(23)]
		public CommandOutput HandleAutoHealOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.AUTO_HEAL_OPT output = new Output.AUTO_HEAL_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addhp += ((Output.AUTO_HEAL_OPT)baseOutput).addhp;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(24)]
		public CommandOutput HandleHealInCastSkillOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.HEAL_IN_CAST_SKILL_OPT output = new Output.HEAL_IN_CAST_SKILL_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addhp += ((Output.HEAL_IN_CAST_SKILL_OPT)baseOutput).addhp;
			}
			return output;
		}



		[PerkSkillHandleOutputCommandMethodAttribute(26)]
		public CommandOutput HandleAddTouchTimeOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.ADD_TOUCH_TIME_OPT output = new Output.ADD_TOUCH_TIME_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addTime += ((Output.ADD_TOUCH_TIME_OPT)baseOutput).addTime;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(25)]
		public CommandOutput HandleVampireOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.VAMPIRE_OPT output = new Output.VAMPIRE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addHeal += ((Output.VAMPIRE_OPT)baseOutput).addHeal;
			}
			return output;
		}


		/// <summary>
		/// Damage and percentage are summed, but AccomplishNumber keeps the largest value seen,
		/// starting from the new object's own value.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(27)]
		public CommandOutput HandleMatchGemStongOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.MATCH_GEM_STRONG_OPT output = new Output.MATCH_GEM_STRONG_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.damage += ((Output.MATCH_GEM_STRONG_OPT)baseOutput).damage;
				output.totalpercentage += ((Output.MATCH_GEM_STRONG_OPT)baseOutput).totalpercentage;

				// Taking the maximum rather than a sum means that entries with 3 and 5 yield 5,
				// not 8.
				if (output.AccomplishNumber < ((Output.MATCH_GEM_STRONG_OPT)baseOutput).AccomplishNumber)
				{
					output.AccomplishNumber = ((Output.MATCH_GEM_STRONG_OPT)baseOutput).AccomplishNumber;
				}
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(28)]
		public CommandOutput HandleMatchGemAdditionOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.MATCH_GEM_ADDITIONAL_OPT output = new Output.MATCH_GEM_ADDITIONAL_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addpercentage += ((Output.MATCH_GEM_ADDITIONAL_OPT)baseOutput).addpercentage;
			}
			return output;
		}



		/// <summary>
		/// Damage and percentage are summed. The label is shown only when the total percentage is
		/// positive.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(4)]
		public CommandOutput HandleShapeDamageOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.SHAPE_DAMAGE_OPT output = new Output.SHAPE_DAMAGE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.damage += ((Output.SHAPE_DAMAGE_OPT)baseOutput).damage;
				output.totalpercentage += ((Output.SHAPE_DAMAGE_OPT)baseOutput).totalpercentage;
			}
			// Only sets the flag to true and never clears it. A zero or negative total leaves it
			// at whatever the new object starts with.
			if (output.totalpercentage > 0)
			{
				output.isShowLabel = true;
			}
			return output;
		}


		[PerkSkillHandleOutputCommandMethodAttribute(21)]
		public CommandOutput HandleDropGemStrongRateOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.DROP_GEM_STRONG_RATE_OPT output = new Output.DROP_GEM_STRONG_RATE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addreate += ((Output.DROP_GEM_STRONG_RATE_OPT)baseOutput).addreate;
			}
			return output;
		}


		/// <summary>
		/// Both the flat hp bonus and the percentage are summed independently.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(29)]
		public CommandOutput HandleShapeCureRateOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.SHAPE_CURE_RATE_OPT output = new Output.SHAPE_CURE_RATE_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.addhp += ((Output.SHAPE_CURE_RATE_OPT)baseOutput).addhp;
				output.totalpercentage += ((Output.SHAPE_CURE_RATE_OPT)baseOutput).totalpercentage;
			}
			return output;
		}

		/// <summary>
		/// Only the totoalrate field is merged; any other field on the entries is dropped from the
		/// result.
		/// </summary>
		[PerkSkillHandleOutputCommandMethodAttribute(30)]
		public CommandOutput HandleLEECHOutputs(List<CommandOutput> outputs, CommandInput input)
		{
			Output.LEECH_COMMAND_ID_OPT output = new Output.LEECH_COMMAND_ID_OPT();
			foreach (CommandOutput baseOutput in outputs)
			{
				output.totoalrate += ((Output.LEECH_COMMAND_ID_OPT)baseOutput).totoalrate;
			}
			return output;
		}
	}
}
