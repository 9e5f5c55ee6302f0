/*
 * Holds the current tutorial State and its type, and advances the chain by polling: Update
 * activates the current state whenever HaveActive is false. The constructor starts with
 * FirstState, whose Handle picks the real state and subscribes Update to Futile's update signal.
 */
using GalriVo.Utility;
using GalriVo.UIFramework;

namespace GalriVo.UITutorial
{
    public class TutorialContext
    {                              
        public State State;
        public TutorialStateType StateType;
        public MainFrameScene MainFrame;
        public bool HaveActive = false;

        /// <summary>
        /// Cached ui_tutorial container from the main frame; the add and remove methods do nothing
        /// if it was not found.
        /// </summary>
        private UIObject content;

        public TutorialContext(TutorialStateType type, MainFrameScene m_frame)
        {
            StateType = type;
            MainFrame = m_frame;            
            content = MainFrame.MainFrameView.GetObjectByName ("ui_tutorial");
            this.State = new FirstState(this);
        }
               
        public void ActiveTutorial()
        {
            if (this.State != null) {
                // Set before Handle so that a state clearing it during Handle, as FirstState does,
                // gets its successor handled on the next Update.
                HaveActive = true;
                this.State.Handle();
            } else {
                DebugUtils.Log("UITutorial State is NULL!!");
            }
        }       

        public void Update()
        {
            if (!HaveActive) {
                ActiveTutorial ();
                DebugUtils.Log ("TutorialContext Update");
            }               
        }

        public void RemoveContentFromMainFrame()
        {
            if (content != null) {
                content.RemoveAllObject ();
            }                   
        }

        public void AddContentFromMainFrame(State state)
        {
            if (content != null) {
                content.AddObject (state);
            }                    
        }        
    }
}
