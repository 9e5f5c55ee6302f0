using System.Collections.Generic;
using System.Xml;

namespace GalriVo.DropFramework
{
	// Builds the drop cards that DropSys rolls, from the content's drop data (DropData) or the "DropData" XML, and
	// keeps them by drop id until Release. A drop's cards are numbered within the drop; a row's "next" is the number
	// of the card rolled after it, -1 (Gift.Flags.End) when the drop ends there.
	public class DropBuilder
	{
		// One card as BaseDropCard reads it: its rows (Drops) with the columns rate, next, gift and check.
		public class Card
		{
			public class Drop
			{
				public Dictionary<string, string> properties = new Dictionary<string, string>();
			}

			public int id;
			public string type;
			public List<Drop> Drops = new List<Drop>();
		}

		static DropBuilder s_Instance;

		readonly Dictionary<int, Dictionary<int, BaseDropCard>> m_Cards = new Dictionary<int, Dictionary<int, BaseDropCard>>();
		readonly Dictionary<int, int> m_FirstCards = new Dictionary<int, int>();

		public static DropBuilder Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new DropBuilder();
				}
				return s_Instance;
			}
		}

		// Registers the cards of a drop table under dropId (DropSys.RollByID(dropId) rolls it) and returns dropId.
		public int buildDropCard(int dropId, DropData data)
		{
			Dictionary<int, BaseDropCard> cards = new Dictionary<int, BaseDropCard>();
			int first = AddCards(data, cards);
			m_Cards[dropId] = cards;
			m_FirstCards[dropId] = first;
			return dropId;
		}

		int AddCards(DropData data, Dictionary<int, BaseDropCard> cards)
		{
			Card card = new Card();
			card.id = cards.Count;
			card.type = data.type;
			cards.Add(card.id, null);

			if (data.rows != null)
			{
				foreach (DropData.DropRowData row in data.rows)
				{
					int next = row.next != null ? AddCards(row.next, cards) : (int)Gift.Flags.End;
					card.Drops.Add(NewDrop(row.rate.ToString(), next.ToString(), row.gift, row.check));
				}
			}

			cards[card.id] = DropCardCreater.GetDropCard(card.type, card);
			return card.id;
		}

		static Card.Drop NewDrop(string rate, string next, string gift, string check)
		{
			Card.Drop drop = new Card.Drop();
			drop.properties["rate"] = rate;
			drop.properties["next"] = next;
			drop.properties["gift"] = gift ?? string.Empty;
			drop.properties["check"] = check ?? string.Empty;
			return drop;
		}

		// The XML form: <card id="1" type="multi"><drop rate="60" next="2" gift="mainType,21" check=""/>...</card>;
		// every card is a drop of its own id, whose "next" names other cards of the document.
		public void ParseDropDataXmlDoc(ref XmlDocument xmldoc)
		{
			Dictionary<int, BaseDropCard> cards = new Dictionary<int, BaseDropCard>();
			foreach (XmlNode node in xmldoc.DocumentElement.ChildNodes)
			{
				XmlElement cardElement = node as XmlElement;
				if (cardElement == null || cardElement.Name != "card")
				{
					continue;
				}

				Card card = new Card();
				card.id = int.Parse(cardElement.GetAttribute("id"));
				card.type = cardElement.GetAttribute("type");
				foreach (XmlNode child in cardElement.ChildNodes)
				{
					XmlElement dropElement = child as XmlElement;
					if (dropElement == null || dropElement.Name != "drop")
					{
						continue;
					}
					Card.Drop drop = NewDrop(dropElement.GetAttribute("rate"), dropElement.GetAttribute("next"),
						dropElement.GetAttribute("gift"), dropElement.GetAttribute("check"));
					card.Drops.Add(drop);
				}

				cards[card.id] = DropCardCreater.GetDropCard(card.type, card);
				m_Cards[card.id] = cards;
				m_FirstCards[card.id] = card.id;
			}
		}

		// The card the drop starts with; Gift.Flags.Invalid for an unknown drop.
		public int GetFirstCardID(int dropId)
		{
			int first;
			return m_FirstCards.TryGetValue(dropId, out first) ? first : (int)Gift.Flags.Invalid;
		}

		public BaseDropCard GetDropCard(int dropId, int cardId)
		{
			Dictionary<int, BaseDropCard> cards;
			BaseDropCard card;
			if (m_Cards.TryGetValue(dropId, out cards) && cards.TryGetValue(cardId, out card))
			{
				return card;
			}
			return null;
		}

		public void Release()
		{
			m_Cards.Clear();
			m_FirstCards.Clear();
		}
	}
}
