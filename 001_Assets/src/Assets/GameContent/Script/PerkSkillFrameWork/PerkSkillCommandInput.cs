/*
 * Base of every command input: an ID, a callback name that starts empty, and string parameters
 * each command parses by position. parameters starts null, so it must be assigned before a command
 * reads Count.
 */
using System.Collections.Generic;

namespace GalriVo.PerkSkillFrameWork
{
    public class CommandInput
    {
        public int commandID;
        public string callbackName = string.Empty;
        public List<string> parameters;

        public CommandInput (int commandID)
        {
            this.commandID = commandID;
        }
    }
}
