/*
 * Builds one tween property from an XML animation key node, which UIAnimation.Serialize then adds
 * to its tween configuration. Serialize reads only when isSaving is false. Type "float" yields a
 * FloatTweenProperty from the property name and a numeric value. Type "color" yields a
 * ColorTweenProperty from the property name and a color parsed by XMLNodeUtility. Any other type,
 * or missing or unparsable attributes, leaves Property null.
 */
using System;

using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using UnityEngine;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// Animation Key
	/// </summary>
	public class UIAnimationKey
	{
		#region Member Variables
        /// <summary>
        /// The property.
        /// </summary>
        private AbstractGoTweenProperty m_Property = null;
        #endregion

		#region Master Functions

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <value>
        /// The property.
        /// </value>
        public AbstractGoTweenProperty Property
        {
            get
            {
                return m_Property;
            }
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
                // Type.
                string str_value = node.attributes["type"];
                if ( null != str_value )
                {
                    if (str_value == "float")
                    {
                        // Property.
                        string str_property_value = node.attributes["property"];
                        // Value.
                        string str_value_value = node.attributes["value"];
                        // Both the property name and the value must be non-empty; Convert.ToSingle
                        // throws FormatException on text that is not a number.
                        if ( !String.IsNullOrEmpty(str_property_value) && 
                             !String.IsNullOrEmpty(str_value_value) 
                           )
                        {
                            m_Property = new FloatTweenProperty(str_property_value, Convert.ToSingle(str_value_value));
                        }
                    }
                    else if (str_value == "color")
                    {
                        // Property.
                        string str_property_value = node.attributes["property"];
                        // Value.
                        Color color_value = Color.white;
                        // The property name must be present and the value must parse as a color,
                        // otherwise no property is built.
                        if( null != str_property_value &&
                            XMLNodeUtility.GetAttributeValue(node.attributes["value"], out color_value) )
                        {
                            m_Property = new ColorTweenProperty(str_property_value, color_value);
                        }
                    }
                }
			}

            // Returns true even when no property was built, so a caller that checks only this
            // result gets a null Property in that case.
            return true;
		}
		#endregion
	}
}
