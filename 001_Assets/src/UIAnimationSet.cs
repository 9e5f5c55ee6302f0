using System;
using System.Collections.Generic;

using GalriVo.Utility.GoKitTween;

namespace GalriVo.UIFramework
{
    /// <summary>
    /// Ui animation set.
    /// </summary>
    public class UIAnimationSet
    {
        #region Member Variables
        /// <summary>
        /// The animation list.
        /// </summary>
        private GoTweenChain m_AnimationChain = null;

        /// <summary>
        /// The ease type.
        /// </summary>
        private GoEaseType m_EaseType;

        /// <summary>
        /// The iterate loop type.
        /// </summary>
        private GoLoopType m_IterateLoopType;

        /// <summary>
        /// The animation list.
        /// </summary>
        private List<UIAnimation> m_AnimationList = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIAnimationSet"/> class.
        /// </summary>
        /// <param name="isLoopForever">Is loop forever.</param>
        public UIAnimationSet(bool isLoopForever)
        {
            // Create tween container; when looping infinitely it is not auto removed.
            if (isLoopForever)
            {
                // An iteration count of -1 repeats forever. Auto-removal is off so the chain
                // survives completion, which means it must be released through Destroy or
                // RemoveAnimationSet.
                var config = Factory.CreateTweenCollectionConfig().setIterations(-1);
                m_AnimationChain = Factory.CreateTweenChain(config);
                m_AnimationChain.autoRemoveOnComplete = false;
            }
            else
            {
                m_AnimationChain = Factory.CreateTweenChain();
            }

            // Init env.
            ObjectFinder = null;
            RunIt = true;
            // This only records the flag; the chain's config is fixed above and does not follow
            // later changes.
            IsLoopForever = isLoopForever;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIAnimationSet"/> class.
        /// </summary>
        /// <param name="objectFinder">Object finder.</param>
        public UIAnimationSet(AnimateObjectFinderInterface objectFinder)
        {
            // Create tween container.
            m_AnimationChain = Factory.CreateTweenChain();

            // Init env.
            ObjectFinder = objectFinder;
            // Sets built with an object finder always get a finite chain.
            RunIt = true;
            IsLoopForever = false;
        }
        #endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="GalriVo.UIFramework.UIAnimationSet"/> run it.
        /// </summary>
        /// <value>
        /// <c>true</c> if run it; otherwise, <c>false</c>.
        /// </value>
        private bool RunIt { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is loop forever.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is loop forever; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoopForever { get; set; }

        /// <summary>
        /// Gets or sets the object finder.
        /// </summary>
        public AnimateObjectFinderInterface ObjectFinder { get; set; }
        #endregion

        #region Master Functions
        /// <summary>
        /// Adds the animation.
        /// </summary>
        /// <returns>
        /// <c>true</c>, if animation was added, <c>false</c> otherwise.
        /// </returns>
        /// <param name="anim">Animation.</param>
        public bool AddAnimation(UIAnimation anim)
        {
            // Returns false in every case, so the result cannot tell whether anim was added.
            if (anim != null)
            {
                if (m_AnimationList == null)
                {
                    m_AnimationList = new List<UIAnimation>();
                }

                if (m_AnimationList != null)
                {
                    // The same instance is appended only once. Its TweenAnim is appended as it
                    // stands, so Apply must have built it first.
                    if (m_AnimationList.Contains(anim) == false)
                    {
                        m_AnimationChain.append(anim.TweenAnim);
                        m_AnimationList.Add(anim);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the animation list.
        /// </summary>
        private void RemoveAnimation()
        {
            if (m_AnimationList == null)
            {
                return;
            }

            foreach (UIAnimation anim in m_AnimationList)
            {
                anim.Destroy();
            }

            m_AnimationList.Clear();
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public void Destroy()
        {
            if (null != m_AnimationChain)
            {
                // The chain is destroyed before the member tweens. Once the field is null, Play,
                // Pause and Destroy do nothing.
                m_AnimationChain.destroy();
                RemoveAnimation();
                m_AnimationChain = null;
            }    
        }

        /// <summary>
        /// Play Animation set.
        /// </summary>
        public void Play()
        {
            if (null != m_AnimationChain)
            {
                m_AnimationChain.play();
            }
        }

        /// <summary>
        /// Pause Animation set.
        /// </summary>
        public void Pause()
        {
            if (null != m_AnimationChain)
            {
                m_AnimationChain.pause();
            }
        }
                
        /// <summary>
        /// Publish the specified node and isSaving.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="isSaving">Whether is saving.</param>
        public bool Serialize(XMLNode node, bool isSaving)
        {
            if (isSaving)
            {}
            else
            {
                // Name.
                string str_value = node.attributes["name"];
                if (null != str_value)
                {
                    Name = str_value;
                }
                
                // IsRun.
                str_value = node.attributes["run_it"];
                if (null != str_value)
                {
                    RunIt = Convert.ToBoolean(str_value);
                }

                // IsLoopForever.
                str_value = node.attributes["loop_forever"];
                if (null != str_value)
                {
                    // Only the flag changes; the chain built in the constructor keeps its
                    // iteration count.
                    IsLoopForever = Convert.ToBoolean(str_value);
                }

                // UIObject.
                foreach (XMLNode nodeChild in node.children)
                {
                    if (nodeChild.tagName == "UIAnimation" && null != m_AnimationChain)
                    {
                        str_value = nodeChild.attributes["template"];
                        if (null != str_value)
                        {
                            UIAnimation animTemplate = null;
                            // ActiveAnimationTemplate must be set before loading. The shared
                            // template itself, not a clone, gets this finder and is republished,
                            // so its tween is rebuilt each time it is referenced.
                            if (UIAnimationTemplate.ActiveAnimationTemplate.TryGetValue(str_value, out animTemplate))
                            {
                                animTemplate.ObjectFinder = ObjectFinder;
                                if (animTemplate.Publish(nodeChild, isSaving))
                                {
                                    // A positive DelayTime inserts a gap in the chain before this
                                    // tween.
                                    if (animTemplate.DelayTime > 0.0f)
                                    {
                                        m_AnimationChain.appendDelay(animTemplate.DelayTime);
                                    }

                                    m_AnimationChain.append(animTemplate.TweenAnim);
                                }
                            }
                        }
                    }
                }

                // RunIt defaults to true, so a loaded set plays unless run_it is false.
                if (RunIt && null != m_AnimationChain)
                {
                    Play();
                }
            }

            return true;
        }
        #endregion
    }
}
