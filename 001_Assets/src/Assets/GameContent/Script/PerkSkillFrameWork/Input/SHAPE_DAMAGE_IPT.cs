/*
 * Shape-name keys and base damage; ShapeDamage looks up a lowercased shape among the keys and
 * scales the damage.
 */
using System.Collections.Generic;
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class SHAPE_DAMAGE_IPT : CommandInput
	{
		public Dictionary<string, int> shapename;
		public int damage;
		
		public SHAPE_DAMAGE_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
