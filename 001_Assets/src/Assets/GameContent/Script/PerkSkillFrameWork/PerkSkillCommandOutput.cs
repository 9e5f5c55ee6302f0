/*
 * Empty base type that every command returns; each command builds its own derived output to hold
 * its results.
 */
namespace GalriVo.PerkSkillFrameWork
{
    public class CommandOutput
    {
        public CommandOutput ()
        {

	    }

    }
}
