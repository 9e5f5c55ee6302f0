using UnityEngine;

namespace GalriVo.DropFramework
{
	// Rolls drops. A drop is a chain of cards (DropBuilder): each card picks one of its rows by the rows' rates,
	// in percent, against a dice of UnityEngine.Random, and the row names the next card, until a row ends the chain.
	public class DropSys
	{
		// The dice's faces: rates are out of 100.
		public const int DiceRange = 100;

		static DropSys s_Instance;

		int m_Dice = -1;

		public static DropSys Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new DropSys();
				}
				return s_Instance;
			}
		}

		// Added to every rate (a GM setting).
		public float AddDropRate { get; set; }

		// Rolls the drop registered under id: the gift it ends with, or null when it drops nothing.
		public Gift RollByID(int id)
		{
			Gift gift = new Gift();
			int cardId = DropBuilder.Instance.GetFirstCardID(id);
			while (cardId >= 0)
			{
				BaseDropCard card = DropBuilder.Instance.GetDropCard(id, cardId);
				if (card == null)
				{
					return null;
				}
				card.Output(ref gift);
				cardId = gift.NextID;
			}
			return gift.NextID == (int)Gift.Flags.End ? gift : null;
		}

		// One dice for several rows (cumulative rates).
		public void StartDice()
		{
			m_Dice = Random.Range(0, DiceRange);
		}

		public void FlushDice()
		{
			m_Dice = -1;
		}

		public bool UseDiceToChackRate(int rate)
		{
			return m_Dice < rate + AddDropRate;
		}

		// A dice of its own for one row.
		public bool HandleDiceAndCheckRate(int rate)
		{
			StartDice();
			bool hit = UseDiceToChackRate(rate);
			FlushDice();
			return hit;
		}

		public void Release()
		{
			FlushDice();
			AddDropRate = 0f;
		}
	}
}
