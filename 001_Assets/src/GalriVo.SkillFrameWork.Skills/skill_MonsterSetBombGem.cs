/*
 * Turns a random selection of board gems into time bombs on behalf of a monster. Run reads
 * optional arguments with defaults, then collects gems that match the colour filter and are
 * destroyable. Gems must also be movable, unless hasAll is set. The list is shuffled and trimmed.
 * If nothing qualifies, the monster goes straight to ReRoll and no effect plays. Otherwise the
 * monster stays in UseAbility while a comet flies to a fixed board point. On completion each
 * chosen gem that is still valid gets a bomb icon and a GemTimeBomb, and the monster goes to
 * ReRoll 1.9 seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.PetFramework;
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
using GalriVo.GeneralComponents;


namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterSetBombGem")]
    public class Skill_MonsterSetBombGem : BaseMonsterSkill<Skill_MonsterSetBombGem>
    {
        [GmMethod("MonsterSetBombGem")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 1)
            {            
                GalriVo.Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterSetBombGem <MonsterEID><color>");
                return false;
            }

            uint monster_EID = GetEID(parameters[0]);
            MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(monster_EID);
            if( monster == null)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Invalid EID");
                return false;
            }
            // Defaults: colour 0 means any colour, 1 gem, hasAll false, 3 turns, 50 damage, 0
            // percentage, and no reset. hasAll is on for any nonzero value, but is_reset only for
            // exactly 1.
            uint color = parameters.Length > 1 ? uint.Parse(parameters[1]) : 0;
            uint random = parameters.Length > 2 ? uint.Parse(parameters[2]) : 1;
            bool hasAll = parameters.Length > 3 ? (uint.Parse(parameters[3]) == 0 ? false : true) : false;
            int turns = parameters.Length > 4 ? int.Parse(parameters[4]) : 3;
            int damage = parameters.Length > 5 ? int.Parse(parameters[5]) : 50;
            float percentage = parameters.Length > 6 ? float.Parse(parameters[6]) : 0.0f;
            bool is_reset = parameters.Length > 7 ? (uint.Parse(parameters[7]) == 1 ? true : false) : false;

            List<uint> bomb_gems = new List<uint>();
            foreach (GemSprite gemSprite in DWGemManager.Instance.gemSprites)
            {
                // A gem can carry several types, and it passes the colour filter if any of them
                // equals the requested colour.
                uint[] types = DWGemManager.Instance.gemtypes[gemSprite.eID].types.ToArray();

                if (color != 0)
                {
                    //判断目标color是否为种类包含颜色
                    bool usable = false;
                    for (int i = 0; i < types.Length; ++i)
                    {
                        if (types[i] == color)
                        {
                            usable = true;
                            break;
                        }
                    }

                    if (!usable) { continue; }
                }

                // hasAll drops the movable check, but every chosen gem must still be destroyable.
                if (GemState.IsGemMoveable(gemSprite.eID) || hasAll)
                {
                    if (GemState.IsGemDestroyable(gemSprite.eID))
                    {
                        bomb_gems.Add(gemSprite.eID);
                    }
                }
            }

            // With random set to 0, every candidate is kept in board order. Otherwise the list is
            // shuffled before it is trimmed.
            if (random > 0)
            {
                RXRandom.ShuffleList(bomb_gems);
                if (bomb_gems.Count > random)
                {
                    // Trimming runs only when there are more candidates than random. For example,
                    // with 10 candidates and random 3, RemoveRange(2, 7) removes indices 2 to 8
                    // and leaves three gems.
                    bomb_gems.RemoveRange((int)random - 1, bomb_gems.Count - (int)random);
                }
            }

            if (bomb_gems.Count == 0)
            {
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) != null)
                {
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
                }
                return true;
            }

            PathParticleEffect effect = EffectManager.Instance.CreateEffectByName("Comet") as PathParticleEffect;
            effect.EffectPosition = monster.Position;
            // The comet is coloured as gem type 1 and flies to the fixed point (350, 300), not to
            // the chosen gems.
            effect.EffectColor = GemType.GetGemColorByType(1);
            effect.AddTargetPosition(new Vector2(350,300));

            // The gem list is used only when the comet lands, so each id is checked again:
            // sentinel ids, crack-in-time gems and gems no longer found are skipped.
            effect.OnComplete += () =>
            {
                foreach (uint gemID in bomb_gems)
                {
                    if (GemBoard.OUT_OF_RANGE != gemID && GemBoard.EMPTY_CELL != gemID && !GemState.IsCrackInTimeGem(gemID))
                    {
                        GemSprite target = DWGemManager.Instance.FindGemWithEID(gemID);
                        if (target != null)
                        {
                            GemBombIcon bomb_icon;
                            // If a gem already has a bomb icon, the icon is reused and only its
                            // label is reset to the new turn count, so GemBombIcons keeps one icon
                            // per gem.
                            if (!GemSprite.GemBombIcons.TryGetValue(gemID, out bomb_icon))
                            {
                                bomb_icon = new GemBombIcon(levelscene.gemBombIconLayer, turns, levelscene.gemLabelLayer);
                                GemSprite.GemBombIcons.Add(gemID, bomb_icon);
                            }
                            else
                            {
                                bomb_icon.Label.text = turns.ToString();
                            }

                            EffectManager.Instance.PlayEffect("StartBomb", DWGemManager.Instance.FindGemWithEID(gemID).GetPosition(), null);
                            // The bomb receives the icon's label along with the turns, damage,
                            // percentage and reset flag.
                            GemTimeBomb.Create(gemID, turns, damage, percentage, is_reset,bomb_icon.Label);
                        }
                    }
                }
                
                // The monster stays in UseAbility for 1.9 seconds after the comet lands, then
                // moves to ReRoll if it still exists.
                GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();                
                chain.appendDelay(1.9f);
                chain.setOnCompleteHandler((tween) =>
                    {
                        if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) != null)
                        {
                            DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
                        }
                    });
                chain.play(); 
            };

            effect.PlayEffect();

            // UseAbility is set after the effect starts playing, but within the same call, before
            // control returns.
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.UseAbility;
            SeedSoundManager.PlaySound("56");
            return true;
        }
    }
}
