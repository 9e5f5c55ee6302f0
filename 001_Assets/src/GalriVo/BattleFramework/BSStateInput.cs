using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework
{
	// What a jump into a battle state hands to the turn: a type (an InputType, BSEnterMode or BATTLE_INPUT value)
	// and a value.
	public class BSStateInput : StateInput
	{
		public enum InputType
		{
			MonsterAnimation,
		}

		public int type;
		public int value;

		public BSStateInput(int type)
			: this(type, 0)
		{
		}

		public BSStateInput(int type, int value)
		{
			this.type = type;
			this.value = value;
		}

		public BSStateInput(uint type, int value)
			: this((int)type, value)
		{
		}
	}
}
