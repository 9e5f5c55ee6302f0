/*
 * Routes Escape key presses, polled on each Update call, to whichever handler owns the back action
 * at that moment. All state is static: callers add and remove callbacks on one event and can
 * switch the feature off with EnableBackButton. A press is acted on only when the feature is
 * enabled, no content view is animating and the stored tutorial state is one of eight listed
 * steps; in any other state it is ignored. The press goes to the top dialog on
 * UIDialog.DialogStack if there is one. Otherwise it goes to the current LevelScene's
 * UIBuilder.GoPatch, and only when there is none to the registered callbacks with a null receiver.
 */
using System;

namespace GalriVo.UIFramework
{
    /// <summary>
    /// UIBackButtonManager
    /// </summary>
    public class UIBackButtonManager
    {
        /// <summary>
        /// Handles the back button up.
        /// </summary>
        /// <param name="receiver">Receiver.</param>
        public delegate void HandleBackButtonUpDelegate(UIObject receiver);
        
        /// <summary>
        /// The is enable.
        /// </summary>
        static bool m_IsEnable = true;

        /// <summary>
        /// Occurs when on back button up.
        /// </summary>
        private static event HandleBackButtonUpDelegate OnBackButtonUp = null;

        /// <summary>
        /// Register the specified callback.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public static void Register(HandleBackButtonUpDelegate callback)
        {
            // A null callback is ignored.
            if (callback != null)
            {
                OnBackButtonUp += callback;
            }
        }

        /// <summary>
        /// UnRegister the specified callback.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public static void UnRegister(HandleBackButtonUpDelegate callback)
        {
            if (callback != null)
            {
                // Removing a callback that was never added leaves the event unchanged.
                OnBackButtonUp -= callback;
            }
        }

        /// <summary>
        /// Enables the or disable back button.
        /// </summary>
        public static void EnableBackButton(bool enable)
        {
            // The setting holds until changed again; it starts as enabled.
            m_IsEnable = enable;
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public static void Update()
        {
            // Both conditions are checked before the key is polled, so a press made while either
            // fails is lost.
            if (m_IsEnable && !MainFrameScene.IsContentViewAnimating)
            {
                // GetKeyDown is true only in the frame the key goes down, so Update must run every
                // frame to catch each press.
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
                {
                    // The stored state is an int, so each step is cast before comparison.
                    if ( UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_BackSound ||
                         UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_Goto_Powerun_1 ||
                         UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_Goto_Powerun_2 ||
                         UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_Set_Powerun ||
                         UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_Goto_Client ||
                         UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_Install_Client ||
                         UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_Mask ||
                         UserData.Instance.data.UITutorialState == (int)UIWelcomeWnd.TutorialStep.Tutorial_Status_Setting
                       ) 
                    {
                            if (UIDialog.DialogStack.Count <= 0 )
                            {
                                LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;
                                if (levelScene != null && levelScene.UIBuilder != null)
                                {
                                    // A LevelScene with a UIBuilder takes precedence, and the
                                    // registered callbacks are not called in that case.
                                    levelScene.UIBuilder.GoPatch(null, new FTouch());
                                }
                                else if (OnBackButtonUp != null)
                                {
                                    OnBackButtonUp(null);
                                }
                            }
                            else if (UIDialog.DialogStack.Count > 0 )
                            {
                                // Only the top dialog is notified; it is read with Peek and is not
                                // popped here.
                                UIDialog.DialogStack.Peek().HandleOnBackButtonUp();
                            }
                    }
                    else 
                    {

                    }
                    
                }
            }
        }
    }
}
