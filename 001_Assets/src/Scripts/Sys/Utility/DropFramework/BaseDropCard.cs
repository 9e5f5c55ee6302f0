/*
 * Holds one drop card. Its rows are parsed from the card's drop properties into a list. A
 * subclass's Output picks a row and fills a Gift from it. CheckCommand lets a row veto that pick
 * by naming a public method of the card to run, and checkpacket is one such method: it tests the
 * candidate gift against the gifts already held, the crystal limit for the current level, and the
 * bag rules.
 */
using System.Collections.Generic;
using GalriVo.Utility.Tools;
using static GalriVo.DropFramework.DropBuilder;
using JsonFx.Json;
using GalriVo.Utility;
using System.Reflection;

namespace GalriVo.DropFramework
{
    public class BaseDropCard
    {
        protected int _ID;

        /// <summary>
        /// Rows are kept in card order, and the subclasses walk them in that order, so earlier rows
        /// are tried first.
        /// </summary>
        protected List<dropData> _datas = new List<dropData>();

        protected struct dropData
        {
            public int rate;
            public int next;
            public string gift;
            public string check;
        }

        /** For each row:
         * rate: relative chance to select the row data.
         * next: the next id.
         * gift: the column of drops, format: "columnname,columnvalue"
         * check: the extra function check the dropdata, format: "functionName,param..."
         */
        public BaseDropCard(DropBuilder.Card c)
        {
            _ID = c.id;
            //遍历drops
            foreach(Card.Drop d in c.Drops)
            {
                dropData aData = new dropData();
                // rate and next are read with int.Parse, so a non-numeric value in either property
                // throws and the card is not built.
                aData.rate = int.Parse(d.properties["rate"]);
                aData.next = int.Parse(d.properties["next"]);
                aData.gift = d.properties["gift"];
                aData.check = d.properties["check"];
                _datas.Add(aData);
            }
        }

        /// <summary>
        /// Does nothing in the base class, so a card that does not override it leaves the gift and
        /// its NextID untouched.
        /// </summary>
        public virtual void Output(ref Gift gift)
        {
        }

        /// <summary>
        /// An empty check string accepts the row. Otherwise the text before the first comma is
        /// looked up as a public method on the runtime type, so a subclass can add checks by name.
        /// </summary>
        protected bool CheckCommand(dropData data, Gift gift)
        {
            if (data.check != string.Empty)
            {
                string[] DataSplit = data.check.Split(',');

                MethodInfo fun = GetType().GetMethod(DataSplit[0]);

                // The invoked method receives the row's gift column string and the candidate gift,
                // not the rest of the check text, and its result is cast to bool.
                object[] para = new object[] { data.gift, gift };
                return (bool)fun.Invoke(this, para);
            }
            return true;
        }

        /// <summary>
        /// Has the (string, Gift) shape that CheckCommand invokes, and parameters is not read.
        /// Returns false for a missing gift or info, or when any holding rule below refuses it.
        /// </summary>
        public bool checkpacket(string parameters, Gift gift)
        {
            DebugUtils.Log("handle checkpacket");
            if (gift == null)
            {
                return false;
            }
            if (gift.GiftInfo == null)
            {
                return false;
            }
            //check claw refresh crystl empty and hold limit
            if (gift.GiftInfo.id == 45 && gift.GiftInfo.mainType == 21)
            {
                // Starts at 1 to count the candidate itself, so with two such gifts already held,
                // 3 is passed to the limit check.
                int count = 1;
                foreach (Gift g in UserData.Instance.data.giftdatalist)
                {
                    if (g.GiftInfo == null) continue;
                    if (g.GiftInfo.id == 45 && g.GiftInfo.mainType == 21)
                    {
                        count++;
                    }
                }
                if (!UserData.Instance.canDropMoreCrystal(UserData.Instance.data.currentLevel, count))
                {
                    return false;
                }
            }
            //check crystal refresh piece of time and holding limit 
            if (gift.GiftInfo.mainType == 21 && gift.GiftInfo.subType == 3)
            {
                int countcrystal = 1;
                foreach (Gift g in UserData.Instance.data.giftdatalist)
                {
                    if (g.GiftInfo == null) continue;
                    if (g.GiftInfo.id == gift.GiftInfo.id && g.GiftInfo.mainType == 21)
                    {
                        countcrystal++;
                    }
                }
                if (!UserData.Instance.data.bag_data.canGetMoreTimefragment(gift.GiftInfo.id, countcrystal))
                {
                    return false;
                }
            }
            if (!UserData.Instance.data.bag_data.canPutInBagMore(gift.GiftInfo.id, gift.GiftInfo.mainType, false, true))
            {
                return false;
            }
            if (gift.GiftInfo.mainType == 25 && !UserData.Instance.data.bag_data.canGetSuit(gift.GiftInfo.id)) return false;
            // The candidate is rejected if ContentRule.canGetSameOne refuses it alongside any gift
            // already held.
            foreach (Gift g in UserData.Instance.data.giftdatalist)
            {
                if (g.GiftInfo == null) continue;
                if (!ContentRule.canGetSameOne(gift.GiftInfo.id, gift.GiftInfo.mainType, g.GiftInfo.id, g.GiftInfo.mainType, false, false))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
