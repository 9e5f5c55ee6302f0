/*
 * Carries out a monster attack that hurts the party by a percentage of the player's current HP,
 * and can also be run as a GM command. Run checks the monster and sets it to Attack, then flies a
 * comet from the monster to the centre of the character HP window. When the comet finishes, the
 * monster goes to ReRoll, the camera shakes and every character plays its hurt animation. The
 * damage is worked out at once, without waiting for the comet, and only if the monster has a
 * MonsterAttack component. The base amount passes through several perk-skill commands, whose extra
 * amounts are added to the battle's running damage total.
 */
using UnityEngine;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.PetFramework;
using GalriVo.PerkSkillFrameWork;
using GalriVo.SkillFrameWork;
using GalriVo.Utility.Tools;
using GalriVo.GemFramework;
using GalriVo.Effects;
using GalriVo.Utility;
using GalriVo.Common.Event;
using GalriVo.Common;
using GalriVo.TaskFramework;
using GalriVo.ProtocolFramework;
using GalriVo.PlayerCenterFramework;
using GalriVo.BattleFramework;
using GalriVo.UIFramework;
using GalriVo.UIFramework.Controller;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterRateAttack")]
    public class Skill_MonsterRateAttack : BaseMonsterSkill<Skill_MonsterRateAttack>
    {
        [GmMethod("MonsterRateAttack")]
        public override bool Run(string[] parameters)
        {
            // The usage text names three arguments, but only indices 0 and 1 are read; a fourth
            // argument is checked for further down.
            if (parameters.Length < 2)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterRateAttack <MonsterEID><Percentage><fortest>");
                return false;
            }

            uint monster_EID = GetEID(parameters[0]);
            PathParticleEffect effect = EffectManager.Instance.CreateEffectByName("Comet") as PathParticleEffect;
            MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(monster_EID);
            if( monster == null)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Invalid EId");
                return false;
            }
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.Attack;
            SeedSoundManager.PlaySound("19");

            // The comet starts at the monster's position plus the scene offset, moved 30 units
            // down on y.
            effect.EffectPosition = new Vector2(monster.Position.x + SceneManager.instance.sceneOffsetX, monster.Position.y + SceneManager.instance.sceneOffsetY - 30);
            effect.EffectColor = Color.white;
            uint characterhp_EID = levelscene.CharacterHpEID;
            BaseWnd wnd = DWUIManager.Instance.FindWndInstance(characterhp_EID);
            Rect target_rect = wnd.rect.UnityRect;
            Vector2 position = wnd.node.GetPosition();
            // The comet aims at the centre of the HP window: node position plus scene offset plus
            // half the rect size. For example, a node at (100, 20) with a 200x40 rect and zero
            // offset gives (200, 40).
            effect.AddTargetPosition(new Vector2(position.x + SceneManager.instance.sceneOffsetX + target_rect.width / 2.0f, position.y + SceneManager.instance.sceneOffsetY + target_rect.height / 2.0f));

            effect.EffectDelay = 0;
            effect.PlayEffect();
            // The monster is looked up again on completion, because it may have been removed while
            // the comet was in flight.
            effect.OnComplete += () =>
            {
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) != null)
                {
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
                    levelscene.GMShakeCamera(new string[] { "0.5", "12", "3" });
                    foreach (var ch in DWCharacterManager.Instance.characterObjects)
                    {
                        ch.StartHurt();
                    }
                }
            };
            // Monsters without a MonsterAttack component get only the visuals and sound, and Run
            // still returns true.
            if( DWMonsterManager.Instance.GetEnitybyEID<MonsterAttack>(monster_EID)!=null)
            {
                // float.Parse throws a FormatException if the percentage text is not a number.
                float percentage = float.Parse(parameters[1]);

                // Base damage is the current player HP times the percentage, truncated toward
                // zero. For example, 850 HP at 0.3 gives 255.
                int Num = (int)(levelscene.playerHp * percentage);
                int totalDamage = 0;
                {

                    // Each perk command receives the base Num and returns an extra amount, which
                    // is summed in totalDamage. Num itself is added only when the battle total is
                    // updated.
                    COLOR_HURT_DAMAGE_IPT iptTemp = new COLOR_HURT_DAMAGE_IPT((int)SkillInputType.INPUT_HURTDAMAGE);
                    iptTemp.color = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(monster_EID).type;
                    iptTemp.damage = Num;
                    COLOR_HURT_DAMAGE_OPT optTemp = (COLOR_HURT_DAMAGE_OPT)Singleton<PerkSkillSys>.Instance.TriggetCommand(iptTemp);
                    totalDamage += optTemp.hutrdamage;
                    // Expired characters are counted by their first type. Type values must lie
                    // between 0 and 5, or indexing petDeadTimes throws.
                    int[] petDeadTimes = new int[6];
                    foreach (var ch in DWCharacterManager.Instance.characterObjects)
                    {
                        if (DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(ch.EID).isHaveExpired())
                        {
                            int type = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(ch.EID).types[0];
                            petDeadTimes[type]++;
                        }
                    }
                    STORE_SKILL_TO_STRONG_COMMAND_IPT iptPower = new STORE_SKILL_TO_STRONG_COMMAND_IPT((int)SkillInputType.INPUT_STORE_SKILL_TO_STRONG);
                    iptPower.color = petDeadTimes;
                    iptPower.value = Num;
                    STORE_SKILL_TO_STRONG_COMMAND_OPT optPower = (STORE_SKILL_TO_STRONG_COMMAND_OPT)Singleton<PerkSkillSys>.Instance.TriggetCommand(iptPower);
                    totalDamage += optPower.value;

                    HURT_HP_OR_LESS_IPT iptHurt = new HURT_HP_OR_LESS_IPT((int)SkillInputType.INPUT_HURT_HP_OR_LESS);
                    // The HP ratio is taken from the current values, for example 400 / 1000 = 0.4.
                    // playerHp is not reduced anywhere in this method.
                    iptHurt.HpPercentage = (float)levelscene.playerHp / (float)levelscene.playMaxHp;
                    iptHurt.hurtValue = Num;
                    HURT_HP_OR_LESS_OPT optHurt = (HURT_HP_OR_LESS_OPT)Singleton<PerkSkillSys>.Instance.TriggetCommand(iptHurt);
                    totalDamage += optHurt.hurtValue;
                    // The battle total gets the base plus all perk extras. For example, Num 255
                    // with extras of 20, 0 and 10 adds 285.
                    levelscene.battleSys.totalDamage += Num + totalDamage;

                    HURT_TO_ADD_DOCTOR_CD_IPT iptDoctor = new HURT_TO_ADD_DOCTOR_CD_IPT((int)SkillInputType.INPUT_HURT_TO_ADD_DOCTOR);
                    HURT_TO_ADD_DOCTOR_CD_OPT optDoctor = (HURT_TO_ADD_DOCTOR_CD_OPT)Singleton<PerkSkillSys>.Instance.TriggetCommand(iptDoctor);
                    // The combo from this perk is taken off the first character's ability only, so
                    // characterObjects must not be empty.
                    uint abilityEID = DWCharacterManager.Instance.characterObjects[0].EID;
                    DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(abilityEID).Decrement(optDoctor.addCombo);
                }

                // Any fourth argument, whatever its value, sends the battle straight to the reward
                // stage with the game recorded as a player loss.
                if (parameters.Length >= (1 + 3))
                {
                    //直接转冒险战斗结算状态
                    levelscene.battleSys.JumpToState((int)BATTLESTATUS.REWARDSTAGE_REWARD, new BSStateInput((int)BSStageType.REWARDSTAGE_REWARD, (int)GameResult.PlayerLoss));
                }
            }
            return true;
        }
    }
}
