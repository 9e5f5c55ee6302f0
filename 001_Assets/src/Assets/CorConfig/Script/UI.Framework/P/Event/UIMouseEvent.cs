/*
 * Defines a touch event that carries a phase and a point, and a handler that routes each such
 * event to one of four events, chosen by the phase. The handler gets its bindings from XML. On
 * load, each child tagged with a phase name supplies an "action" string; it is recorded, resolved
 * to a target object and method, and added as a delegate. An optional "sound" attribute is
 * recorded for the same phase. Saving writes the recorded names back as child nodes, with the
 * matching sound when one is present. Clone copies the subscriber lists and builds new
 * dictionaries, so the copy's maps change independently of the source.
 */
using UnityEngine;

using GalriVo.Utility;
using GalriVo.Utility.Tools;

using System.Collections.Generic;
using System.Reflection;

namespace GalriVo.UIFramework
{
    /// <summary>
    /// Created as a targeted event (IsBroadCast false) rather than a broadcast.
    /// </summary>
    public class UIMouseEvent : UIEvent
    {
        public UIMouseEvent(MouseStates state, Vector2 point)
        {
            State = state;
            MousePoint = point;
            IsBroadCast = false;
        }

        public MouseStates State
        {
            get;
            set;
        }

        public Vector2 MousePoint
        {
            get;
            set;
        }

        /// <summary>
        /// Matches typeof(UIMouseEvent).Name, which is the HandleEventName that UIMouseEventHandler
        /// reports.
        /// </summary>
        public override string Name
        {
            get
            {
                return @"UIMouseEvent";
            }
        }

        /// <summary>
        /// Each state selects exactly one of the handler's four events in HandleEvent.
        /// </summary>
        public enum MouseStates
        {
            TouchBegan,
            TouchMoved,
            TouchEnded,
            TouchCancelled,
        }
    };

    public class UIMouseEventHandler : UIEventHandler
    {
        public UIMouseEventHandler()
        {
        }

        /// <summary>
        /// The event fields are copied directly; the two maps are copied into new dictionaries, and
        /// only when the source has them.
        /// </summary>
        public UIMouseEventHandler(UIMouseEventHandler rhs)
        {
            OnTouchBegan = rhs.OnTouchBegan;
            OnTouchMoved = rhs.OnTouchMoved;
            OnTouchEnded = rhs.OnTouchEnded;
            OnTouchCancelled = rhs.OnTouchCancelled;
            if (rhs.EventNameMaps != null)
                EventNameMaps = new Dictionary<string, string>(rhs.EventNameMaps);
            if (rhs.SoundEventResources != null)
                SoundEventResources = new Dictionary<string, string>(rhs.SoundEventResources);
        }

        public override UIEventHandler Clone()
        {
            return new UIMouseEventHandler(this);
        }

        public delegate void HandleTouchBeganDelegate(UIObject receiver, UIMouseEvent uiEvent);

        public delegate void HandleTouchCancelledDelegate(UIObject receiver, UIMouseEvent uiEvent);

        public delegate void HandleTouchEndedDelegate(UIObject receiver, UIMouseEvent uiEvent);

        public delegate void HandleTouchMovedDelegate(UIObject receiver, UIMouseEvent uiEvent);

        /// <summary>
        /// Filled by Serialize on load, where each resolved action adds one subscriber, or by
        /// direct subscription.
        /// </summary>
        public event HandleTouchBeganDelegate OnTouchBegan;

        public event HandleTouchMovedDelegate OnTouchMoved;

        public event HandleTouchEndedDelegate OnTouchEnded;

        public event HandleTouchCancelledDelegate OnTouchCancelled;

        /// <summary>
        /// On save, each EventNameMaps entry becomes a child whose tag is the key and whose
        /// "action" is the value. A "sound" attribute is added only when SoundEventResources holds
        /// a non-empty value for the same key.
        /// </summary>
        public override bool Serialize(XMLNode node, bool isSaving)
        {
            if (isSaving)
            {
                if (EventNameMaps != null)
                {
                    foreach (KeyValuePair<string, string> item in EventNameMaps)
                    {
                        XMLNode childNode = new XMLNode();
                        if (childNode != null)
                        {
                            childNode.tagName = item.Key;
                            childNode.attributes[@"action"] = item.Value;
                            node.children.Add(childNode);

                            if (SoundEventResources != null)
                            {
                                string sResource;
                                // When the key is missing, TryGetValue leaves sResource null, and
                                // the IsNullOrEmpty check then skips it.
                                SoundEventResources.TryGetValue(item.Key, out sResource);
                                if (!string.IsNullOrEmpty(sResource))
                                {
                                    childNode.attributes[@"sound"] = sResource;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Tags other than the four phase names are skipped; the four branches differ only
                // in the phase they bind.
                foreach (XMLNode child in node.children)
                {
                    if (child.tagName == @"OnTouchBegan")
                    {
                        string sAction = child.attributes[@"action"];
                        if (sAction != null)
                        {
                            // The action is recorded even if it cannot be resolved, so a later
                            // save still writes it.
                            AddEventName(@"OnTouchBegan", sAction);

                            MethodInfo targetMethodInfo = null;
                            object targetObject = null;
                            if (GetTargetAndMethodByGivenString(sAction, out targetObject, out targetMethodInfo))
                            {
                                // Delegate.CreateDelegate binds the method by name on the target
                                // object, and it throws if no method matching (UIObject,
                                // UIMouseEvent) is found. Because of +=, loading the same node
                                // twice adds the subscriber twice.
                                OnTouchBegan += (HandleTouchBeganDelegate)HandleTouchBeganDelegate.CreateDelegate(typeof(HandleTouchBeganDelegate), targetObject, targetMethodInfo.Name);
                            }
                        }
                        // The sound is read whether or not an action was present; sAction is
                        // reused to hold it.
                        if (child.attributes.TryGetValue(@"sound", out sAction))
                        {
                            AddSound(@"OnTouchBegan", sAction);
                        }
                    }
                    else if (child.tagName == @"OnTouchMoved")
                    {
                        string sAction = child.attributes[@"action"];
                        if (sAction != null)
                        {
                            AddEventName(@"OnTouchMoved", sAction);

                            MethodInfo targetMethodInfo = null;
                            object targetObject = null;
                            if (GetTargetAndMethodByGivenString(sAction, out targetObject, out targetMethodInfo))
                            {
                                OnTouchMoved += (HandleTouchMovedDelegate)HandleTouchMovedDelegate.CreateDelegate(typeof(HandleTouchMovedDelegate), targetObject, targetMethodInfo.Name);
                            }
                        }
                        if (child.attributes.TryGetValue(@"sound", out sAction))
                        {
                            AddSound(@"OnTouchMoved", sAction);
                        }
                    }
                    else if (child.tagName == @"OnTouchEnded")
                    {
                        string sAction = child.attributes[@"action"];
                        if (sAction != null)
                        {
                            AddEventName(@"OnTouchEnded", sAction);

                            MethodInfo targetMethodInfo = null;
                            object targetObject = null;
                            if (GetTargetAndMethodByGivenString(sAction, out targetObject, out targetMethodInfo))
                            {
                                OnTouchEnded += (HandleTouchEndedDelegate)HandleTouchEndedDelegate.CreateDelegate(typeof(HandleTouchEndedDelegate), targetObject, targetMethodInfo.Name);
                            }
                        }
                        if (child.attributes.TryGetValue(@"sound", out sAction))
                        {
                            AddSound(@"OnTouchEnded", sAction);
                        }
                    }
                    else if (child.tagName == @"OnTouchCancelled")
                    {
                        string sAction = child.attributes[@"action"];
                        if (sAction != null)
                        {
                            AddEventName(@"OnTouchCancelled", sAction);

                            MethodInfo targetMethodInfo = null;
                            object targetObject = null;
                            if (GetTargetAndMethodByGivenString(sAction, out targetObject, out targetMethodInfo))
                            {
                                OnTouchCancelled += (HandleTouchCancelledDelegate)HandleTouchCancelledDelegate.CreateDelegate(typeof(HandleTouchCancelledDelegate), targetObject, targetMethodInfo.Name);
                            }
                        }
                        if (child.attributes.TryGetValue(@"sound", out sAction))
                        {
                            AddSound(@"OnTouchCancelled", sAction);
                        }
                    }
                }
            }
            // The result of Serialize in both directions is whatever Publish returns.
            return Publish(node, isSaving);
        }

        public override bool Publish(XMLNode node, bool isSaving)
        {
            return true;
        }

        public override string HandleEventName
        {
            get
            {
                return typeof(UIMouseEvent).Name;
            }
        }

        /// <summary>
        /// Only events whose exact runtime type is UIMouseEvent are handled, so subclasses are
        /// ignored. Each phase invokes its own event with this handler's Receiver, and a phase with
        /// no subscribers does nothing.
        /// </summary>
        public override void HandleEvent(UIEvent uiEvent)
        {
            if (uiEvent.GetType() == typeof(UIMouseEvent))
            {
                UIMouseEvent theEvent = (UIMouseEvent)uiEvent;
                switch (((UIMouseEvent)uiEvent).State)
                {
                    case UIMouseEvent.MouseStates.TouchBegan:
                        {
                            if (OnTouchBegan != null)
                                OnTouchBegan(Receiver, theEvent);
                        }
                        break;

                    case UIMouseEvent.MouseStates.TouchMoved:
                        {
                            if (OnTouchMoved != null)
                                OnTouchMoved(Receiver, theEvent);
                        }
                        break;

                    case UIMouseEvent.MouseStates.TouchEnded:
                        {
                            if (OnTouchEnded != null)
                                OnTouchEnded(Receiver, theEvent);
                        }
                        break;

                    case UIMouseEvent.MouseStates.TouchCancelled:
                        {
                            if (OnTouchCancelled != null)
                                OnTouchCancelled(Receiver, theEvent);
                        }
                        break;
                }
            }
        }
    }
}
