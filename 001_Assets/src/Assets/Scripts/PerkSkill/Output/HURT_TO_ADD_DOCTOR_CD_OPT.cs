/*
 * Command output carrying one integer, addCombo, which is zero by default.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class HURT_TO_ADD_DOCTOR_CD_OPT : CommandOutput
    {
        public int addCombo;
    }
}
