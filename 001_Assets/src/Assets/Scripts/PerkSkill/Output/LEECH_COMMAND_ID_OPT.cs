/*
 * Command output carrying one float, totoalrate, which is zero until assigned.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class LEECH_COMMAND_ID_OPT : CommandOutput
    {
        public float totoalrate;
    }
}
