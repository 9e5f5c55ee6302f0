namespace GalriVo.UIFramework
{
	/// <summary>
	/// Depths (sortZ) of sprites put in a window's container: behind the window's own sprites (0), or between them
	/// and the window's text (778), nearer or further.
	/// </summary>
	public enum ZOrderIndex
	{
		UIBottom = -100,
		DialogCenter = 100,
		DialogFront = 200,
	}
}
