using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    /// <summary>
    /// 储能龙技能转换为强化命令，他是一个缓存型的强化命令
    ///</summary>
    public class STORE_SKILL_TO_STRONG_COMMAND_IPT : CommandInput
    {
        /// <summary>
        /// ATTACK is the zero member, so commandtype reads ATTACK until set.
        /// </summary>
        public enum CommandType
        {
            /// <summary>
            /// 吸收攻击
            /// </summary>
            ATTACK,
            /// <summary>
            /// 吸收受击
            /// </summary>
            HURT
        }

        /// <summary>
        /// 数值
        /// </summary>
        public int value;

        /// <summary>
        /// 类型
        /// </summary>
        public CommandType commandtype;

        /// <summary>
        /// 颜色
        /// </summary>
        public int[] color = new int[6];

        /// <summary>
        /// color already holds six zeros here; valid indices are 0 to 5 only.
        /// </summary>
        public STORE_SKILL_TO_STRONG_COMMAND_IPT(int commandID)
            : base(commandID)
        {

        }
    }
}
