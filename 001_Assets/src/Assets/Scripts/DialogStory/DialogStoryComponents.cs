/*
 * Defines the component entities of one dialog story. Each component is tagged with a component
 * name and carries the story's EID, so DialogStoryManager.GetEnitybyEID<T>(EID) reaches every part
 * of the same story. DSCharacterImage holds the source sprites, DSSpriteInLayer places copies of
 * them on the level's dialog sprite layer, DialogBackground and SkipButton hold window ids, and
 * DialogAction holds the ordered script list. The ReleaseData overrides detach sprites or
 * unregister windows.
 */
using System;
using System.Collections.Generic;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.DialogStoryFramework;
using GalriVo.DialogStoryComponents;
using GalriVo.ComponentSys;
using GalriVo.UIFramework;

namespace GalriVo.DialogStoryComponents
{
	[Component("dialogstory")]
	public class DialogStory : Entity {
		public DialogStory(UInt32 EID) {
			this.EID = EID;
		}

		public string version = "1.0.0.0"; // current version
		/// <summary>
		/// Read by InitDialogStoryAndRun to decide whether the text window opens on the first
		/// update.
		/// </summary>
		public bool InitShowText = true;
	}

	[Component("characterimage")]
	public class DSCharacterImage : Entity {
		public DSCharacterImage(UInt32 EID) {
			this.EID = EID;
		}

		public Dictionary<string, FSprite> Characters = new Dictionary<string, FSprite>();

		public override void ReleaseData() {
			DebugUtils.Log("release characterimage");
			foreach (KeyValuePair<string, FSprite> kvp in Characters)
			{
				DebugUtils.Log("RemoveFromContainer characterimage");
				kvp.Value.RemoveFromContainer();
			}

			Characters.Clear();
		}
	}

	[Component("spriteinlayer")]
	public class DSSpriteInLayer : Entity {
		public DSSpriteInLayer(UInt32 EID) {
			this.EID = EID;
		}

		public Dictionary<string, FSprite> Sprites = new Dictionary<string, FSprite>();

		/// <summary>
		/// Needs the name in the same story's DSCharacterImage. Builds a new FSprite from that
		/// image's element, detaches and replaces any earlier sprite of that name, starts it at
		/// (-300, -300), and adds it to the dialog sprite layer only when the current scene is a
		/// LevelScene.
		/// </summary>
		public void AddSprite(string name)
		{
			if (!DialogStoryManager.Instance.GetEnitybyEID<DSCharacterImage>(EID).Characters.ContainsKey(name))
			{
				DebugUtils.LogWarning("Plz use actor create Sprite");
				return;
			}

			FSprite ns = new FSprite(DialogStoryManager.Instance.GetEnitybyEID<DSCharacterImage>(EID).Characters[name].element);
			if (!Sprites.ContainsKey(name))
			{
				Sprites.Add(name, ns);
			}
			else
			{
				Sprites[name].RemoveFromContainer();
				Sprites[name] = ns;
			}
			LevelScene lscene = SceneManager.instance.currentScene as LevelScene;
			ns.x = -300;
			ns.y = -300;
			if (null != lscene)
			{
				lscene.DialogSpriteLayer.AddChild(ns);
			}
		}

		/// <summary>
		/// Only hides the sprites; they stay in the dictionary and in their container.
		/// </summary>
		public void CloseAllSprite()
		{
			foreach (KeyValuePair<string, FSprite> kvp in Sprites)
			{
				kvp.Value.isVisible = false;
			}
		}

		public void DelSprite(string name)
		{
			if (!Sprites.ContainsKey(name))
			{
				return;
			}
			Sprites[name].RemoveFromContainer();
			Sprites.Remove(name);
		}

		public override void ReleaseData()
		{
			LevelScene lscene = SceneManager.instance.currentScene as LevelScene;
			if (null != lscene)
			{
				lscene.DialogSpriteLayer.RemoveAllChildren();
			}
			Sprites.Clear();
		}
	}

	[Component("background")]
	public class DialogBackground : Entity {
		public DialogBackground(UInt32 EID) {
			this.EID = EID;
		}

		/// <summary>
		/// A value of 0 means no window exists yet; setupDialogStory then creates window WID and
		/// stores its id here.
		/// </summary>
		public UInt32 WndEID = 0;
		public UInt32 WID = 15;
		
		public override void ReleaseData() {
			if (DWUIManager.Instance.FindWndInstance(WndEID) == null) { return; }
			DWUIManager.Instance.UnRegisterWnd(WndEID);
		}
	}

	[Component("skipbutton")]
	public class SkipButton : Entity {
		public SkipButton(UInt32 EID) {
			this.EID = EID;
		}

		public UInt32 WndEID = 0;
		public UInt32 WID = 39;
		
		public override void ReleaseData() {
			if (DWUIManager.Instance.FindWndInstance(WndEID) == null) { return; }
			DWUIManager.Instance.UnRegisterWnd(WndEID);
		}
	}

	[Component("Action")]
	public class DialogAction : Entity {
		public DialogAction(UInt32 EID) {
			this.EID = EID;
		}
		
		public class script
		{
			public string Name;
			public Dictionary<string, string> paramters;
		}

		public List<script> scripts = new List<script>();
		/// <summary>
		/// Maps a tag to a script index; GetOffsetScriptIndexByTag subtracts the current index from
		/// it.
		/// </summary>
		public Dictionary<Int32, Int32> tagview = new Dictionary<Int32, Int32>();
	}

	[Component("sound")]
	public class DialogSound : Entity {
		public DialogSound(UInt32 EID) {
			this.EID = EID;
		}
	}
}
