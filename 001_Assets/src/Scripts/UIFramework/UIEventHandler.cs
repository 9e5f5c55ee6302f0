/*
 * Base for handlers that react to UI events on behalf of a Receiver. Each handler carries two
 * string maps keyed by event name: one holds the handler method string and the other a sound
 * resource name. Subclasses fill these maps during Serialize with AddEventName and AddSound, and
 * resolve methods through the wrappers around the static extractor. They call PlaySound when
 * handling an event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
    public abstract class UIEventHandler : UISerializable
    {
        public Dictionary<string, string> SoundEventResources;
        public Dictionary<string, string> EventNameMaps;

        public abstract UIEventHandler Clone();

        public UIEventHandler() : base()
        {
            Receiver = null;
        }

        /// <summary>
        /// Subclasses override this to name the event type they handle.
        /// </summary>
        public virtual string HandleEventName { get { return typeof(UIEvent).Name; } }

        #region Properties
        public UIObject Receiver { get; set; }
        #endregion

        #region Virtual methods
        public virtual void HandleEvent(UIEvent uiEvent)
        {
        }
        #endregion

        #region Serializable
        public virtual bool Serialize(XMLNode node, bool isSaving)
        {
            return Publish(node, isSaving);
        }

        public virtual bool Publish(XMLNode node, bool isSaving)
        {
            return true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// These instance wrappers only forward to the static extractor and copy its out values, so
        /// subclasses can call them without a class prefix.
        /// </summary>
        public bool ExtractClassAndMethod(string classMethod, out string className, out string methodName)
        {
            string cname;
            string mname;
            bool b = UIClassMethodStringExtractor.ExtractClassAndMethod(classMethod, out cname, out mname);
            className = cname;
            methodName = mname;
            return b;
        }

        public MethodInfo GetEventHandlerDelegatorByName(string className, string methodName)
        {
            return UIClassMethodStringExtractor.GetEventHandlerDelegatorByName(className, methodName);
        }

        public bool GetTargetAndMethodByGivenString(string classMethod, out object target, out MethodInfo method)
        {
            System.Object obj;
            MethodInfo mi;
            bool b = UIClassMethodStringExtractor.GetTargetAndMethodByGivenString(classMethod, out obj, out mi);
            target = obj;
            method = mi;
            return b;
        }

        /// <summary>
        /// Creates the map on first use; a second name for the same event is ignored, so the first
        /// mapping stays.
        /// </summary>
        public void AddEventName(string eventName, string delegateName)
        {
            if (EventNameMaps == null)
            {
                EventNameMaps = new Dictionary<string, string>();
            }

            if (!EventNameMaps.ContainsKey(eventName))
                EventNameMaps.Add(eventName, delegateName);
        }

        /// <summary>
        /// Unlike AddEventName, a repeated event replaces the earlier sound.
        /// </summary>
        public void AddSound(string eventName, string sfxResourceName)
        {
            if (SoundEventResources == null)
            {
                SoundEventResources = new Dictionary<string, string>();
            }

            if (!SoundEventResources.ContainsKey(eventName))
                SoundEventResources.Add(eventName, sfxResourceName);
            else
                SoundEventResources[eventName] = sfxResourceName;
        }

        protected void PlaySound(string eventName)
        {
            // Returns without effect when the map is missing or has no sound for this event.
            if (SoundEventResources == null || !SoundEventResources.ContainsKey(eventName))
                return;

            SeedSoundManager.PlaySound(SoundEventResources[eventName], 1.0f);
        }

        #endregion
    }
}
