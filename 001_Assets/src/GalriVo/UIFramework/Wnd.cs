namespace GalriVo.UIFramework
{
	/// <summary>
	/// A window that is one sprite (UIdata classType "wnd"), such as a HUD bar or the gem board's background.
	/// </summary>
	public class Wnd : BaseWnd
	{
	}
}
