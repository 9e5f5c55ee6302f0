/*
 * Base class for tutorial steps that share a TutorialContext. Start, Handle and SwitchState are
 * overridable hooks that do nothing by default, with Start returning false. It also gives
 * subclasses drawing helpers: a half-transparent black mask around a rectangle, and tweens that
 * fade a black rectangle out or in on this frame.
 */
using System;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.UITutorial
{
	public class State : UIFrame
	{		
		/// <summary>
		/// Shared context through which subclasses such as FirstState replace context.State.
		/// </summary>
		protected TutorialContext context;

		public State(TutorialContext context)
		{
			this.context = context;			
		}

		public virtual bool Start()
        {
			return false;
		}

		public virtual void Handle()
        {
		}
	
		public virtual void SwitchState()
        {
		}

        /// <summary>
        /// Four black sprites at 0.5 alpha, anchored at (0,0), cover the 800-by-1136 area around
        /// rect. For rect (100, 200, 300, 50): top spans y 250 to 1136, bottom y 0 to 200, left x 0
        /// to 100 and right x 400 to 800, leaving the rect open.
        /// </summary>
        protected void CreateRectMask(UIObject l, UIObject r, UIObject t, UIObject b, Rect rect)
        {
            float alpha = 0.5f;            
            Color color = Color.black;
            Vector2 pivot = new Vector2 (0, 0);
            Rect screenRect = new Rect (0f, 0f, 800f, 1136f);

            UISprite sp_top = new UISprite ();
            sp_top.Name = "top";
            sp_top.SetRectSize (screenRect.x, rect.y + rect.height, screenRect.width, screenRect.height - (rect.y + rect.height));
            sp_top.color = color;
            sp_top.alpha = alpha;
            sp_top.Sprite.SetAnchor (pivot);

            UISprite sp_bottom = new UISprite ();
            sp_bottom.Name = "bottom";
            sp_bottom.SetRectSize (screenRect.x, screenRect.y, screenRect.width, rect.y);
            sp_bottom.color = color;
            sp_bottom.alpha = alpha;
            sp_bottom.Sprite.SetAnchor (pivot);

            UISprite sp_left = new UISprite ();
            sp_left.Name = "left";
            sp_left.SetRectSize (screenRect.x, rect.y, rect.x, rect.height);
            sp_left.color = color;
            sp_left.alpha = alpha;
            sp_left.Sprite.SetAnchor (pivot);

            UISprite sp_right = new UISprite ();
            sp_right.Name = "right";
            sp_right.SetRectSize (rect.x + rect.width, rect.y, screenRect.width - (rect.x + rect.width), rect.height);
            sp_right.color = color;
            sp_right.alpha = alpha;
            sp_right.Sprite.SetAnchor (pivot);

            // Each piece goes into the container passed for it, so the caller decides where the
            // four parts live.
            t.AddObject (sp_top);
            b.AddObject (sp_bottom);
            l.AddObject (sp_left);
            r.AddObject (sp_right);            
        }

        protected void PopRectMaskAnimation(Rect rect)
        {
            float alpha = 0.5f;
            UISprite pop_rect_mask = new UISprite ();
            pop_rect_mask.Name = "pop_rect_mask_animation";
            pop_rect_mask.Sprite.SetAnchor (new Vector2 (0f, 0f));
            pop_rect_mask.SetRectSize (rect.x, rect.y, rect.width, rect.height);
            pop_rect_mask.color = Color.black;
            pop_rect_mask.alpha = 0.5f;
            AddObject (pop_rect_mask);

            GoTweenConfig tweenConfig = Factory.PopConfig ();
            // Fades the sprite from 0.5 alpha to 0 and removes it by name when done; the value
            // named alpha, 0.5, is passed as CreateGoTo's second argument, and the config goes
            // back to the pool right after the tween is created.
            Factory.CreateGoTo (pop_rect_mask, alpha, tweenConfig.floatProp ("alpha", 0f)).setOnCompleteHandler ((obj) => {
                RemoveObjectByName(pop_rect_mask.Name);
            });
            tweenConfig.returnToPool();
        }

        protected void PushRectMaskAnimation(Rect rect, Action<int> func, float time = 0.001f)
        {
            float alpha = 0.5f;
            // A time above 0.001 replaces that argument, so the default passes 0.5 and a time of
            // 1.2 passes 1.2.
            if (time > 0.001f) {
                alpha = time;
            }
            UISprite pop_rect_mask = new UISprite ();
            pop_rect_mask.Name = "pop_rect_mask_animation";
            pop_rect_mask.Sprite.SetAnchor (new Vector2 (0f, 0f));
            pop_rect_mask.SetRectSize (rect.x, rect.y, rect.width, rect.height);
            pop_rect_mask.color = Color.black;
            pop_rect_mask.alpha = 0f;
            AddObject (pop_rect_mask);

            GoTweenConfig tweenConfig = Factory.PopConfig ();
            // Fades the rect from 0 up to 0.5 alpha, then removes it and calls func with 0.
            Factory.CreateGoTo (pop_rect_mask, alpha, tweenConfig.floatProp ("alpha", 0.5f)).setOnCompleteHandler ((obj) => {
                this.RemoveObjectByName(pop_rect_mask.Name);
                func(0);
            });
            tweenConfig.returnToPool();
        }
		
	}
}
