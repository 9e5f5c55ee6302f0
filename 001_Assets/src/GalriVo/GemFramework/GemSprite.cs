using System.Collections.Generic;
using UnityEngine;
using GalriVo.Effects;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.GemFramework
{
	// A gem on the board: its image, plus the overlays kept beside it in the level's layers (the +/- sprite of
	// double and sub states, the lock sprite of its GemState and the countdown of a time bomb), keyed by EID.
	public class GemSprite : FContainer
	{
		public enum SpriteState
		{
			RUN,	// at rest on its cell
			MOVE,	// running to a target position
		}

		// The arc a move takes; set before runToTargetPos, used by the next move only.
		public enum MoveDef
		{
			Linear,
			ParabolaLEFT,
			ParabolaRIGHT,
			ParabolaUP,
			ParabolaDOWN,
		}

		public const float CELL_SIZE = 100f;
		public const float MOVE_TIME = 0.2f;
		public const float DROP_TIME = 0.5f;
		private const float PARABOLA_HEIGHT = 30f;

		public const float DoubleSpriteX = 30f;
		public const float DoubleSpriteY = -30f;
		public const float StateSpriteX = 0f;
		public const float StateSpriteY = 0f;

		public static Dictionary<uint, FSprite> DoubleSprites = new Dictionary<uint, FSprite>();
		public static Dictionary<uint, FSprite> StateSprites = new Dictionary<uint, FSprite>();
		public static Dictionary<uint, GemBombIcon> GemBombIcons = new Dictionary<uint, GemBombIcon>();

		public uint eID { get; private set; }
		public FSprite Sprite { get; private set; }
		public SpriteState State { get; private set; }
		public MoveDef moveDef { get; set; }

		private bool m_IsFalling;
		private GoTween m_MoveTween;
		private Vector2 m_MoveFrom;
		private Vector2 m_MoveVia;
		private Vector2 m_MoveTo;
		private float m_MoveProgress;

		private GemSprite(uint eid, FSprite sprite)
		{
			eID = eid;
			Sprite = sprite;
			State = SpriteState.RUN;
			moveDef = MoveDef.Linear;
			AddChild(sprite);
		}

		public Vector2 Position
		{
			get { return new Vector2(x, y); }
			set { x = value.x; y = value.y; }
		}

		// A falling gem stays hidden until it comes down into the board. The picked gem's overlays go to the
		// picked-gem layer, the others' to the level's double and state layers.
		public static GemSprite CreateGemObject(uint eid, FSprite sprite, bool isFalling, bool isPicked)
		{
			GemSprite gem = new GemSprite(eid, sprite);
			gem.m_IsFalling = isFalling;
			if (isFalling)
			{
				gem.isVisible = false;
			}

			FSprite doubleSprite = new FSprite("gem_plus");
			doubleSprite.alpha = 0f;
			FSprite stateSprite = new FSprite(Futile.whiteElement);
			stateSprite.alpha = 0f;
			DoubleSprites[eid] = doubleSprite;
			StateSprites[eid] = stateSprite;

			LevelScene scene = SceneManager.instance != null ? SceneManager.instance.currentScene as LevelScene : null;
			if (scene != null)
			{
				FContainer doubleLayer = isPicked ? scene.gemPickedStateLayer : scene.doubleSpriteLayer;
				FContainer stateLayer = isPicked ? scene.gemPickedStateLayer : scene.gemStateSpriteLayer;
				if (doubleLayer != null)
				{
					doubleLayer.AddChild(doubleSprite);
				}
				if (stateLayer != null)
				{
					stateLayer.AddChild(stateSprite);
				}
			}
			return gem;
		}

		// Removes the overlays of the gem and gives its image back to the gem sprite pool.
		public static void DestroyGemObject(uint eid)
		{
			FSprite sprite;
			if (DoubleSprites.TryGetValue(eid, out sprite))
			{
				Go.killAllTweensWithTarget(sprite);
				sprite.RemoveFromContainer();
				DoubleSprites.Remove(eid);
			}
			if (StateSprites.TryGetValue(eid, out sprite))
			{
				sprite.RemoveFromContainer();
				StateSprites.Remove(eid);
			}
			GemBombIcon bombIcon;
			if (GemBombIcons.TryGetValue(eid, out bombIcon))
			{
				bombIcon.Release();
				GemBombIcons.Remove(eid);
			}

			GemSprite gem = DWGemManager.Instance.FindGemWithEID(eid);
			if (gem != null)
			{
				gem.StopRunAction();
				Go.killAllTweensWithTarget(gem);
				Go.killAllTweensWithTarget(gem.Sprite);
				FSpriteGemPool.Recycle(gem.Sprite);
			}
		}

		// The element shown over a gem in this state (null: none).
		private static string GetStateElementName(GemState.StateType stateType)
		{
			switch (stateType)
			{
				case GemState.StateType.DoNotMove:
					return "gem_lock";
				case GemState.StateType.DoNotDestroyed:
					return "gem_shield";
				default:
					return null;
			}
		}

		// Each frame: shows a falling gem once inside the board and keeps the overlays on the gem.
		public void update()
		{
			if (m_IsFalling && y <= DWGemManager.Instance.gemBoard.NumRows * CELL_SIZE)
			{
				m_IsFalling = false;
				isVisible = true;
			}

			FSprite doubleSprite;
			if (DoubleSprites.TryGetValue(eID, out doubleSprite))
			{
				doubleSprite.SetPosition(x + DoubleSpriteX, y + DoubleSpriteY);
				doubleSprite.isVisible = isVisible;
			}

			FSprite stateSprite;
			if (StateSprites.TryGetValue(eID, out stateSprite))
			{
				GemState gemState;
				string elementName = null;
				if (DWGemManager.Instance.gemStates.TryGetValue(eID, out gemState))
				{
					elementName = GetStateElementName(gemState.stateType);
				}
				if (elementName != null)
				{
					if (stateSprite.element.name != elementName)
					{
						stateSprite.SetElementByName(elementName);
					}
					stateSprite.alpha = 1f;
				}
				else
				{
					stateSprite.alpha = 0f;
				}
				stateSprite.SetPosition(x + StateSpriteX, y + StateSpriteY);
				stateSprite.isVisible = isVisible;
			}

			GemBombIcon bombIcon;
			if (GemBombIcons.TryGetValue(eID, out bombIcon))
			{
				bombIcon.SetPosition(Position);
				bombIcon.SetVisible(isVisible);
			}
		}

		// Runs to target, along an arc if moveDef asks for one. A drop falls in with a bounce and fades the image in.
		public void runToTargetPos(Vector2 target, bool isDrop)
		{
			StopRunAction();

			m_MoveFrom = Position;
			m_MoveTo = target;
			m_MoveVia = (m_MoveFrom + m_MoveTo) * 0.5f;
			switch (moveDef)
			{
				case MoveDef.ParabolaLEFT:
					m_MoveVia.x -= PARABOLA_HEIGHT;
					break;
				case MoveDef.ParabolaRIGHT:
					m_MoveVia.x += PARABOLA_HEIGHT;
					break;
				case MoveDef.ParabolaUP:
					m_MoveVia.y += PARABOLA_HEIGHT;
					break;
				case MoveDef.ParabolaDOWN:
					m_MoveVia.y -= PARABOLA_HEIGHT;
					break;
			}
			moveDef = MoveDef.Linear;
			m_MoveProgress = 0f;
			State = SpriteState.MOVE;

			GoTweenConfig config = Factory.PopConfig();
			config.floatProp("moveProgress", 1f, false)
				.setEaseType(isDrop ? GoEaseType.BounceOut : GoEaseType.QuadOut)
				.onComplete(tween =>
				{
					Position = m_MoveTo;
					State = SpriteState.RUN;
					m_MoveTween = null;
				});
			m_MoveTween = Factory.CreateGoTo(this, isDrop ? DROP_TIME : MOVE_TIME, config);
			Factory.PushConfig(config);

			if (isDrop && Sprite.alpha < 1f)
			{
				GoTweenConfig fade = Factory.PopConfig();
				Factory.CreateGoTo(Sprite, DROP_TIME, fade.floatProp("alpha", 1f, false));
				Factory.PushConfig(fade);
			}
		}

		public void StopRunAction()
		{
			if (m_MoveTween != null)
			{
				m_MoveTween.destroy();
				m_MoveTween = null;
			}
			State = SpriteState.RUN;
		}

		// Tweened from 0 to 1 by runToTargetPos: the point of the move's quadratic curve.
		private float moveProgress
		{
			get { return m_MoveProgress; }
			set
			{
				m_MoveProgress = value;
				float u = 1f - value;
				Position = m_MoveFrom * (u * u) + m_MoveVia * (2f * u * value) + m_MoveTo * (value * value);
			}
		}

		// Plays the named effect on the gem's image (and the gem sparkle unless told not to).
		public void ApplyGemEffect(string effectName, bool withSparkle = true)
		{
			EffectManager.Instance.PlayEffect(effectName, Position, Sprite);
			if (withSparkle)
			{
				EffectManager.Instance.PlayEffect("Gems", Position);
			}
		}

		// Takes on the look of another gem: image, colour and overlays (the picked gem copies the touched one).
		public void CopySprite(GemSprite source)
		{
			Sprite.element = source.Sprite.element;
			Sprite.color = source.Sprite.color;
			Position = source.Position;

			FSprite mine;
			FSprite theirs;
			if (DoubleSprites.TryGetValue(eID, out mine) && DoubleSprites.TryGetValue(source.eID, out theirs))
			{
				mine.element = theirs.element;
				mine.alpha = theirs.alpha;
			}
			if (StateSprites.TryGetValue(eID, out mine) && StateSprites.TryGetValue(source.eID, out theirs))
			{
				mine.element = theirs.element;
				mine.alpha = theirs.alpha;
			}
		}

		// Within the gem's cell.
		public bool Contains(Vector2 point)
		{
			return Mathf.Abs(point.x - x) < CELL_SIZE * 0.5f && Mathf.Abs(point.y - y) < CELL_SIZE * 0.5f;
		}
	}
}
