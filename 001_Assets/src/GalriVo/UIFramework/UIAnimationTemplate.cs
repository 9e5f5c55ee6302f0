using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	/// <summary>
    /// UI Animation template.
	/// </summary>
    public class UIAnimationTemplate : Dictionary<string, UIAnimation>
	{
		#region Member Variables
        /// <summary>
        /// The infinite animation list.
        /// </summary>
        public List<UIAnimationSet> m_InfiniteAnimationList = null;
        #endregion

		#region Master Functions
		/// <summary>
		/// Gets or sets the active animation template.
		/// </summary>
		/// <value>
		/// The active animation template.
		/// </value>
        public static UIAnimationTemplate ActiveAnimationTemplate { get; set; }

		/// <summary>
        /// Publish the specified node and isSaving.
		/// </summary>
        /// <param name="node">Node.</param>
        /// <param name="isSaving">Is saving.</param>
		public bool Serialize(XMLNode node, bool isSaving)
		{		
            if (isSaving)
            {}
            else
            {
                foreach (XMLNode nodeChild in node.children)
                {
                    if (nodeChild.tagName == "UIAnimation")
                    {
                        UIAnimation animation = new UIAnimation();
                        if (animation.Serialize(nodeChild, isSaving))
                        {
                            // Dictionary.Add throws on a duplicate name, and on a null Name when
                            // the node has no name attribute.
                            Add(animation.Name, animation);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the animation set.
        /// </summary>
        public void RemoveAnimationSet()
        {
            // Destroys every set made by CreateAnimationSet, then empties the list; the list
            // object itself is kept for reuse.
            if( null != m_InfiniteAnimationList)
            {
                foreach (UIAnimationSet anim in m_InfiniteAnimationList)
                {
                    anim.Destroy();
                }

                m_InfiniteAnimationList.Clear();
            }
        }

        /// <summary>
        /// Creates the animation set.
        /// </summary>
        /// <returns>The created animation set.</returns>
        /// <param name="isInfiniteLoop">Is infinite loop.</param>
        public UIAnimationSet CreateAnimationSet(bool isInfiniteLoop = false)
        {
            // Despite the field's name, every set created here is tracked, finite or not, so
            // RemoveAnimationSet tears all of them down.
            if (m_InfiniteAnimationList == null)
            {
                m_InfiniteAnimationList = new List<UIAnimationSet>();
            }

            UIAnimationSet animSet = new UIAnimationSet(isInfiniteLoop);
            m_InfiniteAnimationList.Add(animSet);

            return animSet;
        }

        /// <summary>
        /// Apply the animation.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="uiObject">User interface object.</param>
        public void Apply(string key, UIObject uiObject)
        {
            UIAnimation anim = null;
            // An unknown key does nothing.
            if (this.TryGetValue(key, out anim))
            {
                // This is one animation animationSet.
                UIAnimationSet animationSet = CreateAnimationSet(anim.IsLoopForever);

                // Clone a animation.
                UIAnimation animClone = anim.Clone();
                // The stored template is never applied itself; each call plays a fresh clone, so
                // one template can drive several objects at once.
                if (animClone != null)
                {
                    animClone.Apply(uiObject);
                    // Apply must come before AddAnimation, since AddAnimation appends TweenAnim,
                    // which stays null until Apply builds it.
                    animationSet.AddAnimation(animClone);
                    animationSet.Play();
                }
            }
        }
        #endregion
	}
}
