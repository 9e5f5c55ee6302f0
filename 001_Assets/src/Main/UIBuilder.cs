/*
 * Builds windows from an XML description and drives HUD updates and touch commands by name.
 * ParseUIXmlDoc must run first: it turns each window element into a Window record stored in
 * Windows under its id. The static CreateUI works through the first UIBuilder constructed. It asks
 * DWUIManager for an entity, builds either a single sprite window ("wnd") or a container window
 * ("wnds") that recursively creates its children, adds the result to the given container and
 * registers it. Container windows bind their start, update, action and touch strings to public
 * methods whose UIMethodAttribute carries the same name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using GalriVo.Text;
using GalriVo.Utility;
using GalriVo.Utility.Animation;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using GalriVo.Effects;
using GalriVo.DialogStoryFramework;
using UnityEngine;
using Rect = GalriVo.Utility.Math.Rect;

namespace GalriVo.UIFramework
{
    public class UIBuilder
    {
        /// <summary>
        /// Plain record of one window element; its defaults are filled in by ParseUIXmlDoc, not
        /// here.
        /// </summary>
        public class Window
        {
			public uint               id;
			public string             classType;
			public string             icon;
            public float              x;
            public float              y;
            public uint               width;
            public uint               height;
			public float              alpha;
			public float              anx;
			public float              any;

			public float              scaleX;
			public float              scaleY;

            /// <summary>
            /// Filled only by ParseTextXML when a window has a text child; otherwise windowText
            /// stays null and CreateWnds adds no label.
            /// </summary>
            public class WindowText 
            {
                public string         text = string.Empty;
                public string         lineup = string.Empty;
                public float          scale;
                public float          x;
                public float          y;
                public float          anchorX;
                public float          anchorY;
            }

            public WindowText         windowText;

			public string             start    = string.Empty;
			public string             action   = string.Empty;
            public string             update   = string.Empty;
            public string             touch    = string.Empty;

			/// <summary>
			/// Ids of other windows, kept in document order; CreateWnds creates the children in
			/// this same order.
			/// </summary>
			public List<uint>         Childs = new List<uint>();
		}
		
		/// <summary>
		/// Keyed by window id; Dictionary.Add throws on a repeated id, so an id may appear only
		/// once across all parsed documents.
		/// </summary>
		public Dictionary<uint, Window>        Windows = new Dictionary<uint, Window>();
		
		/// <summary>
		/// Only the first instance becomes the one the static CreateUI uses; later instances do not
		/// replace it until Release clears it.
		/// </summary>
		public UIBuilder()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        // Singleton instance
        private static UIBuilder instance = null;

        /// <summary>
        /// Clears the shared reference no matter which instance calls it; CreateUI needs an
        /// instance, so construct a UIBuilder again before creating more UI.
        /// </summary>
        public void Release()
        {
            if (instance != null)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Each missing attribute makes the indexer return null and falls back to a default: lineup
        /// "left", scale 0.6, and 0 for x, y and both anchors. A present but malformed number makes
        /// float.Parse throw.
        /// </summary>
        private void ParseTextXML(XmlNode node, Window window)
        { 
            window.windowText   = new Window.WindowText();
            window.windowText.text = node.InnerText;
            window.windowText.lineup = (node.Attributes["lineup"] != null) ? node.Attributes["lineup"].Value : "left";
            window.windowText.scale = (node.Attributes["scale"] != null) ? float.Parse(node.Attributes["scale"].Value) : 0.6f;
            window.windowText.x = (node.Attributes["x"] != null) ? float.Parse(node.Attributes["x"].Value) : 0;
            window.windowText.y = (node.Attributes["y"] != null) ? float.Parse(node.Attributes["y"].Value) : 0;
            window.windowText.anchorX = (node.Attributes["anchorX"] != null) ? float.Parse(node.Attributes["anchorX"].Value) : 0;
            window.windowText.anchorY = (node.Attributes["anchorY"] != null) ? float.Parse(node.Attributes["anchorY"].Value) : 0;
        }
		
		/// <summary>
		/// id, classType, x and y are required, because their .Value is read without a null check.
		/// Optional values default to width and height 0, alpha 1, anx and any 0.5, and scaleX and
		/// scaleY 1.
		/// </summary>
		public void ParseUIXmlDoc(ref XmlDocument xmldoc)
		{
			// Finds window elements at any depth, so nested window elements are parsed as separate
			// windows too.
			XmlNodeList windows = xmldoc.GetElementsByTagName("window");
			
			foreach (XmlNode windowNode in windows)
			{
				Window  window = new Window();
				
				window.id                 = uint.Parse(windowNode.Attributes["id"].Value);
                window.classType          = windowNode.Attributes["classType"].Value;                
                window.icon               = (windowNode.Attributes["icon"] != null) ? windowNode.Attributes["icon"].Value : string.Empty;
                window.x                  = float.Parse(windowNode.Attributes["x"].Value);
                window.y                  = float.Parse(windowNode.Attributes["y"].Value);
                window.width              = (windowNode.Attributes["width"] != null) ? uint.Parse(windowNode.Attributes["width"].Value) : 0;
                window.height             = (windowNode.Attributes["height"] != null) ? uint.Parse(windowNode.Attributes["height"].Value) : 0;
				window.alpha              = (windowNode.Attributes["alpha"] != null) ? float.Parse(windowNode.Attributes["alpha"].Value) : 1f;
				window.anx                = (windowNode.Attributes["anx"]   != null) ? float.Parse(windowNode.Attributes["anx"].Value) : 0.5f;
				window.any                = (windowNode.Attributes["any"]   != null) ? float.Parse(windowNode.Attributes["any"].Value) : 0.5f;                
                window.scaleX = (windowNode.Attributes["scaleX"] != null) ? float.Parse(windowNode.Attributes["scaleX"].Value) : 1;
                window.scaleY = (windowNode.Attributes["scaleY"] != null) ? float.Parse(windowNode.Attributes["scaleY"].Value) : 1;
				
                // Child element names are matched case-sensitively: "child" and "text" are
                // lowercase, while "Start", "Action" and "Touch" are capitalised. XML comments
                // inside a window are child nodes named #comment and fall into the default branch.
                foreach (XmlNode childNode in windowNode.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        case "child":
                            window.Childs.Add(uint.Parse(childNode.InnerText));
                            break;
                        case "Start":
							window.start = childNode.InnerText;
                            break;
						case "Action":
							window.action = childNode.InnerText;
							break;
                        case "Touch":
                            window.touch = childNode.InnerText;
                            break;
                        case "text":
                            this.ParseTextXML(childNode, window);
                            break;
                        default:
                            DebugUtils.Assert(false, "Unhanlded " + childNode.Name);
                            break;
                    }
                }

                // A duplicate id throws here, and windows parsed earlier from the same document
                // stay in the dictionary.
                this.Windows.Add(window.id, window);
            }
        }

        /// <summary>Create a UI container with Sigle TONE. FUtile System</summary>
        /// <returns>The UI id</returns>
        public static uint CreateUI(uint id, FContainer container)
        {
            // An unknown id returns 0, the same value returned when creation fails, so 0 means
            // that nothing was built.
            if (!instance.Windows.ContainsKey(id))
            {
                return 0u;
            }

            UIEntity ue = DWUIManager.Instance.CreateUIEntity(id);

            BaseWnd bw = null;

            // "wnd" builds a single sprite window and "wnds" builds a container with children. Any
            // other classType asserts and leads to a return of 0.
            switch (instance.Windows[ue.WID].classType)
            { 
                case "wnd":
                    bw = instance.CreateWnd(ue.WID);
                    break;
                case "wnds":
                    bw = instance.CreateWnds(ue.WID);
                    break;
                default:
                    DebugUtils.Assert(false, "Unhanlded " + instance.Windows[ue.WID].classType);
                    break; 
            }

            if (bw != null)
            {
                // The window takes the entity's EID, is attached to the caller's container and
                // registered under that EID, and the EID is returned to the caller.
                bw.EID = ue.EID;
                bw.HandleAddContainer(container);

                DWUIManager.Instance.RegisterWnd(bw.EID, bw);

                return bw.EID;
            }

            return 0; ;
        }

        /// <summary>
        /// The sprite uses the icon attribute as its element name. Its rect comes from the sprite's
        /// own position and reported size, not from the XML width and height.
        /// </summary>
        private Wnd CreateWnd(uint id)
        {
            Wnd wnd = new Wnd();

			FSprite sprite = new FSprite(Windows[id].icon);
			
			sprite.anchorX = Windows[id].anx;
			sprite.anchorY = Windows[id].any;
			
			sprite.x = Windows[id].x;
			sprite.y = Windows[id].y;

            sprite.scaleX = Windows[id].scaleX;
            sprite.scaleY = Windows[id].scaleY;
			
			sprite.alpha = Windows[id].alpha;

			wnd.node = sprite;
			
			Rect rect = new Rect(sprite.x, sprite.y, sprite.width, sprite.height);
			
			wnd.rect = rect;

            return wnd;
        }

        /// <summary>
        /// The children are created through CreateUI into this container, so each child id goes
        /// through the same lookup and class dispatch. A child id missing from Windows adds 0 to
        /// childEIDs. Child ids must not lead back to an ancestor, or the recursion never ends.
        /// </summary>
        private Wnds CreateWnds(uint id)
        {
            Wnds wnds = new Wnds();

            FContainer fContainer = new FContainer();
            fContainer.shouldSortByZ = true;

            fContainer.x = Windows[id].x;
            fContainer.y = Windows[id].y;

            foreach (uint childID in Windows[id].Childs)
            {
                uint childEID = CreateUI(childID, fContainer);
                wnds.childEIDs.Add(childEID);
            }
            
            if (Windows[id].windowText != null)
            {
                wnds.text       = new FLabel("FontNicotine40", Windows[id].windowText.text);

                // width and height are uint, so halving them is integer division before the float
                // assignment. For example, height 45 gives y 22, and with width 200 the "center"
                // case gives x 100. "right" gives 200 minus the label's text width, so a 60-wide
                // text sits at x 140. "custom" uses the text element's own x, y and anchors.
                switch (Windows[id].windowText.lineup)
                {
                    case "left":
                        wnds.text.x = 0;
                        wnds.text.y = Windows[id].height / 2;
                        break;
                    case "center":
                        wnds.text.x = Windows[id].width / 2;
                        wnds.text.y = Windows[id].height / 2;
                        break;
                    case "right":
                        wnds.text.x = Windows[id].width - wnds.text.textRect.width;
                        wnds.text.y = Windows[id].height / 2;
                        break;
                    case "custom":
                        wnds.text.x = Windows[id].windowText.x;
                        wnds.text.y = Windows[id].windowText.y;
                        wnds.text.anchorX = Windows[id].windowText.anchorX;
                        wnds.text.anchorY = Windows[id].windowText.anchorY;
                        break;
                    default:
                        DebugUtils.Assert(false, "Unhanlded " + Windows[id].windowText.lineup);
                        break;
                }
                wnds.text.scale = Windows[id].windowText.scale;
                wnds.text.sortZ = 778f;
                fContainer.AddChild(wnds.text);
            }

            // GetUICommand finds the method whose attribute name equals the string, and
            // CreateDelegate binds it to this builder by that method's Name. The method's
            // signature must match the delegate type, or CreateDelegate throws. If no attribute
            // matches, GetUICommand returns null and reading .Name throws.
            if (Windows[id].start != string.Empty)
            {
                wnds.HandleStart += (BaseWnd.HandleStartDelegate)Delegate.CreateDelegate(typeof(BaseWnd.HandleStartDelegate), this, GetUICommand(Windows[id].start).Name);
            }

            if (Windows[id].update != string.Empty)
            {
                wnds.HandleUpdate += (BaseWnd.HandleUpdateDelegate)Delegate.CreateDelegate(typeof(BaseWnd.HandleUpdateDelegate), this, GetUICommand(Windows[id].update).Name);
            }

            if (Windows[id].action != string.Empty)
            {
                wnds.HandleAction += (BaseWnd.HandleActionDelegate)Delegate.CreateDelegate(typeof(BaseWnd.HandleActionDelegate), this, GetUICommand(Windows[id].action).Name);
            }

            if (Windows[id].touch != string.Empty)
            {
                wnds.HandleTouch += (BaseWnd.HandleTouchEVentDelegate)Delegate.CreateDelegate(typeof(BaseWnd.HandleTouchEVentDelegate), this, GetUICommand(Windows[id].touch).Name);
            }
            
            wnds.node = fContainer;
            // Unlike CreateWnd, the rect here takes its size from the XML width and height, since
            // a container has no size of its own.
            Rect rect = new Rect(fContainer.x, fContainer.y, Windows[id].width, Windows[id].height);
            wnds.rect = rect;
            
            return wnds;
        }

		/// <summary>
		/// GetMethods() without flags covers public instance and static methods, inherited ones
		/// included. The attribute check uses an exact type comparison, so subclasses of
		/// UIMethodAttribute are not matched. The first match in reflection order is returned, and
		/// null when none matches.
		/// </summary>
		private MethodInfo GetUICommand(string name)
		{
			MethodInfo[] methods = this.GetType().GetMethods();
			
			foreach(MethodInfo method in methods)
			{
				object[] attrs = method.GetCustomAttributes( true );
				
				foreach(object attr in attrs)
                {
                    if (attr.GetType() == typeof(UIMethodAttribute))
					{
                        if (((UIMethodAttribute)attr).Name == name)
                        {
                            return method;
                        }
					}
				}
			}
			
			return null;
		}

        [UIMethod("DeployHpHUD")]
        public void DeployHpHUD(BaseWnd MasterWnd, string[] paramters)
        {
            // The x offset is added to the node's current x, so repeated calls keep shifting it,
            // while y is set absolutely. With node.x 100 and parameters "20" and "300", the window
            // moves to (120, 350).
            MasterWnd.SetPosition(new Vector2(MasterWnd.node.x + float.Parse(paramters[0]), float.Parse(paramters[1])+50));
            MasterWnd.node.MoveToFront();
        }
        
        [UIMethod("ActHpHUD")]
        public void ActHpHUD(BaseWnd MasterWnd, string[] paramters)
        {
            // The parameters are current HP, maximum HP and the window id of the bar child, and
            // each must parse or the call throws.
            int currHp = int.Parse(paramters[0]);
            int maxHp = int.Parse(paramters[1]);
            uint childWid = uint.Parse(paramters[2]);
            Wnds EntityMasterWnd = (Wnds)MasterWnd;

			if (EntityMasterWnd.text != null)
			{
				EntityMasterWnd.text.text = currHp.ToString() + "/" + maxHp.ToString();
			}

            foreach (uint id in EntityMasterWnd.childEIDs)
            {
                // Found Wnd Child who has wid == childWid
                if (DWUIManager.Instance.UIEntities[id].WID == childWid)
                {
                    // For example, 30 of 120 HP gives a target scaleX of 0.25. A maxHp of 0 gives
                    // infinity or NaN from float division instead of an exception.
                    float scaleAfter = (float)currHp / (float)maxHp;

                    List<GoTween> tweens = Go.tweensWithTarget(DWUIManager.Instance.FindWndInstance(id).node, false);

                    // Pending tweens on the bar are finished first and then killed, so the bar
                    // starts from the previous target and rapid updates do not stack animations.
                    foreach (GoTween tween in tweens)
                    {
                        tween.complete();
                    }
                    
                    Go.killAllTweensWithTarget(DWUIManager.Instance.FindWndInstance(id).node);

                    GoTweenConfig hpConfig = Factory.PopConfig();
                    Factory.CreateGoTo(DWUIManager.Instance.FindWndInstance(id).node, 0.5f, hpConfig.floatProp("scaleX", scaleAfter, false).setEaseType(GoEaseType.Linear));
                    // The config comes from the factory's pool and is pushed back once the tween
                    // has been created from it.
                    Factory.PushConfig(hpConfig);
                }
            }
        }

        [UIMethod("ActTimeHUD")]
        public void ActTimeHUD(BaseWnd MasterWnd, string[] parameters)
        {
            // The parameters are the start time on the Time.time clock and the duration, both in
            // seconds.
            if (parameters.Length < 2)
                return;

            float battleStartTime = float.Parse(parameters[0]);
            float battleDuration = float.Parse(parameters[1]);

            // For example, start 10, duration 90 and Time.time 40.3 give 30.3 elapsed and 59.7
            // remaining, which "000" rounds and pads to "060". Elapsed time is capped at the
            // duration, so the count stops at 0. Math.Abs counts a start time ahead of Time.time
            // as time already passed.
            float timeValue =  Time.time - battleStartTime;
            timeValue = timeValue > battleDuration ? battleDuration : timeValue;
            float timeCount =  battleDuration - Math.Abs(timeValue);
            Wnds ChainMasterWnd = (Wnds)(MasterWnd);
            ChainMasterWnd.text.text = string.Format("{0:000}", timeCount);

            // Bands: 0 or less stops the effects and the blink chain, under 10 starts them, under
            // 60 turns the text yellow, and anything above uses the default colour.
            if (timeCount <= 0)
            { 
                StopTimeAttackEffect();

                if (colorRed2Yellow != null)
                {
                    colorRed2Yellow.destroy();
                    colorRed2Yellow = null;
                }
            }
            else if (timeCount < 10)
            {
                // IsPlayingEffect is set inside StartTimeAttackEffect, so the blink chain is built
                // only on the first call below 10 seconds. Later calls only ask
                // StartTimeAttackEffect to recreate missing sprites.
                if (!IsPlayingEffect)
                {
                    ChainMasterWnd.text.color = new Color(0.19215687f, 1f, 0.031372547f);

                    GoTween tween1 = Factory.CreateTween((ChainMasterWnd.text), 0.3f, Configs.Color2Red, null);

                    GoTweenConfig rConfig = Factory.PopConfig();
                    GoTween tween2 = Factory.CreateTween((ChainMasterWnd.text), 0.3f, rConfig.colorProp("color", new Color(0.19215687f, 1f, 0.031372547f), false), null); 
                    rConfig.returnToPool();

                    // 呼吸動畫
                    if (colorRed2Yellow != null)
                    { 
                        colorRed2Yellow.destroy();
                        colorRed2Yellow = null;
                    }

                    // Loops without end (-1 iterations) in ping-pong between the two colour
                    // tweens. Any previous chain is destroyed first, so only one blink chain runs
                    // at a time.
                    colorRed2Yellow = Factory.CreateTweenChain(Factory.CreateTweenCollectionConfig().setIterations(-1, GoLoopType.PingPong))
                                             .append(tween1)
                                             .append(tween2);
                    colorRed2Yellow.autoRemoveOnComplete = true;
                    colorRed2Yellow.play();
                }

                StartTimeAttackEffect();
            }
            else if (timeCount < 60)
            {
                // The comparison avoids setting the same colour again on every update call.
                if (ChainMasterWnd.text.color != Color.yellow)
                {
                    ChainMasterWnd.text.color = Color.yellow;
                }
            }
            else
            {
                if (ChainMasterWnd.text.color != new Color(0.19215687f, 1f, 0.031372547f))
                {
                    ChainMasterWnd.text.color = new Color(0.19215687f, 1f, 0.031372547f);
                }
            }
        }

        /// <summary>
        /// The running blink chain for the countdown; it is null when no chain is active.
        /// </summary>
        protected GoTweenChain colorRed2Yellow;

        protected FSprite TimeAttackBottomSprite = null;
        protected FSprite TimeAttackRightSprite = null;
        protected FSprite TimeAttackLeftSprite = null;
        /// <summary>
        /// Static, so the flag is shared by every builder instance, while the sprites belong to
        /// each instance. It guards both effect playback and building the blink chain.
        /// </summary>
        private static bool IsPlayingEffect = false;

        /// <summary>
        /// The sprites are created only in a LevelScene, and only those still null, all with alpha
        /// 0 in the battle foreground layer. By default the side bars are 350 wide with a -50
        /// vertical offset; on TYPE_0_56 they are 450 wide with offset 0. With the default offset,
        /// the top sprite sits at (320, 710) and the side anchors at y 635.
        /// </summary>
        protected void StartTimeAttackEffect()
        {
            LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;

            int sidebarW = 350;
            int sidebarH = 150;

            if (levelScene != null)
            {
                float verticalOffset = -50f;

                if (SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56)
                {
                    sidebarW = 450;
                    verticalOffset = 0f;
                }

                // 上方效果
                if (TimeAttackBottomSprite == null)
                {
                    TimeAttackBottomSprite = new FSprite(Futile.atlasManager.GetElementWithName("TimeAttack"));
                    TimeAttackBottomSprite.width = 640;
                    TimeAttackBottomSprite.height = sidebarH;
                    TimeAttackBottomSprite.SetPosition(new Vector2(320f, 760 + verticalOffset));
                    TimeAttackBottomSprite.alpha = 0f;
                    levelScene.battleFgLayer.AddChild(TimeAttackBottomSprite);
                }

                // 右方效果
                if (TimeAttackRightSprite == null)
                {
                    TimeAttackRightSprite = new FSprite(Futile.atlasManager.GetElementWithName("TimeAttack"));
                    TimeAttackRightSprite.rotation = -90;
                    TimeAttackRightSprite.width = sidebarW;
                    TimeAttackRightSprite.height = sidebarH;
                    TimeAttackRightSprite.anchorX = 0;
                    TimeAttackRightSprite.anchorY = 0;
                    TimeAttackRightSprite.SetPosition(new Vector2(640f, 685 + verticalOffset));
                    TimeAttackRightSprite.alpha = 0f;
                    levelScene.battleFgLayer.AddChild(TimeAttackRightSprite);
                }

                // 左方效果
                if (TimeAttackLeftSprite == null)
                {
                    TimeAttackLeftSprite = new FSprite(Futile.atlasManager.GetElementWithName("TimeAttack"));
                    TimeAttackLeftSprite.rotation = 90;
                    TimeAttackLeftSprite.width = sidebarW;
                    TimeAttackLeftSprite.height = sidebarH;
                    TimeAttackLeftSprite.anchorX = 1;
                    TimeAttackLeftSprite.anchorY = 0;
                    TimeAttackLeftSprite.SetPosition(new Vector2(0, 685 + verticalOffset));
                    TimeAttackLeftSprite.alpha = 0f;
                    levelScene.battleFgLayer.AddChild(TimeAttackLeftSprite);
                }
            }
            
            // Plays the "TimeAttack" effect once on each sprite that exists, then sets the flag so
            // that repeated calls do not replay it.
            if (!IsPlayingEffect)
            {
                if (TimeAttackBottomSprite != null)
                {
                    TimeAttackBottomSprite.width = 640;
                    TimeAttackBottomSprite.height = sidebarH;
                    EffectManager.Instance.PlayEffect("TimeAttack", TimeAttackBottomSprite.GetPosition(), TimeAttackBottomSprite);
                }
                 
                if (TimeAttackRightSprite != null)
                {
                    TimeAttackRightSprite.width = sidebarW;
                    TimeAttackRightSprite.height = sidebarH;
                    EffectManager.Instance.PlayEffect("TimeAttack", TimeAttackRightSprite.GetPosition(), TimeAttackRightSprite);
                }
                if (TimeAttackLeftSprite != null)
                {
                    TimeAttackLeftSprite.width = sidebarW;
                    TimeAttackLeftSprite.height = sidebarH;
                    EffectManager.Instance.PlayEffect("TimeAttack", TimeAttackLeftSprite.GetPosition(), TimeAttackLeftSprite);
                }
                
                IsPlayingEffect = true;
            }
        }

        /// <summary>
        /// The flag clears immediately, but the sprites are removed only when a 3-second delay
        /// chain completes. The references are nulled even if the current scene is no longer a
        /// LevelScene by then.
        /// </summary>
        protected void StopTimeAttackEffect()
        {
            if (IsPlayingEffect)
            {
                IsPlayingEffect = false;

                GoTweenChain chain = Factory.CreateTweenChain();
                chain.appendDelay(3.0f);
                chain.setOnCompleteHandler((AbstractGoTween tween) => {
                    LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;

                    if (levelScene != null)
                    {
                        levelScene.battleFgLayer.RemoveChild(TimeAttackBottomSprite);
                        levelScene.battleFgLayer.RemoveChild(TimeAttackRightSprite);
                        levelScene.battleFgLayer.RemoveChild(TimeAttackLeftSprite);
                    }

                    TimeAttackBottomSprite = null;
                    TimeAttackRightSprite = null;
                    TimeAttackLeftSprite = null;
                }
                );
                chain.play();
            }
        }
        

        [UIMethod("ActTurnHUD")]
        public void ActTurnHUD(BaseWnd MasterWnd, string[] parameters)
        {
            if (parameters.Length < 2)
            {
                return;
            }

            // The parameters are the current and maximum turn. The shown count is their absolute
            // difference, so max 10 and current 7 show 3 in yellow. A count of 0 or 1 is red, 2 to
            // 5 is yellow, and 6 or more is white.
            int currTurn = int.Parse(parameters[0]);
            int maxTurn = int.Parse(parameters[1]);
            int turnCount = Math.Abs(maxTurn - currTurn);
            Wnds ChainMasterWnd = (Wnds)(MasterWnd);
            ChainMasterWnd.text.text = turnCount.ToString();

            if (turnCount < 2)
            {
                if (ChainMasterWnd.text.color != Color.red)
                {
                    ChainMasterWnd.text.color = Color.red;
                }
            }
            else if (turnCount < 6)
            {
                if (ChainMasterWnd.text.color != Color.yellow)
                {
                    ChainMasterWnd.text.color = Color.yellow;
                }
            }
            else
            {
                if (ChainMasterWnd.text.color != Color.white)
                {
                    ChainMasterWnd.text.color = Color.white;
                }
            }
        }

        /// <summary>
        /// Static and starting at 0, so it is shared by all instances, and the first call with
        /// positive HP counts as a heal.
        /// </summary>
        private static int PreviousHp = 0;

        [UIMethod("ActPlayerHpHUD")]
        public void ActPlayerHpHUD(BaseWnd MasterWnd, string[] paramters)
        {
            int currHp = int.Parse(paramters[0]);
            int maxHp = int.Parse(paramters[1]);
            uint childWid = uint.Parse(paramters[2]);
            Wnds EntityMasterWnd = (Wnds)MasterWnd;

            if (EntityMasterWnd.text != null)
            {
                EntityMasterWnd.text.text = currHp.ToString() + "/" + maxHp.ToString();
            }
            
            foreach (uint id in EntityMasterWnd.childEIDs)
            {
                // Found Wnd Child who has wid == childWid
                if (DWUIManager.Instance.UIEntities[id].WID == childWid)
                {
                    // Same parameters and bar ratio as ActHpHUD. The tween lasts 500 ms, which is
                    // 0.5 seconds.
                    float scaleAfter = (float)currHp / (float)maxHp;
                    float animationTime = 500.0f / 1000.0f;

                    GoTweenConfig hpConfig = Factory.PopConfig();
                    Factory.CreateGoTo(DWUIManager.Instance.FindWndInstance(id).node, animationTime, hpConfig.floatProp("scaleX", scaleAfter, false).setEaseType(GoEaseType.Linear));
                    hpConfig.returnToPool();
                    
                    // Base point for the effects: the master's position plus the bar child's
                    // offset, raised by half the master rect's height.
                    Vector2 uiPos = new Vector2(MasterWnd.node.GetPosition().x + DWUIManager.Instance.FindWndInstance(id).node.x,
                        MasterWnd.node.GetPosition().y + DWUIManager.Instance.FindWndInstance(id).node.y + MasterWnd.rect.UnityRect.height * 0.5f);
                    
                    if (currHp - PreviousHp > 0)
                    {
                        // A heal places its effect half the master rect's width to the right of
                        // that base point.
                        Vector2 effectPos = new Vector2(uiPos.x + MasterWnd.rect.UnityRect.width * 0.5f, uiPos.y);
                        EffectManager.Instance.PlayEffect("BarHeal", effectPos, null);
                    }
                    else if (currHp - PreviousHp < 0)
                    {
                        PathParticleEffect pEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("BarHurt", null);


                        if (pEffect != null)
                        {
                            // The hurt path runs from the old fill edge to the new one. With width
                            // 400, max 100, previous 80 and current 50, it starts at x 320 and
                            // moves by -120 to x 200. This x is measured from 0, not from uiPos.x.
                            float originScale = (float)PreviousHp / (float)maxHp;
                            Vector2 effectPos = new Vector2(MasterWnd.rect.UnityRect.width * originScale, uiPos.y);
                            float changeAmount = MasterWnd.rect.UnityRect.width * (currHp - PreviousHp) / maxHp;

                            pEffect.EffectPosition = effectPos;
                            pEffect.AddTargetPosition(new Vector3(effectPos.x + changeAmount, effectPos.y, 0f));
                            pEffect.PlayEffect();
                        }
                    }

                    // Updated only when a child with the requested window id was found.
                    PreviousHp = currHp;
                }
            }
        }

        [UIMethod("GoPatch")]
        public void GoPatch(BaseWnd MasterWnd, FTouch touch)
        {
            // 玩家在教學關被引導時，不暫停遊戲
            if(UserData.Instance.data.UITutorialState == 1
                || UserData.Instance.data.UITutorialState == 2)
            {
                return;
            }

            // Only a LevelScene can be paused here, so any other scene ends the handler quietly.
            LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;

            if (levelScene == null)
            {
                return;
            }

            // 在 Level 的當中不應跳出提示框
            if (levelScene.lsFiniteStatMachine.CurrentStateID == 11
                || levelScene.lsFiniteStatMachine.CurrentStateID == 1
                || levelScene.lsFiniteStatMachine.CurrentStateID == 8)
            {
                return;
            }

            if (levelScene.CutInAnimation != null)
            {
                if (CharacterHeadAnimation.IsActive)
                {
                    return;
                }
            }
            // The level is paused before the box appears. YES sets the leave index, jumps state
            // and unpauses; NO just unpauses.
            levelScene.Pause(true);
            // The localized quit text is formatted with the current wave index and the level
            // count.
            UIMessageBox mbox = new UIMessageBox(string.Format(Localization.GetString("id_uicommand_quit"), levelScene.currWaveIndex, levelScene.LevelCount), UIMessageBox.ShowButton.YesNo);
            mbox.SetOnYES((UIObject obj) =>
                {
                    levelScene.pickedLeaveSceneIndex = 0x02;                    
                    levelScene.lsFiniteStatMachine.JumpToState(9, (StateInput)null);
                    levelScene.Pause(false);
                } );
            mbox.SetOnNO((UIObject obj) =>
                {
                    // The scene is read again at the time of the answer instead of using the
                    // captured one.
                    levelScene = SceneManager.instance.currentScene as LevelScene;
                    levelScene.Pause(false);
                } );

            // Placed in the level's top-most layer and moved to the front so it covers the battle.
            mbox.TargetContainer =  levelScene.topMostLayer;
            mbox.MoveToFront();
            mbox.Start(false, false);
        }

        [UIMethod("DialogStoryTouch")]
        public void DialogStoryTouch(BaseWnd MasterWnd, FTouch touch)
        {
            // Forwards the touch to the dialog story singleton; the window argument is not used,
            // here or in DialogStorySkip.
            DialogStorySys dsSys = Singleton<DialogStorySys>.Instance;
            dsSys.HandleTouch(touch);
        }
        
        [UIMethod("DialogStorySkip")]
        public void DialogStorySkip(BaseWnd MasterWnd, FTouch touch)
        {
            DialogStorySys dsSys = Singleton<DialogStorySys>.Instance;
            dsSys.RunSkip();
        }
    }
}
