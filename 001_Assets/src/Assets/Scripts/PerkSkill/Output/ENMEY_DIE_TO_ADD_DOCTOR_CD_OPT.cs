/*
 * Command output carrying one integer, addCombo, which is zero until assigned.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT : CommandOutput
    {
        public int addCombo;
    }
}
