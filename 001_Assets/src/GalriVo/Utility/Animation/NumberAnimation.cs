using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// Counts a text from one number to another in the given seconds, after an optional leading string.
	/// The tween's target is this animation, so a caller can pause it through Go.tweensWithTarget.
	/// </summary>
	public class NumberAnimation : IAnimation
	{
		private readonly UIText m_Text;
		private readonly float m_Duration;
		private readonly int m_From;
		private readonly int m_To;
		private string m_PreString = string.Empty;
		private float m_Number;

		public NumberAnimation(UIText text, float duration, int from, int to)
		{
			m_Text = text;
			m_Duration = duration;
			m_From = from;
			m_To = to;
		}

		public string PreString
		{
			set { m_PreString = value; }
		}

		public float Number
		{
			get { return m_Number; }
			set
			{
				m_Number = value;
				m_Text.Text = m_PreString + (int)Mathf.Round(value);
			}
		}

		public void Play()
		{
			Number = m_From;
			GoTweenConfig config = Factory.PopConfig();
			Factory.CreateGoTo(this, m_Duration, config.floatProp("Number", m_To));
			Factory.PushConfig(config);
		}
	}
}
