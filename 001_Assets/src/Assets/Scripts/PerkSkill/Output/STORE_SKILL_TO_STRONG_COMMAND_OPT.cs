/*
 * Command output carrying one integer, value, which is zero until assigned.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
   public class STORE_SKILL_TO_STRONG_COMMAND_OPT : CommandOutput
    {
       public int value;
    }
}
