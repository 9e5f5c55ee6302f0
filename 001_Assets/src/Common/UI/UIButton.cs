/*
 * Adds press, release and cancel handling on top of a UI object. Each button built with the
 * default constructor registers a mouse handler whose touch callbacks are static and receive the
 * button as receiver. While isEnable is true, a press runs DoOnButtonDown and then dispatches
 * ButtonDown. A release dispatches ButtonUp or ButtonCancelled, depending on whether the release
 * point lies inside Bound, and then runs the matching hook. UIButtonEvent carries the resulting
 * state to listeners.
 */
using System;

using UnityEngine;

using GalriVo.Utility;
using GalriVo.Effects;

namespace GalriVo.UIFramework
{
    /// <summary>為按鈕進一步增加功能</summary>
    public class UIButton : UIObject
    {
        /// <summary>
        /// Backing value for isEnable; while it is false both touch handlers ignore the button, so
        /// no hook runs and no event is dispatched.
        /// </summary>
        private bool m_IsEnable = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public UIButton()
        {
            // Set through the field rather than the property, so OnChangedEnableStatus is not
            // called during construction.
            this.m_IsEnable = true;
            RegisterButtonMouseEventHandler();
        }

        #region Copy Constructor

        /// <summary>
        /// Copies the enable state through the isEnable property, so, unlike the default
        /// constructor, this one does call OnChangedEnableStatus on the new copy.
        /// </summary>
        public UIButton(UIButton rhs)
            : base(rhs)
        {
            this.isEnable = rhs.isEnable;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Make a copy of the object
        /// </summary>
        public override UIObject Clone()
        {
            return new UIButton(this);
        }

        #endregion

        /// <summary>設置是否開放按鈕狀態改變事件</summary>
        public bool isEnable
        {
            get
            {
                return m_IsEnable;
            }
            set
            {
                m_IsEnable = value;
                // Runs on every assignment, even when the value does not change.
                OnChangedEnableStatus();
            }
        }

        /// <summary>處理按鈕按下時的邏輯</summary>
        protected virtual void DoOnButtonDown()
        {
        }

        /// <summary>處理按鈕釋放時的邏輯</summary>
        protected virtual void DoOnButtonUp()
        {
        }

        /// <summary>當手指不在按鈕範圍內時的邏輯</summary>
        protected virtual void DoOnButtonCancelled()
        {
        }

        protected virtual void OnChangedEnableStatus()
        {
        }

        /// <summary>檢查MouseEventHandler是否已註冊，若沒有則進行註冊</summary>
        private void RegisterButtonMouseEventHandler()
        {
            if (m_EventHandlerList != null)
            {
                // 重新掛事件
                m_EventHandlerList.UnregisterAll();
            }

            UIMouseEventHandler MouseEventHandler = new UIMouseEventHandler();

            // The callbacks are static, so the receiver set here is how they find this button
            // again.
            MouseEventHandler.Receiver = this;
            MouseEventHandler.OnTouchBegan += new UIMouseEventHandler.HandleTouchBeganDelegate(HandleButtonTouchBeganEvent);
            MouseEventHandler.OnTouchEnded += new UIMouseEventHandler.HandleTouchEndedDelegate(HandleButtonTouchEndedEvent);

            RegisterEventHandler(MouseEventHandler);
        }

        /// <summary>進行按鈕按下時的所有動作.</summary>
        /// <param name="receiver">產生按鈕滑鼠按下行為的實體</param>
        private static void HandleButtonTouchBeganEvent(UIObject receiver, UIMouseEvent uiEvent)
        {
            UIButton uiButton = null;
            uiButton = receiver as UIButton;

            // The as-cast yields null for a receiver that is not a UIButton, and such a receiver
            // is skipped just like a disabled button.
            if (uiButton != null && uiButton.isEnable)
            {
                uiButton.DoOnButtonDown();
                // On press the hook runs before the event is dispatched; on release the order is
                // reversed.
                receiver.DispatchEvent(new UIButtonEvent(UIButtonEvent.ButtonStates.ButtonDown));
            }
        }

        /// <summary>進行按鈕釋放時的所有動作.</summary>
        /// <param name="receiver">產生按鈕滑鼠釋放行為的實體</param>
        private static void HandleButtonTouchEndedEvent(UIObject receiver, UIMouseEvent uiEvent)
        {
            UIButton uiButton = null;
            uiButton = receiver as UIButton;
            if (uiButton != null && uiButton.isEnable)
            {
                // Press inside, drag out and release outside gives ButtonCancelled rather than
                // ButtonUp.
                if (uiButton.Bound.Contains(uiEvent.MousePoint))
                {
                    receiver.DispatchEvent(new UIButtonEvent(UIButtonEvent.ButtonStates.ButtonUp));
                    uiButton.DoOnButtonUp();
                }
                else
                {
                    receiver.DispatchEvent(new UIButtonEvent(UIButtonEvent.ButtonStates.ButtonCancelled));
                    uiButton.DoOnButtonCancelled();
                }
            }
        }
    }

    public class UIButtonEvent : UIEvent
    {
        public UIButtonEvent(ButtonStates state)
        {
            State = state;
        }

        /// <summary>
        /// Fixed name string shared by every button event; listeners tell the three states apart by
        /// State.
        /// </summary>
        public override string Name
        {
            get
            {
                return "UIButtonEvent";
            }
        }

        public enum ButtonStates
        {
            ButtonDown,
            ButtonUp,
            ButtonCancelled,
        };

        public ButtonStates State
        {
            get;
            set;
        }
    }
}
