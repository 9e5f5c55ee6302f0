namespace GalriVo
{
	// The icon of abilities (AbilityData.link_image, the monsters' skills): one image.
	public class AbilityImageContent : BaseContent
	{
		public string getImageName()
		{
			return getResourceName("image.png");
		}
	}
}
