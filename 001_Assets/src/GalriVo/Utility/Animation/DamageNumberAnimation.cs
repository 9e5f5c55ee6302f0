using UnityEngine;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// A damage or heal number that flies from one point of the current scene to another, then fades out.
	/// Delay and duration are in milliseconds; with scaling it pops from half size as it flies.
	/// </summary>
	public class DamageNumberAnimation : IAnimation
	{
		private const string FontName = "FontNicotine40";
		private const float FadeTime = 0.3f;
		private const float StartScale = 0.5f;
		// Above every layer of the battle (its top-most layer is 9999).
		private const float SortZ = 10000f;

		private readonly float m_Delay;
		private readonly float m_Duration;
		private readonly int m_Value;
		private readonly DamageNumberType m_Type;
		private readonly Vector2 m_From;
		private readonly Vector2 m_To;
		private readonly bool m_IsScale;
		private Color m_Color = Color.white;

		public DamageNumberAnimation(int delay, int duration, int value, DamageNumberType type, Vector2 from, Vector2 to, bool isScale)
		{
			m_Delay = delay / 1000f;
			m_Duration = duration / 1000f;
			m_Value = value;
			m_Type = type;
			m_From = from;
			m_To = to;
			m_IsScale = isScale;
		}

		public void SetDamageNumberInfo(Color color)
		{
			m_Color = color;
		}

		public void Play()
		{
			FLabel label = new FLabel(FontName, (m_Type == DamageNumberType.Heal ? "+" : "-") + m_Value);
			label.color = m_Color;
			label.SetPosition(m_From);
			label.sortZ = SortZ;
			if (m_IsScale)
			{
				label.scale = StartScale;
			}
			SceneManager.instance.currentScene.AddChild(label);

			GoTweenFlow flow = Factory.CreateTweenFlow();
			GoTweenConfig config = Factory.PopConfig();
			flow.insert(m_Delay, Factory.CreateTween(label, m_Duration, config.floatProp("x", m_To.x).floatProp("y", m_To.y).setEaseType(GoEaseType.CubicOut)));
			if (m_IsScale)
			{
				config = Factory.Recycle(config);
				flow.insert(m_Delay, Factory.CreateTween(label, m_Duration, config.floatProp("scale", 1f).setEaseType(GoEaseType.BackOut)));
			}
			flow.insert(m_Delay + m_Duration, Factory.CreateTween(label, FadeTime, Configs.Alpha2Zero));
			Factory.PushConfig(config);

			flow.setOnCompleteHandler(tween => label.RemoveFromContainer());
			flow.play();
		}
	}
}
