namespace GalriVo.ComboSys
{
	// The combo events of one move: BEGIN before its first combo, INPROCESS for each combo, END when the board settles.
	public enum DESTORY_COMBO_STATE_TYPE
	{
		BEGIN,
		INPROCESS,
		END,
	}
}
