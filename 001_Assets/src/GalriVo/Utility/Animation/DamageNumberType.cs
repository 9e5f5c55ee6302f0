/*
 * Marks a damage number as heal (0) or damage (1).
 */
namespace GalriVo.Utility.Animation
{
	public enum DamageNumberType
	{
		Heal,
		Damage
	}
}
