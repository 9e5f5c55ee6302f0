/*
 * Command output keeping an original and a current stunned turn count, plus the isShowResist flag.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class STUNNED_RESISTANCE_OPT : CommandOutput
    {
        public int originallyStunnedturn;

        public int stunnedturn;

        public bool isShowResist;
    }
}
