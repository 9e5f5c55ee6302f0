using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using GalriVo.ComponentSys;
using GalriVo.DialogStoryComponents;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.DialogStoryFramework
{
	// Reads the dialog stories (<stories><story id><scene id>...) and builds a story's scene into its components.
	// Every component class is created for a scene; the scene's element named like a component sets that component's
	// fields from its attributes, and the children of <Action> are its scripts (tag = action name, attributes =
	// parameters, a "tag" parameter marks the script for jumps).
	public class DialogStoryBuilder : Singleton<DialogStoryBuilder>
	{
		const string ComponentNameSpace = "GalriVo.DialogStoryComponents";

		Dictionary<uint, Dictionary<uint, XmlElement>> m_Stories = new Dictionary<uint, Dictionary<uint, XmlElement>>();

		public void ParseDialogStoryXmlDoc(ref XmlDocument xmlDoc)
		{
			foreach (XmlElement story in xmlDoc.GetElementsByTagName("story"))
			{
				uint storyID = uint.Parse(story.GetAttribute("id"));
				Dictionary<uint, XmlElement> scenes;
				if (!m_Stories.TryGetValue(storyID, out scenes))
				{
					scenes = new Dictionary<uint, XmlElement>();
					m_Stories.Add(storyID, scenes);
				}

				foreach (XmlNode node in story.ChildNodes)
				{
					XmlElement scene = node as XmlElement;
					if (scene != null && scene.Name == "scene")
					{
						scenes[uint.Parse(scene.GetAttribute("id"))] = scene;
					}
				}
			}
		}

		// Builds the scene of the story into a new story entity and returns its id; 0 if there is no such scene.
		public uint CreatDialogStory(uint storyID, uint sceneID)
		{
			Dictionary<uint, XmlElement> scenes;
			XmlElement scene;
			if (!m_Stories.TryGetValue(storyID, out scenes) || !scenes.TryGetValue(sceneID, out scene))
			{
				return (uint)EIDManager.Flags.InvalidEID;
			}

			uint EID = EIDManager.Create();
			AttributeFactory<ComponentAttribute> factory = new AttributeFactory<ComponentAttribute>(ComponentNameSpace);
			factory.HandleCreateObjs += type => CreateComponent(type, EID, scene);
			factory.CreateObjects();
			return EID;
		}

		void CreateComponent(Type type, uint EID, XmlElement scene)
		{
			Entity component = (Entity)Activator.CreateInstance(type, EID);
			XmlElement element = scene[ClassHelper.GetClassAttributeField<ComponentAttribute>(type, 0, "Name")];
			if (element != null)
			{
				AssignFields(component, element);
				DialogAction action = component as DialogAction;
				if (action != null)
				{
					AddScripts(action, element);
				}
			}
			DialogStoryManager.Instance.AddComponent(EID, component);
		}

		static void AssignFields(Entity component, XmlElement element)
		{
			foreach (XmlAttribute attribute in element.Attributes)
			{
				FieldInfo field = component.GetType().GetField(attribute.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (field == null)
				{
					DebugUtils.LogWarning("DialogStory: " + element.Name + " has no field " + attribute.Name);
					continue;
				}
				field.SetValue(component, Convert.ChangeType(attribute.Value, field.FieldType, CultureInfo.InvariantCulture));
			}
		}

		static void AddScripts(DialogAction action, XmlElement element)
		{
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement scriptElement = node as XmlElement;
				if (scriptElement == null)
				{
					continue;
				}

				DialogAction.script script = new DialogAction.script();
				script.Name = scriptElement.Name;
				script.paramters = new Dictionary<string, string>();
				foreach (XmlAttribute attribute in scriptElement.Attributes)
				{
					script.paramters[attribute.Name] = attribute.Value;
				}

				string tag;
				if (script.paramters.TryGetValue(BaseDialogStoryAction.Tag, out tag))
				{
					action.tagview[int.Parse(tag)] = action.scripts.Count;
				}
				action.scripts.Add(script);
			}
		}
	}
}
