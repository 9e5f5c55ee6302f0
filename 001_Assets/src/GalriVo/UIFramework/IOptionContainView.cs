namespace GalriVo.UIFramework
{
	/// <summary>
	/// Marks the views the options menu shows in its container, one a tab (settings, support, promotion code,
	/// app info).
	/// </summary>
	public interface IOptionContainView
	{
	}
}
