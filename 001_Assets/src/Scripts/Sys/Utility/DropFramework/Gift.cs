/*
 * Carries one drop result between cards. It holds the looked-up content info, the column values
 * chosen so far, and NextID, which is either the next card id or one of the negative Flags values.
 */
using System;
using System.Collections.Generic;

namespace GalriVo.DropFramework
{
    public class Gift
    {
        public InGameContentInfo GiftInfo = null;
        public Dictionary<string, string> GiftParameters = new Dictionary<string, string>();
        public int NextID = (int)Flags.Invalid;
        //Flags中记录卡的状态
        public Gift()
        {
            GiftInfo = null;
        }
        /// <summary>
        /// 状态
        /// </summary>
        public enum Flags
        {
            Invalid = -2,           //无效状态
            End = -1				//结束状态
        }
    }
}
