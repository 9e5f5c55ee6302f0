/*
 * Command input that picks one of two kinds, HP or ATTACK, through a nested enum field.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Input
{
    public class LEECH_COMMAND_ID_IPT : CommandInput
    {
        public enum CommandType
        {
            HP,

            ATTACK,
        }

        /// <summary>
        /// This defaults to HP, the enum's zero value, if it is never set.
        /// </summary>
        public CommandType commandtype;

        public LEECH_COMMAND_ID_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
