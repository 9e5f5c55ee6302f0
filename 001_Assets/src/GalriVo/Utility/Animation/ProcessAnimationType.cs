namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// Only support x,y scaling at the moment.
	/// </summary>
	public enum ProcessAnimationType
	{	
		SCALE_X,
		SCALE_Y
	}
}
