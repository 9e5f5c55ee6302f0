using System.Collections.Generic;

namespace GalriVo.ComboSys
{
	// What GemComboManager tells its listeners. INPROCESS: comboMatch holds the combo being destroyed, GemTotal its
	// gem count and totalCombo its number in the move. END: totalCombo and GemTotal for the whole move.
	// shapename counts the match shapes (lower case) made in the move so far.
	public class EventData
	{
		public DESTORY_COMBO_STATE_TYPE destoryComboState;
		public List<GemCombo> comboMatch;
		public int GemTotal;
		public int totalCombo;
		public Dictionary<string, int> shapename;

		public EventData(DESTORY_COMBO_STATE_TYPE state, Dictionary<string, int> shapes)
		{
			destoryComboState = state;
			shapename = shapes;
		}
	}
}
