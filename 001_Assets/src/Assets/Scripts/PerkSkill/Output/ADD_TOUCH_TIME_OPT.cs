/*
 * Command output carrying one integer, addTime, which defaults to zero.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class ADD_TOUCH_TIME_OPT : CommandOutput
    {
        public int addTime;
    }
}
