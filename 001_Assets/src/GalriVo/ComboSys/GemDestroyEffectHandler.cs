using System.Collections.Generic;
using GalriVo.Effects;
using GalriVo.GemFramework;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.ComboSys
{
	// The look of a combo going: a sparkle of the combo's colour on each of its gems, which fade out while the
	// combo is shown.
	public class GemDestroyEffectHandler : GemComboDestroyEventListen
	{
		private const int BIG_COMBO = 5;

		public void processEvent(EventData eventData)
		{
			if (eventData.destoryComboState != DESTORY_COMBO_STATE_TYPE.INPROCESS || eventData.comboMatch == null)
			{
				return;
			}

			foreach (GemCombo combo in eventData.comboMatch)
			{
				string effectName = combo.matches.Count >= BIG_COMBO ? "Gems_Big" : "Gems";
				foreach (KeyValuePair<uint, uint> pair in combo.matches)
				{
					GemSprite gem = DWGemManager.Instance.FindGemWithEID(pair.Value);
					if (gem == null)
					{
						continue;
					}
					SeedEffect effect = EffectManager.Instance.CreateEffectByName(effectName);
					if (effect != null)
					{
						effect.EffectColor = GemType.GetGemColorByType(combo.matchColor);
						effect.EffectPosition = gem.GetPosition();
						effect.PlayEffect();
					}
					Factory.CreateGoTo(gem, GemComboManager.COMBO_TIME, Configs.Alpha2Zero);
				}
			}
		}

		public void Release()
		{
			GemComboManager.Instance.UnRegisterDestoryEvent(this);
		}
	}
}
