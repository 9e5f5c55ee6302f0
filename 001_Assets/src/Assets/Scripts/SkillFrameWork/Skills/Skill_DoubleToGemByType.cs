/*
 * Gives every gem of one type a doubling state with the given percentage, then refreshes the gem's
 * plus or minus overlay. The net value is the double percentage minus any sub percentage. A
 * positive net shows gem_plus and a negative net shows gem_minus. A zero net removes both states
 * and fades the overlay out. Returns true only if at least one gem reached the overlay update.
 */
using System;
using System.Linq;
using UnityEngine;
using GalriVo.GemFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.GeneralComponents;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("DoubleToGemByType")]
    public class Skill_DoubleToGemByType : BaseCharacterSkill<Skill_DoubleToGemByType>
    {
        [GmMethod("DoubleToGemByType")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage DoubleToGemByType <EID><type><percentage>");
                return false;
            }
            uint type = uint.Parse(parameters[1]);
            float percentage = float.Parse(parameters[2]);
            bool effect = false;
            foreach (GemSprite gemsprite in DWGemManager.Instance.gemSprites)
            {
                // A gem matches if any of its types equals the requested one, so gems with several
                // types are included.
                uint[] gemtypes = DWGemManager.Instance.gemtypes[gemsprite.eID].types.ToArray();
                if (gemtypes.Contains(type))
                {

                    DoubleState.Create(gemsprite.eID, 99, percentage);

                    if (DoubleState.IsDouble(gemsprite.eID))
                    {
                        FSprite sprite = GemSprite.DoubleSprites[gemsprite.eID];
                        float percent = DoubleState.entities[gemsprite.eID].percentage;
                        if (SubState.IsSub(gemsprite.eID))
                        {
                            // For example, a double of 0.5 and a sub of 0.3 give 0.2, shown as
                            // gem_plus. Equal values cancel to 0.
                            percent -= SubState.entities[gemsprite.eID].percentage;
                        }

                        string spritename = string.Empty;
                        if (percent < 0f)
                        {
                            spritename = "gem_minus";
                        }
                        else if (percent > 0f)
                        {
                            spritename = "gem_plus";
                        }

                        float nextalpha = 0f;
                        if (percent != 0f)
                        {
                            sprite.element = Futile.atlasManager.GetElementWithName(spritename);
                            sprite.Redraw(false, false);
                            nextalpha = 1f;
                        }
                        else
                        {
                            // With a zero net both states are cleared and the alpha target stays
                            // 0, so the overlay fades out.
                            DoubleState.Destroy(gemsprite.eID);
                            SubState.Destroy(gemsprite.eID);
                        }

                        GemSprite targetgemsprite = DWGemManager.Instance.FindGemWithEID(gemsprite.eID);
                        if (targetgemsprite != null)
                        {
                            targetgemsprite.ApplyGemEffect("GemTransform", false);
                        }

                        GoTweenConfig gotocon = Factory.PopConfig();

                        // The alpha moves over 0.5 seconds to 1 when a sign is shown and to 0 when
                        // the states are cleared.
                        Factory.CreateGoTo(sprite, 0.5f,
                            gotocon.floatProp("alpha", nextalpha, false));

                        gotocon.returnToPool();
                        effect = true;
                    }

                }

            }
            return effect;


        }
    }
}
