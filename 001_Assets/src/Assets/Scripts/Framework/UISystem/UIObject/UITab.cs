/*
 * Shows a sliding window of tab pages. Each page is a child object kept by name, in order, in the
 * elements list and the e_objects map, and only show_number of them, starting at show_index, are
 * attached at a time, e_width apart along x. Loading reads the settings, builds the lists from the
 * current children and lays out the first window; Next, Previous and InitialFocusTab move the
 * window. FocusOn tracks the selected page, restyles button children through the default, effect
 * and custom attribute lists, and plays a sound when one is set.
 */
namespace GalriVo.UIFramework
{
	using System.Collections.Generic;
	using GalriVo.Utility;
	using UnityEngine;
	
	public class UITab : UIObject
	{
		/// <summary>
		/// One styling entry: names a sprite or text child inside a tab's button and gives the
		/// image name or text (Att), color and font to apply. The custom lists use index to pick
		/// the tab; the plain lists ignore it.
		/// </summary>
		public class UITabElementAttribute
		{
			public int index;
			public bool IsText;
			public bool IsSprite;
			public string Name;
			public string Att;
			public Color _Color;
			public string _FontName;
			
			public UITabElementAttribute(bool IsText, bool IsSprite, string name, string att, Color color, string FontName = "", int index = -1)
			{
				this.IsText = IsText;
				this.IsSprite = IsSprite;
				Name = name;
				Att = att;
				_Color = color;
				_FontName = FontName;
				this.index = index;
			}
		}
		
		/// <summary>
		/// Horizontal spacing between shown pages; page i of the window is placed at x = e_width *
		/// i.
		/// </summary>
		private int e_width;
		private int show_number;
		
		/// <summary>
		/// Page names in display order; like e_objects, it is null until SetUp runs during a load.
		/// </summary>
		private List<string> elements;
		private Dictionary<string, UIObject> e_objects;
		
		private int index;
		private int old_index;
		private int show_index;
		
		public List<UITabElementAttribute> DefaultButton;
		public List<UITabElementAttribute> EffectButton;
		
		public List<UITabElementAttribute> CustomDefaultButton;
		public List<UITabElementAttribute> CustomEffectButton;
		
		/// <summary>
		/// Sound id passed to SeedSoundManager.PlaySound on each successful focus change; an empty
		/// value plays nothing.
		/// </summary>
		private string sound ="54";
		
		public UITab ()
		{
			index = 0;
			old_index = -1;
			show_index = 0;

			DefaultButton = new List<UITabElementAttribute>();
			EffectButton = new List<UITabElementAttribute>();
			CustomDefaultButton = new List<UITabElementAttribute>();
			CustomEffectButton = new List<UITabElementAttribute>();
		}

		/// <summary>
		/// Get the count of showed tab.
		/// </summary>
		/// <value>The show number.</value>
		public int ShowNumber
		{
			get {
				return show_number;
			}
		}
		
		/// <summary>
		/// Reaches the front object.
		/// </summary>
		/// <value><c>true</c> if front; otherwise, <c>false</c>.</value>
		public bool ReachedFront {
			get;
			set;
		}
		
		/// <summary>
		/// Reaches the end object.
		/// </summary>
		/// <value><c>true</c> if end; otherwise, <c>false</c>.</value>
		public bool ReachedEnd {
			get;
			set;
		}
		
		
		/// <summary>
		/// UITab Elements number.
		/// </summary>
		/// <value>The element count.</value>
		public int ElementCount {
			get {
				return elements != null ? elements.Count : 0;
			}
			set {
			}
		}
		
		public int Index {
			get {
				return this.index;
			}
		}

		public override bool Publish (XMLNode node, bool isSaving)
		{
			if( isSaving )
			{
				UITab template = GetTemplateObject() as UITab;
				if(template == null || (template != null && template.show_number != show_number))
					node.attributes["show_number"] = show_number.ToString();
				
				if(template == null || (template != null && template.e_width != e_width))
					node.attributes["e_width"] = e_width.ToString();
				
				if(template == null || (template != null && template.sound != sound))
					node.attributes["sound"] = sound;
			}
			else {
				string attribute;
				if (node.attributes.TryGetValue ("show_number", out attribute)) {
					show_number = System.Convert.ToInt32 (attribute);
				}
				
				if( node.attributes.TryGetValue("e_width", out attribute))
				{
					e_width = System.Convert.ToInt32(attribute);
				}

				if (node.attributes.TryGetValue ("sound", out attribute)) {
					sound = attribute;
				}
				
				// SetUp and the first layout run before the base class reads the node.
				SetUp ();
				
				ResetAllObject(show_index);
			}
			
			return base.Publish (node, isSaving);
		}
		
		/// <summary>
		/// Add tab unique it's name.
		/// </summary>
		/// <returns><c>true</c>, if new tab was added, <c>false</c> otherwise.</returns>
		/// <param name="tabObject">Tab object.</param>
		public bool AddNewTab(UIObject tabObject)
		{
			// Needs elements and e_objects, which are null until a load has run SetUp. The page is
			// renamed from the current count, e.g. with two pages it becomes "tab_page2".
			if( tabObject != null && !e_objects.ContainsValue(tabObject) )
			{
				tabObject.Name = "tab_page" + elements.Count.ToString();
				if( AddObject(tabObject) )
				{
					elements.Add (tabObject.Name);
					e_objects.Add (tabObject.Name, tabObject);
					return true;
				}
				else {
					// find name conflict.
					DebugUtils.LogError("Tab name \"" + tabObject.Name + "\" conflicted in UITab::AddTab()");
				}
			}
			return false;
		}
		
		private void SetUp ()
		{
			// update the elements if changed.
			if (elements == null) {
				elements = new List<string> ();
				foreach (string child in m_Children.Keys) {
					elements.Add (child);
				}				
			}			
			

			// show_number is capped at the page count, e.g. 5 with 3 pages becomes 3.
			if (show_number > elements.Count)
				show_number = elements.Count;

			if (index >= elements.Count || index < 0)
				index = 0;

			if (e_objects == null) {
				// A copy of the child map at this moment; it does not follow later changes to
				// m_Children.
				e_objects = new Dictionary<string, UIObject>(this.m_Children);
			}
		}
		
		/// <summary>
		/// Moves the window forward a full page, except that a page that would run past the end is
		/// pulled back to finish on the last tab. Example with 7 tabs and 3 shown: from 0 the last
		/// shown is 2 and 2 + 3 &lt; 7, so the window starts at 3; from 3 the last shown is 5 and 5
		/// + 3 &gt;= 7, so it starts at 3 + 7 - 1 - 5 = 4 and shows tabs 4 to 6.
		/// </summary>
		private void NextShowTab ()
		{
			int temp = show_index;
			
			// 当前显示达到界限
			int last_index = temp + show_number - 1;
			if (last_index + show_number >= elements.Count)
			{
				// 丢失项, 最后页剩余的设置为另一个页
				temp = temp + elements.Count - 1 - last_index;
			}
			else
				temp = last_index + 1;
			
			show_index = temp;
  
			ResetAllObject(show_index);
		}
		
		/// <summary>
		/// Moves back a full page and stops at 0, e.g. 4 goes to 1 and 2 goes to 0.
		/// </summary>
		private void PreviousShowTab ()
		{
			int temp = show_index;
			
			if (temp - show_number < 0)
			{
				temp = 0;
			}
			else
				temp -= show_number;
			
			show_index = temp;
			
			ResetAllObject(show_index);
		}
		
		/// <summary>
		/// 刷新当前页
		/// </summary>
		public void Invalidate ()
		{
			ResetAllObject (show_index);
		}
		
		/// <summary>
		/// Detaches every child, then attaches show_number pages starting at star_index. The window
		/// must fit, star_index + show_number &lt;= page count, or the list lookup throws.
		/// ReachedEnd is measured against the e_objects count.
		/// </summary>
		private void ResetAllObject (int star_index)
		{
			this.RemoveAllObject ();
			ReachedFront = star_index == 0;
			ReachedEnd = star_index + show_number >= e_objects.Count;
			int temp = star_index;
			for (int i = 0; i < show_number; i++) {
				UIObject ptr = e_objects [elements [temp]];
				ptr.x = e_width * i;
				AddObject (ptr);
				temp++;
			}
		}
		
		/// <summary>
		/// index counts over all pages, not within the shown window.
		/// </summary>
		public void IndexOfTabIsVisible (int index, bool b)
		{
			 UIObject tab = e_objects [elements [index]];
			tab.MakeVisible (b);
		}
		
		
		#region Tab 控制接口
		/// <summary>
		/// Any exception while moving the window is swallowed and logged as a warning, in Previous
		/// as well.
		/// </summary>
		public void Next ()
		{
			try {
				NextShowTab ();
			} catch {
				DebugUtils.LogWarning("Next error.");
			}
		}
		
		public void Previous ()
		{
			try {
				PreviousShowTab ();
			} catch {
				DebugUtils.LogWarning("Previous error.");
			}
		}
		#endregion
		
		#region Tab logic

		//add for user custom
		private void ModifyCustomButtonAttribute(bool initial,List<UITabElementAttribute> ptr)
		{
			// With initial true every entry is applied; otherwise only entries whose index equals
			// the focused tab. Entries with a negative index are skipped either way.
			foreach (UITabElementAttribute e in ptr)
			{
				if(initial || (index == e.index))
				{
					if(e.index >= 0)
					{		
						UIButton button = e_objects[elements[e.index]] as UIButton;
						if(e.IsSprite)
						{
							UISprite ss = button.GetObjectByName(e.Name) as UISprite;
							if(ss != null)
							{
								ss.color = e._Color;
								ss.ImageSource = e.Att;
							}
						}
						else if(e.IsText)
						{
							UIText ss = button.GetObjectByName(e.Name) as UIText;
							if(ss != null)
							{
								ss.TextColor = e._Color;
								ss.FontName = e._FontName;
								// Text is replaced only when Att is not empty, so an entry can
								// restyle a label without changing it.
								if(e.Att != string.Empty)
									ss.Text = e.Att;
							}
						}
					}
				}
			}
		}
		
		//Button effect
		private void ModifyButtonAttribute(List<UITabElementAttribute>ptr)
		{
			// Styles only the currently focused tab; sprite entries change just the image, and
			// text entries change color and font but never the text.
			UIButton old = e_objects[elements[index]] as UIButton;
			if(old != null)
			{
				foreach(UITabElementAttribute e in ptr)
				{
					if(e.IsSprite)
					{
						UISprite ss = old.GetObjectByName(e.Name) as UISprite;
						if(ss != null)
						{
							ss.ImageSource = e.Att;
						}
					}
					else if(e.IsText)
					{
						UIText ss = old.GetObjectByName(e.Name) as UIText;
						if(ss != null)
						{
							ss.TextColor = e._Color;
							ss.FontName = e._FontName;
						}
					}
				}
			}
		}
		
		public void InitialFocusTab (int index)
		{
			// Picks the window so the focused tab sits in its last slot: the start equals index +
			// 1 - show_number once index + 1 reaches show_number, else 0. Example with 3 shown:
			// index 4 gives 5 / 3 = 1 remainder 2, start (1 - 1) * 3 + 2 = 2, showing tabs 2 to 4;
			// index 1 gives start 0. show_number must be above zero.
			int temp = index + 1;
			int multy = temp / show_number;
			int remainder = temp % show_number;

			int t;
			if(multy == 0)
			{
				t = 0;
			}
			else
			{
				t = (multy - 1) * show_number + remainder;
			}

			show_index = t;
			ResetAllObject (show_index);
			FocusOn(index);
		}
		
		public bool FocusOn(int index)
		{
			// Refocusing the same tab does nothing and returns false. old_index starts at -1, so
			// the first call with any valid index proceeds.
			if(old_index != index)
			{
				// The tab focused so far is returned to its default look first; the custom default
				// entries are applied to every tab they list.
				ModifyButtonAttribute (DefaultButton); //button default effect.
				ModifyCustomButtonAttribute (true, CustomDefaultButton); //button default effect.
				
				
				// An out-of-range request re-applies the effect look to the tab that stays
				// focused, so the selection is unchanged and false is returned.
				if(index >= elements.Count || index < 0)
				{
					ModifyButtonAttribute (EffectButton);
					return false;
				}
					
				
				this.index = index;
				old_index = index;
				
				ModifyButtonAttribute (EffectButton);
				ModifyCustomButtonAttribute (false, CustomEffectButton);
				
				if(!string.IsNullOrEmpty(sound))
				{
					SeedSoundManager.PlaySound(sound, 1.0f);
				}
				return true;
			}
			return false;
		}
		
		public UIObject GetTabObject(int index)
		{
			// Returns null for an index outside the page list instead of throwing.
			if(index >= elements.Count || index < 0)
				return null;
			UIObject tab = e_objects [elements [index]];
			return tab;
		}

		#endregion
	}	
}
