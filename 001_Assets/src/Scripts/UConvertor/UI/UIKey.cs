/*
 * A simple button whose label cycles through a list of keys parsed from a "keys" attribute.
 * SetKeyIndex picks a key by index modulo the list length and writes it to both Text and Based.
 * Copying duplicates the list.
 */
using System;
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	public class UIKey : UISimpleButton
	{
		private List<string> KeyList = new List<string>();

		public UIKey() : base()
		{
		}

		public UIKey(UIKey rhs) : base(rhs)
		{
			foreach (string key in rhs.KeyList)
			{
				KeyList.Add(key);
			}
		}

		public override UIObject Clone ()
		{
			return new UIKey(this);
		}

		public override bool Publish (XMLNode node, bool isSaving)
		{
			base.Publish(node, isSaving);

			if (isSaving)
			{
			}
			else
			{
				string keys;
				if (node.attributes.TryGetValue("keys", out keys))
				{
					// parse keys
					ParseKeys(keys);
					// The first key is shown right after loading.
					SetKeyIndex(0);
				}
			}
			return true;
		}
		
		public void SetKeyIndex(int keyIndex)
		{
			if (keyIndex >= 0 && KeyList.Count > 0 && m_Text != null)
			{
				// With 3 keys, index 4 shows key 1. A negative index, an empty list or a missing
				// text changes nothing.
				int index = keyIndex % KeyList.Count;
				
				m_Text.Text = KeyList[(int)index];
				m_Text.Based = KeyList[(int)index];
			}
		}

		protected void ParseKeys(string keys)
		{
			// Splits on spaces and commas. Adjacent separators give empty entries, which are kept:
			// "a, b" yields "a", "", "b".
			string[] keyList = keys.Split(new char[] {' ', ','});

			for (int i = 0; i < keyList.Length; ++i)
			{
				KeyList.Add(keyList[i]);
			}
		}
	}
}
