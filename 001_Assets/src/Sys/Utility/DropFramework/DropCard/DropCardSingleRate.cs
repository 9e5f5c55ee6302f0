/*
 * Rolls each row on its own, in order, and takes the first row whose roll, lookup and check all
 * pass. That row's next id and column value are written into the gift, and the method returns.
 */
using System.Collections.Generic;
using GalriVo.Utility.Tools;
using static GalriVo.DropFramework.DropBuilder;
using JsonFx.Json;
using GalriVo.Utility;

namespace GalriVo.DropFramework.DropCard
{
    [DropCard("single")]
    public class DropCardSingleRate : BaseDropCard
    {
        public DropCardSingleRate(Card c) : base(c)
        {
        }

        ///<summary> 多个概率逐一判定
        ///</summary>
        public override void Output(ref Gift gift)
        {
            foreach (dropData data in _datas)
            {
                // Each row is tested against its own rate rather than a running total, so later
                // rows can still be reached after earlier ones miss.
                if (!DropSys.Instance.HandleDiceAndCheckRate(data.rate))
                    continue;
                //copy a new parameters dictionary to change the gift content and avoid bugs
                Dictionary<string, string> maniDic = new Dictionary<string, string>(gift.GiftParameters);
                string[] tempstring = data.gift.Split(',');
                maniDic[tempstring[0]] = tempstring[1];
                gift.GiftInfo = ContentRule.getInGameInfoByDrops(maniDic);
                if (gift.GiftInfo == null) continue;
                if (!CheckCommand(data, gift))
                {
                    // GiftInfo is cleared so that a rejected row does not leave its info on the
                    // gift.
                    gift.GiftInfo = null;
                    continue;
                }
                gift.NextID = data.next;
                //重新填充gift内容
                gift.GiftParameters[tempstring[0]] = tempstring[1];
                return;
            }
            // Reached only when no row was taken.
            gift.NextID = (int)Gift.Flags.Invalid;
        }
    }
}
