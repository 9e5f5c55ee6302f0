/*
 * Removes time bombs from gems, optionally only from gems of one colour and only for a random
 * subset. Matching entries of GemTimeBomb.entities are first collected into a list, and that list
 * is shuffled and shortened when an amount is given. For each chosen bomb the entry is deleted and
 * an end effect plays with an elastic scale pop on the gem, and the bomb icon is released once the
 * pop finishes. One sound plays if any bomb was removed.
 */
using System.Collections.Generic;
using UnityEngine;
using GalriVo.GemFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.GeneralComponents;
using GalriVo.Utility.GoKitTween;
using GalriVo.GeneralComponents.Utility;
using GalriVo.CharacterFramework;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("DisarmBombGem")]
    public class Skill_DisarmBombGem : BaseCharacterSkill<Skill_DisarmBombGem>
    {
        [GmMethod("DisarmBombGem")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 0)
            {
                DebugUtils.LogWarning("Not enough parameters. usage StunEnemy <EID><color><amount>");

                return false;
            }

            // Parameter 0 is not read. Colour and amount default to 0, which means any colour and
            // no limit.
            int color = parameters.Length > 1 ? int.Parse(parameters[1]) : 0;
            int amount = parameters.Length > 2 ? int.Parse(parameters[2]) : 0;


            // Matches are copied into a list because the bomb entries are removed from the
            // dictionary later, and they cannot be removed while it is being enumerated.
            List<KeyValuePair<uint, GemTimeBomb>> pairs = new List<KeyValuePair<uint, GemTimeBomb>>();
            if (null == GemTimeBomb.entities)
            {
                DebugUtils.LogWarning("null == GemTimeBomb.entities");
                return false;
            }

            foreach (var pair in GemTimeBomb.entities)
            {
                //type check
                if (0 != color)
                {
                    GemType gemType = null;
                    // A gem with no gemtypes entry is kept even when a colour filter is set,
                    // because it is skipped only inside this branch.
                    if (DWGemManager.Instance.gemtypes.TryGetValue(pair.Key, out gemType))
                    {
                        bool getit = false;
                        for (int i = 0; i < gemType.types.Count; i++)
                        {
                            if (color == (int)gemType.types[i])
                            {
                                getit = true;
                                break;
                            }
                        }
                        if (false == getit)
                        {
                            continue;
                        }
                    }
                }
                pairs.Add(new KeyValuePair<uint, GemTimeBomb>(pair.Key, pair.Value));
            }

            if (pairs.Count > 0)
            {
                if (amount > 0)
                {
                    // Shuffling before the list is shortened makes the kept bombs a random pick.
                    RXRandom.ShuffleList(pairs);

                    if (pairs.Count > amount)
                    {

                        pairs.RemoveRange(amount - 1, pairs.Count - amount);

                    }
                }
                if (pairs.Count > 0)
                {
                    foreach (KeyValuePair<uint, GemTimeBomb> pair in pairs)
                    {
                        GemTimeBomb.entities.Remove(pair.Key);
                        GemSprite gs = DWGemManager.Instance.FindGemWithEID(pair.Key);
                        if (gs != null)
                        {
                            EffectManager.Instance.PlayEffect("EndBomb", DWGemManager.Instance.FindGemWithEID(pair.Key).GetPosition());
                            // The sprite shrinks to 0.2 and tweens back to 1 over one second with
                            // elastic easing.
                            gs.scale = 0.2f;
                            GoTweenConfig GToCon = Factory.PopConfig();
                            GToCon.floatProp("scale", 1f, false).setEaseType(GoEaseType.ElasticOut);
                            // The key is captured in a local so the completion callback removes
                            // and releases this gem's icon.
                            uint key = pair.Key;
                            Factory.CreateGoTo(gs, 1f, GToCon.onComplete(tween =>
                            {
                                GemBombIcon temp;
                                if (GemSprite.GemBombIcons.TryGetValue(key, out temp))
                                {
                                    GemSprite.GemBombIcons.Remove(key);
                                    temp.Release();
                                }
                            }));
                            // The config goes back to the pool as soon as the tween has been
                            // created from it.
                            GToCon.returnToPool();
                        }
                        else
                        {
                            // With no sprite there is nothing to animate, so the icon is released
                            // at once.
                            GemBombIcon temp;
                            if (GemSprite.GemBombIcons.TryGetValue(pair.Key, out temp))
                            {
                                GemSprite.GemBombIcons.Remove(pair.Key);
                                temp.Release();
                            }
                        }
                    }
                    SeedSoundManager.PlaySound("50", 1f);
                }
            }
            return true;
        }
    }
}
