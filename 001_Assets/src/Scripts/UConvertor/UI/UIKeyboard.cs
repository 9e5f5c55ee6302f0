/*
 * A frame that loads a key layout and passes key events from its UIMethod-bound handlers to
 * callbacks set by the caller. The constructor registers it with UIEventBinder under "UIKeyboard".
 * On key-up, "..." advances one shared index across every nested UIKey, "Del" trims the last
 * character of Text, and any other key goes to the key-up callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;

public class UIKeyboard : UIFrame 
{
	public enum KeyboardType
	{
		KEYBOARD_TYPE_DEFAULT,
		KEYBOARD_TYPE_NUMBER,
		KEYBOARD_TYPE_TEXT
	};

	private Action<UIObject> m_KeyDownHandler;
	private Action<UIObject> m_KeyUpHandler;

	/// <summary>
	/// Shared page index applied to every key. It resets to 0 once it passes 1024.
	/// </summary>
	protected int KeyboardIndex;

	public UIKeyboard(): base()
	{
		UIEventBinder.Register("UIKeyboard", this);
	}

	public string Text
	{
		get;
		set;
	}
	
	/// <summary>
	/// Only the default type loads a layout; the other types return false.
	/// </summary>
	public bool LoadKeyboardLayout(KeyboardType type)
	{
		switch (type)
		{
		case KeyboardType.KEYBOARD_TYPE_DEFAULT:
			return LoadFromFile("UI/Keyboard/DefaultKeyboardLayout", false);
		case KeyboardType.KEYBOARD_TYPE_NUMBER:
		case KeyboardType.KEYBOARD_TYPE_TEXT:
			break;
		}

		return false;
	}
	
	public void SetOnKeyDown(Action<UIObject> handler)
	{
		m_KeyDownHandler = handler;
	}

	public void SetOnKeyUp(Action<UIObject> handler)
	{
		m_KeyUpHandler = handler;
	}

	
	[UIMethod("OnKeyDown")]
	public void OnKeyDown(UIObject receiver)
	{
		if (m_KeyDownHandler != null)
		{
			m_KeyDownHandler(receiver);
		}
	}
	
	[UIMethod("OnKeyUp")]
	public void OnKeyUp(UIObject receiver)
	{
		// Everything below needs a key-up callback set. Without one, even "..." and "Del" do
		// nothing.
		if (m_KeyUpHandler != null)
		{
			UIKey keyObject = receiver as UIKey;
			if (keyObject != null)
			{
				if (UITextbox.inFocus != null)
				{
					UITextbox.inFocus.Focus();
				}
				
				if (keyObject.Text == "...")
				{
					KeyboardIndex++;
					
					// change next keyboard index
					foreach (KeyValuePair<string, UIObject> pair in m_Children)
					{
						foreach (KeyValuePair<string, UIObject> p in pair.Value.ChildrenList)
						{
							UIKey newKeyButton = p.Value as UIKey;
							if (newKeyButton != null)
							{
								newKeyButton.SetKeyIndex(KeyboardIndex);
							}
						}
					}
					
					if (KeyboardIndex > 1024)
					{
						KeyboardIndex = 0;
					}
					
					return;
				}
				else if (keyObject.Text == "Del")
				{
					// Del does not call the callback. An empty Text is left unchanged.
					if (!string.IsNullOrEmpty(Text))
					{
						Text = Text.Substring(0, Text.Length - 1);
					}
				}
				else
				{
					m_KeyUpHandler(receiver);
				}
			}
		}
	}

	public void SetVisible(bool visible)
	{
		base.isVisible = visible;
	}
}
