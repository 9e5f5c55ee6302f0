/*
 * Binds button press, release and cancel events to handler methods named in layout XML, and plays
 * an optional sound for each. When loading, Serialize reads child nodes named after the three
 * events and records each "action" string and "sound" name in the inherited maps. It then resolves
 * the action through reflection to a registered instance and method, and subscribes a delegate to
 * it. When saving, it writes those maps back as one child node per event name. HandleEvent
 * dispatches a UIButtonEvent by its state to the matching delegate, passing the Receiver, and then
 * plays that event's sound.
 */
using System;
using System.Collections.Generic;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
    public class UIButtonEventHandler : UIEventHandler
    {
        /// <summary>
        /// All three delegate types share one signature, so a method resolved by reflection must
        /// take a single UIObject and return void to bind to any of them.
        /// </summary>
        public delegate void HandleButtonDownDelegate(UIObject receiver);
        public delegate void HandleButtonUpDelegate(UIObject receiver);
        public delegate void HandleButtonCancelledDelegate(UIObject receiver);
        public event HandleButtonDownDelegate OnButtonDown;
        public event HandleButtonUpDelegate OnButtonUp;
        public event HandleButtonCancelledDelegate OnButtonCancelled;

        public UIButtonEventHandler()
        {
        }

        /// <summary>
        /// Copy constructor used by Clone. Delegate fields are copied by reference, and since
        /// delegates are immutable, a later += on either handler does not affect the other. The
        /// name and sound maps get new dictionaries, so edits to one copy's maps do not reach the
        /// other. Receiver is not copied and stays null from the base constructor.
        /// </summary>
        public UIButtonEventHandler(UIButtonEventHandler rhs)
        {
            this.OnButtonDown = rhs.OnButtonDown;
            this.OnButtonUp = rhs.OnButtonUp;
            this.OnButtonCancelled = rhs.OnButtonCancelled;

            if (rhs.EventNameMaps != null)
                EventNameMaps = new Dictionary<string, string>(rhs.EventNameMaps);

            if (rhs.SoundEventResources != null)
                SoundEventResources = new Dictionary<string, string>(rhs.SoundEventResources);
        }

        public override UIEventHandler Clone()
        {
            return new UIButtonEventHandler(this);
        }

        #region Serialization
        /// <summary>
        /// On save, only events present in EventNameMaps are written, so a sound with no action
        /// entry is not saved. On load, a missing child node or attribute is simply skipped.
        /// </summary>
        public override bool Serialize(XMLNode node, bool isSaving)
        {
            if (isSaving)
            {
                if (EventNameMaps != null)
                {
                    // Each entry becomes a child node whose tag is the event name, with an
                    // "action" attribute holding the Class.Method string and, when one is mapped,
                    // a "sound" attribute.
                    foreach (KeyValuePair<string, string> pair in EventNameMaps)
                    {
                        XMLNode child = new XMLNode();
                        if (child != null)
                        {
                            child.tagName = pair.Key;
                            child.attributes["action"] = pair.Value;
                            node.children.Add(child);

                            if (SoundEventResources != null)
                            {
                                string soundName;
                                // TryGetValue leaves soundName null when the event has no sound,
                                // and the empty check below then skips it.
                                SoundEventResources.TryGetValue(pair.Key, out soundName);
                                if (string.IsNullOrEmpty(soundName) == false)
                                {
                                    child.attributes["sound"] = soundName;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                XMLNode child;
                string contents;
                System.Object classInstance;
                System.Reflection.MethodInfo method;

                child = node.FindChildNode("OnButtonDown");
                if (child != null)
                {
                    if (child.attributes.TryGetValue("action", out contents))
                    {
                        // The action name is recorded even if it later fails to resolve, so a save
                        // still writes it back; if the name is already mapped, the first one is
                        // kept.
                        AddEventName("OnButtonDown", contents);

                        method = null;
                        classInstance = null;
                        // Resolution succeeds only when the string contains a dot, the class has a
                        // public method tagged with a matching UIMethodAttribute name, and an
                        // instance is registered under the class part; otherwise no delegate is
                        // added.
                        if (GetTargetAndMethodByGivenString(contents, out classInstance, out method))
                        {
                            // CreateDelegate is given method.Name, the real C# method name, rather
                            // than the attribute name from the XML; it throws if that method does
                            // not fit the delegate signature.
                            OnButtonDown += (HandleButtonDownDelegate)Delegate.CreateDelegate(typeof(HandleButtonDownDelegate), classInstance, method.Name);
                        }
                    }

                    if (child.attributes.TryGetValue("sound", out contents))
                    {
                        AddSound("OnButtonDown", contents);
                    }
                }

                child = node.FindChildNode("OnButtonUp");
                if (child != null)
                {
                    if (child.attributes.TryGetValue("action", out contents))
                    {
                        AddEventName("OnButtonUp", contents);

                        method = null;
                        classInstance = null;
                        if (GetTargetAndMethodByGivenString(contents, out classInstance, out method))
                        {
                            OnButtonUp += (HandleButtonUpDelegate)Delegate.CreateDelegate(typeof(HandleButtonUpDelegate), classInstance, method.Name);
                        }
                    }

                    if (child.attributes.TryGetValue("sound", out contents))
                    {
                        AddSound("OnButtonUp", contents);
                    }
                }

                child = node.FindChildNode("OnButtonCancelled");
                if (child != null)
                {
                    if (child.attributes.TryGetValue("action", out contents))
                    {
                        AddEventName("OnButtonCancelled", contents);

                        method = null;
                        classInstance = null;
                        if (GetTargetAndMethodByGivenString(contents, out classInstance, out method))
                        {
                            OnButtonCancelled += (HandleButtonCancelledDelegate)Delegate.CreateDelegate(typeof(HandleButtonCancelledDelegate), classInstance, method.Name);
                        }
                    }

                    if (child.attributes.TryGetValue("sound", out contents))
                    {
                        AddSound("OnButtonCancelled", contents);
                    }
                }
            }
            // Publish here returns true, so Serialize reports success whatever the node contained.
            return Publish(node, isSaving);
        }

        public override bool Publish(XMLNode node, bool isSaving)
        {
            return true;
        }
        #endregion

        #region IUIEventHandler Members

        public override string HandleEventName
        {
            // The handler advertises the UIButtonEvent type name, while HandleEvent itself checks
            // the exact runtime type.
            get { return typeof(UIButtonEvent).Name; }
        }

        public override void HandleEvent(UIEvent uiEvent)
        {
            // This is an exact type comparison, so an instance of a subclass of UIButtonEvent is
            // ignored here.
            if (uiEvent.GetType() == typeof(UIButtonEvent))
            {
                UIButtonEvent buttonEvent = (UIButtonEvent)uiEvent;
                switch (buttonEvent.State)
                {
                    case UIButtonEvent.ButtonStates.ButtonDown:
                        {
                            if (OnButtonDown != null)
                            {
                                // Listeners receive Receiver, which is null unless the owner has
                                // assigned it.
                                OnButtonDown(Receiver);
                            }
                            // The sound plays whether or not any listener is subscribed; PlaySound
                            // does nothing when no sound is mapped for the event.
                            PlaySound("OnButtonDown");
                        }
                        break;
                    case UIButtonEvent.ButtonStates.ButtonUp:
                        {
                            if (OnButtonUp != null)
                            {
                                OnButtonUp(Receiver);
                            }
                            PlaySound("OnButtonUp");
                        }
                        break;
                    case UIButtonEvent.ButtonStates.ButtonCancelled:
                        {
                            if (OnButtonCancelled != null)
                            {
                                OnButtonCancelled(Receiver);
                            }
                            PlaySound("OnButtonCancelled");
                        }
                        break;
                }
            }
        }

        #endregion
    }
}
