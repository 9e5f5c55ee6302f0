/*
 * Draws the bomb sprite and its turn-count label on two separate layers. SetPosition moves both
 * together, and Release detaches both.
 */
using UnityEngine;

namespace GalriVo.GemFramework
{
	// The bomb over a time-bomb gem and its countdown of turns; GemSprite.update keeps it on its gem.
	public class GemBombIcon
	{
		/// <summary>
		/// The label offset from the gem: a gem at (300, 200) puts its label at (325, 175).
		/// </summary>
		private const float LABEL_OFFSET_X = 25f;
		private const float LABEL_OFFSET_Y = -25f;

		private FSprite m_Icon;

		public FLabel Label { get; private set; }

		public GemBombIcon(FContainer iconLayer, int turns, FContainer labelLayer)
		{
			m_Icon = new FSprite("gem_bomb");
			iconLayer.AddChild(m_Icon);

			// The count is drawn as text once here; later changes go through Label.
			Label = new FLabel("FontNicotine40", turns.ToString());
			labelLayer.AddChild(Label);
		}

		public void SetPosition(Vector2 gemPosition)
		{
			m_Icon.SetPosition(gemPosition);
			Label.SetPosition(gemPosition.x + LABEL_OFFSET_X, gemPosition.y + LABEL_OFFSET_Y);
		}

		public void SetVisible(bool visible)
		{
			m_Icon.isVisible = visible;
			Label.isVisible = visible;
		}

		public void Release()
		{
			m_Icon.RemoveFromContainer();
			Label.RemoveFromContainer();
		}
	}
}
