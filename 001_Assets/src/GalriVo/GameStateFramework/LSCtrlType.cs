namespace GalriVo.GameStateFramework
{
	// The kinds of touch a level state receives in LSStateInput.touchType.
	public static class LSCtrlType
	{
		public const int KTouchDown = 0;
		public const int KTouchMove = 1;
		public const int KTouchUp = 2;
		public const int KTouchCancelled = 3;
	}
}
