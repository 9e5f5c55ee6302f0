/*
 * Keeps a single shared manager for the current level that maps uint ids to BaseWnd windows and
 * passes per-frame updates, actions and single touches on to them. The Instance getter returns the
 * manager only while the current scene is a LevelScene. On first use it creates the manager and
 * adds it as a single touch target. Release unregisters each id from GetAllEID, removes the touch
 * target and clears the shared field, so the next access builds a fresh manager. Windows come in
 * through RegisterWnd and leave through UnRegisterWnd, which also hands the same id to the base
 * manager's DestroyUI.
 */
using System;
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// DW user interface manager.
	/// </summary>
	public class DWUIManager : UIManager, FSingleTouchableInterface
	{
		/// <summary>
		/// Open windows keyed by id; Update and the touch handlers walk every entry.
		/// </summary>
		private Dictionary<uint, BaseWnd>   BaseWnds = new Dictionary<uint, BaseWnd> ();
        private static DWUIManager instance = null;
		
		private int _touchPriority = 100;
		public bool CheckEID(uint EID)
		{
			return instance.BaseWnds.ContainsKey(EID);
		}
		
		public UIEntity CreateUIEntity(uint WID)
		{
			return instance.CreateUI(WID);
		}

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
		public static DWUIManager Instance
		{
			get
			{
                // Returns null outside a LevelScene even when an instance already exists, so
                // callers must check the result.
                if (SceneManager.instance.currentScene as LevelScene == null)
                {
                    return null;
                }

				if (instance == null)
				{
					instance = new DWUIManager ();
					GalriVo.Utility.DebugUtils.Log("DWUIManager Instance AddSingleTouchTarget");
					// Registration happens only here, once per created instance; after Release
					// clears the field, the next instance registers again.
					Futile.touchManager.AddSingleTouchTarget(instance);
				}
				return instance;
			}
		}
		

        /// <summary>
        /// Release DWUIManager resource.
        /// </summary>
        public void Release()
        {
            foreach (uint eid in GetAllEID())
            {
                UnRegisterWnd(eid);
            }

            BaseWnds.Clear();

			Futile.touchManager.RemoveSingleTouchTarget(instance);
			GalriVo.Utility.DebugUtils.Log("DWUIManager Instance RemoveSingleTouchTarget");

            instance = null;
        }

        public BaseWnd FindWndInstance(uint EID)
        {
			if (instance.BaseWnds.ContainsKey(EID))
			{
				return instance.BaseWnds[EID];
			}

            return null;
        }

        public void RegisterWnd(uint EID, BaseWnd wnd)
        {
			// Dictionary.Add throws if the id is already registered, so an id must be unregistered
			// before it is reused.
			instance.BaseWnds.Add (EID, wnd);
        }

        public void UnRegisterWnd(uint EID)
        {			
            if (BaseWnds.ContainsKey(EID))
            {
				BaseWnds[EID].Remove();
			}

            if (BaseWnds.ContainsKey(EID))
            {
                BaseWnds.Remove(EID);
            }

            // DestroyUI runs even when no window was registered under this id.
            DestroyUI(EID);
        }

        public void TriggerAction(uint EID, params string[] paramters)
        {
		   BaseWnd baseWnd = null;
		
 		   // An unknown id is ignored.
 		   if (BaseWnds.TryGetValue(EID, out baseWnd))
		   {
		       baseWnd.Action(paramters);
		   }
        }
		public void Update()
		{
			foreach(KeyValuePair<uint, BaseWnd> pair in BaseWnds)
			{
				pair.Value.Update ();
			}
		}
		public bool HandleSingleTouchBegan(FTouch touch)
		{
			String value = "DWUIManager HandleSingleTouchBegan : false";
			GalriVo.Utility.DebugUtils.Log(value);

            // While any dialog is stacked, the touch is declined and no window's CheckRect runs.
            if (UIDialog.DialogStack.Count > 0)
            {
                return false;
            }

			bool processEvent = false;
			foreach(KeyValuePair<uint, BaseWnd> pair in BaseWnds)
			{
                // Using |= rather than || makes every window's CheckRect run, even after an
                // earlier one has claimed the touch.
                processEvent |= pair.Value.CheckRect(touch);
			}

			if (processEvent)
			{
				value = "DWUIManager HandleSingleTouchBegan : true";
				GalriVo.Utility.DebugUtils.Log(value);
			}

			return processEvent;
		}
		
		public void HandleSingleTouchMoved (FTouch touch){}
		
		public void HandleSingleTouchEnded(FTouch touch)
		{
			foreach(KeyValuePair<uint, BaseWnd> pair in BaseWnds)
			{
				// Hidden windows are skipped on touch end, although every window was checked on
				// touch begin.
				if(pair.Value.node.isVisible)
				{
					pair.Value.HandleTouchEvent(touch);
				}
			}
		}

		public int touchPriority
		{
			get {return _touchPriority;}
			set {_touchPriority = value;}
		}

		public void HandleSingleTouchCanceled (FTouch touch){}
		
		public static void HandleTouchEvent(FTouch touch){}

        /// <summary>
        /// Gets the user interface entities.
        /// </summary>
        /// <value>
        /// The user interface entities.
        /// </value>
		public Dictionary<uint, UIEntity> UIEntities
        {
            get { return UIEntitys; }
        }
	}
	
}
