/*
 * Picks at most one row using a single dice session. Rates add up row by row, so rows with rates
 * 30 and 50 are tested at 30 and then at 80. The first row whose roll, lookup and check all pass
 * sets NextID and commits its column value.
 */
using System.Collections.Generic;
using GalriVo.Utility.Tools;
using static GalriVo.DropFramework.DropBuilder;
using JsonFx.Json;
using GalriVo.Utility;

namespace GalriVo.DropFramework.DropCard
{
    [DropCard("multi")]
    public class DropCardMultiRate : BaseDropCard
    {
        public DropCardMultiRate(Card c) : base(c)
        {
        }

        /// <summary>  多个概率进行排序判定 
        /// </summary>
        public override void Output(ref Gift gift)
        {
            // One dice session spans the whole loop and is flushed afterwards, whether or not a
            // row was chosen.
            DropSys.Instance.StartDice();
            int totalRate = 0;
            bool chance = false;
            foreach (dropData data in _datas)
            {
                totalRate += data.rate;
                if (!DropSys.Instance.UseDiceToChackRate(totalRate))
                    continue;
                //copy a new parameters dictionary to change the gift content and avoid bugs
                Dictionary<string, string> maniDic = new Dictionary<string, string>(gift.GiftParameters);
                // The gift text must read "column,value"; a value with no comma has no second
                // element and throws here.
                string[] tempstring = data.gift.Split(',');
                maniDic[tempstring[0]] = tempstring[1];
                gift.GiftInfo = ContentRule.getInGameInfoByDrops(maniDic);
                if (gift.GiftInfo == null)
                    continue;
                if (!CheckCommand(data, gift))
                    continue;
                gift.NextID = data.next;
                gift.GiftParameters[tempstring[0]] = tempstring[1];
                chance = true;
                break;
            }
            DropSys.Instance.FlushDice();
            // When no row was accepted, NextID becomes Invalid, replacing any earlier value.
            if (!chance)
            {
                gift.NextID = (int)Gift.Flags.Invalid;
            }
        }
    }
}
