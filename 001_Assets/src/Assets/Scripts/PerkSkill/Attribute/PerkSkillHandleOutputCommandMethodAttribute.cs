/*
 * Defines an attribute that can be placed only on methods and carries one integer ID, given to its
 * constructor.
 */
using UnityEngine;
using System;


namespace GalriVo.PerkSkillFrameWork
{
    /// <summary>
    /// AttributeUsage limits this attribute to methods, so putting it anywhere else fails to
    /// compile.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method)]
    public class PerkSkillHandleOutputCommandMethodAttribute : System.Attribute
    {
        public int ID;

        public PerkSkillHandleOutputCommandMethodAttribute(int ID)
        {
            this.ID = ID;
        }    
    }
}
