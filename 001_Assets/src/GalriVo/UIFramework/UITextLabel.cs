namespace GalriVo.UIFramework
{
	/// <summary>
	/// Fits a label whose text comes from content (a unit's name, a skill's name) into the room its kind of label
	/// has in the layouts: text wider than that is scaled down to fit.
	/// </summary>
	public static class UITextLabel
	{
		public enum UITextType
		{
			UNIT_NAME,
			ABILITY_NAME,
			COMPANION_SKILL_NAME,
		}

		// Widest text, in pixels, for each UITextType.
		private static readonly float[] m_MaxWidth = { 260f, 220f, 220f };

		public static void SetUITextLabel(UIText label, uint type = (uint)UITextType.UNIT_NAME)
		{
			if (label == null || label.TextNode == null)
			{
				return;
			}

			float maxWidth = m_MaxWidth[type < m_MaxWidth.Length ? type : 0];
			float width = label.TextNode.textRect.width;
			label.TextNode.scale = width > maxWidth ? maxWidth / width : 1f;
		}
	}
}
