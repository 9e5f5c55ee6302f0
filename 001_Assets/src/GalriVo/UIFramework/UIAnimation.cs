using System;

using UnityEngine;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// Animation class
	/// </summary>
	public class UIAnimation
	{
        public delegate void HandleActionDelegate();

		#region Member Variables
        /// <summary>
        /// GoTween configuration.
        /// </summary>
        private GoTweenConfig m_Configuration = null;

        /// <summary>
        /// GoTween.
        /// </summary>
        private GoTween m_Tween = null;

        /// <summary>
        /// For loop type.
        /// </summary>
        private GoLoopType m_IterateLoopType;
		#endregion
		
		#region Consturctors
        /// <summary>
        /// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIAnimation"/> class.
        /// </summary>
		public UIAnimation ()
		{
            // Get a config from the pool
            m_Configuration = Factory.PopConfig ();

            // Init env.
            ObjectFinder = null;
            // Defaults: zero duration, a single iteration restarting from the beginning, no delay.
            Duration = 0.0f;
            Tween_LoopType = GoLoopType.RestartFromBeginning;
            Tween_LoopCount = 1;
            DelayTime = 0.0f;
		}
        
        /// <summary>
        /// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIAnimation"/> class.
        /// </summary>
        /// <param name="rhs">Rhs.</param>
        public UIAnimation(UIAnimation rhs)
		{
            // Get a config from the pool, cloned from the source config.
            m_Configuration = Factory.PopWithClone(rhs.m_Configuration);

            // Init env.
            ObjectFinder = null;
            // Init members' value
            Duration = rhs.Duration;
            // The clone gets its own pooled config but no tween, no OnAction handler and no object
            // finder; Apply must run before it can animate.
            Tween_LoopType = rhs.Tween_LoopType;
            Tween_LoopCount = rhs.Tween_LoopCount;
            DelayTime = rhs.DelayTime;
        }
        #endregion

		#region Public Event
        /// <summary>
        /// Gets or sets the on action.
        /// </summary>
        /// <value>
        /// The on action.
        /// </value>
        public event HandleActionDelegate OnAction = null;
		#endregion

		#region Public Properties
        /// <summary>
        /// Gets or sets the name of the animation.
        /// </summary>
        /// <value>
        /// The animation name.
        /// </value>
		public string Name { get; set; }

        /// <summary>
        /// Gets or sets the duration of animation.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public float Duration { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is loop forever.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is loop forever; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoopForever
        {
            // Reads the pooled config, not Tween_LoopCount; the two agree only after Apply has
            // passed the count to setIterations.
            get { return m_Configuration.iterations == -1; }
            private set { }
        }

        /// <summary>
        /// Gets or sets the loop type.
        /// </summary>
        /// <value>
        /// The loop type.
        /// </value>
        public GoLoopType Tween_LoopType { get; set; }

        /// <summary>
        /// Gets or sets the loop count.
        /// </summary>
        /// <value>
        /// The loop count.
        /// </value>
        public int Tween_LoopCount { get; set; }

        /// <summary>
        /// Gets the tween animation.
        /// </summary>
        public GoTween TweenAnim
        {
            get { return m_Tween; }
        }

        /// <summary>
        /// Gets or sets the delay time.
        /// </summary>
        /// <value>
        /// The delay time.
        /// </value>
        public float DelayTime { get; set; }

        /// <summary>
        /// Gets or sets the object finder.
        /// </summary>
        public AnimateObjectFinderInterface ObjectFinder { get; set; }

        /// <summary>
        /// The config returns to the pool only when the garbage collector finalizes this object;
        /// Destroy releases the tween but not the config.
        /// </summary>
        ~UIAnimation()
        {
            Factory.PushConfig(m_Configuration);
            m_Configuration = null;
        }
        #endregion

		#region Master Functions
        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public void Destroy()
        {
            if(m_Tween != null)
            {
                m_Tween.destroy();
                m_Tween = null;
            }
        }

        /// <summary>
        /// Apply the specified UI object.
        /// </summary>
        /// <param name="uiObject">User interface object.</param>
        public bool Apply(UIObject uiObject)
        {
            // Clear the old one.
            if( m_Tween != null )
            {
                // The previous tween is destroyed first so a repeated Apply does not leave the old
                // one running.
                m_Tween.destroy();
                m_Tween = null;
            }

            // Loop count and type reach the config here, at apply time, so values changed after
            // Serialize still take effect.
            m_Configuration.setIterations(Tween_LoopCount, Tween_LoopType);
            m_Tween = Factory.CreateTween(uiObject, Duration, m_Configuration);
			if (m_Tween != null)
			{
				// OnAction is read when the tween completes, so a handler assigned after Apply is
				// still called.
				m_Tween.setOnCompleteHandler((t) => {
					if(null != OnAction)
                    	OnAction();
				});

	            return true;
			}

            // False means the factory produced no tween for this object.
            return false;
		}
        
        /// <summary>
        /// Publish the specified XMLNode node.
        /// </summary>
        /// <returns><c>true</c>, if publish was successfully, <c>false</c> otherwise.</returns>
        /// <param name="node">XML node.</param>
        /// <param name="isSaving">If set to <c>true</c> is saving.</param>
        public bool Publish(XMLNode node, bool isSaving)
        {
            // Saving is a no-op and still reports success.
            if (isSaving)
            {}
            else
            {
                // Reset ActionKey.
                string str_value = null;
                if (node.attributes.TryGetValue("object", out str_value))
                {
                    if (null != ObjectFinder)
                    {
						object obj_value = ObjectFinder.GetAnimateObjectByName(str_value);
						if (null != obj_value)
						{
                            // A tween is built only when the node names an object and ObjectFinder
                            // resolves it; otherwise m_Tween keeps whatever it held.
                            m_Tween = Factory.CreateTween(obj_value, Duration, m_Configuration);
						}
                    }
                }
                
                // Reset OnAction function.
                if (node.attributes.TryGetValue("on_complete", out str_value))
                {
                    System.Reflection.MethodInfo method_info = null;
                    object object_given_method = null;
                    // The method must match HandleActionDelegate (no parameters, void return) or
                    // CreateDelegate throws; if the string cannot be resolved, OnAction keeps its
                    // previous value.
                    if (UIClassMethodStringExtractor.GetTargetAndMethodByGivenString(str_value, out object_given_method, out method_info))
                    {
                        // Cast object to method.
                        OnAction = (HandleActionDelegate)Delegate.CreateDelegate(typeof(HandleActionDelegate), 
						                                                  object_given_method, method_info.Name);
                    }

					// The completion handler is attached only when on_complete is present and a
					// tween exists.
					if( null != m_Tween )
					{
						m_Tween.setOnCompleteHandler((t) => {
							if(null != OnAction)
			                    OnAction();
						});
					}
                }
            }

            return true;
        }

        /// <summary>
        /// Clone a Animation.
        /// </summary>
        /// <returns>The cloned animation.</returns>
        public UIAnimation Clone()
        {
            return new UIAnimation(this);
        }

        /// <summary>
        /// Serialize the specified XMLNode node.
        /// </summary>
        /// <returns><c>true</c>, if serialize was successfully, <c>false</c> otherwise.</returns>
        /// <param name="node">XML node.</param>
        /// <param name="isSaving">If set to <c>true</c> is saving.</param>
        public bool Serialize(XMLNode node, bool isSaving)
        {
            if (isSaving)
            {}
            else
            {
                // Name.
                string str_value = node.attributes["name"];
                // Name is left unchanged when the attribute is absent.
                if (null != str_value)
                {
                    Name = str_value;
                }

                // Delay time.
                if (node.attributes.TryGetValue("delay_time", out str_value))
                {
                   // The delay goes into the config only; DelayTime is not changed here.
                   m_Configuration.setDelay(Convert.ToSingle(str_value));
                }

                // Duration.
                if (node.attributes.TryGetValue("duration", out str_value))
                {
                    Duration = Convert.ToSingle(str_value);
                }

                // Iterations.
                if (node.attributes.TryGetValue("loop", out str_value))
                {
                    // Kept in Tween_LoopCount only; it reaches the config when Apply calls
                    // setIterations.
                    Tween_LoopCount = Convert.ToInt32(str_value);
                }

                // Is loop forever.
                if (node.attributes.TryGetValue("loop_forever", out str_value))
                {
                }

                // Iteration type.
                if (node.attributes.TryGetValue("loop_type", out str_value))
                {
                    Tween_LoopType = GoLoopType.PingPong;
                    // 0 or below gives PingPong, 1 or above gives RestartFromBeginning; for
                    // example "0" is PingPong and "2" is RestartFromBeginning. A non-numeric value
                    // throws FormatException.
                    if (Convert.ToInt32(str_value) >= 1)
                    {
                        Tween_LoopType = GoLoopType.RestartFromBeginning;
                    }
                }

                // EaseType.
                if (node.attributes.TryGetValue("ease_type", out str_value))
                {
                    // Enum.Parse is case-sensitive and throws for a name that is not a GoEaseType
                    // member.
                    m_Configuration.setEaseType( (GoEaseType)Enum.Parse(typeof(GoEaseType), str_value) );
                }

                foreach (XMLNode nodeChild in node.children)
                {
                    if (nodeChild.tagName == "UIAnimationKey")
                    {
                        UIAnimationKey animationKey = new UIAnimationKey();
                        
                        // The key's Serialize returns true even when it built no property.
                        if( animationKey.Serialize(nodeChild, isSaving) )
                        {
                            m_Configuration.addTweenProperty(animationKey.Property);
                        }
                    }
                }
            }

            // Loading always runs both passes on the same node: configuration here, then tween
            // creation and on_complete binding in Publish.
            return Publish(node, isSaving);
        }
		#endregion
    }
}
