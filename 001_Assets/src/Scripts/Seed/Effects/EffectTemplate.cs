/*
 * Reads an XML effect definition from a Resources text asset, creates and registers an effect for
 * each EffectList entry, and loads the sprite atlas and particle prefabs it names.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;

namespace GalriVo.Effects
{
	public class EffectTemplate
	{
		public String SpriteAnimationAtlas = String.Empty;

		public EffectTemplate()
		{

		}

		/// <summary>
		/// Returns true when the root element has children, even if none of them is recognized.
		/// </summary>
		public bool LoadFromFile(string fileName)
		{
			TextAsset configText = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
		    XmlDocument doc = new XmlDocument();
		    doc.Load(new StringReader(configText.text));

		    XmlNode root = doc.DocumentElement;

			if (root.HasChildNodes)
			{	
				for (int i = 0; i < root.ChildNodes.Count; i++)
				{
					switch (root.ChildNodes[i].Name)
					{
					case "EffectList":
						XmlNode effectListNode = root.ChildNodes[i];
						foreach (XmlNode node in effectListNode)
						{
							// The element name selects the class: an "Animation" element creates
							// GalriVo.Effects.AnimationEffect through its parameterless
							// constructor, and names with no matching type are skipped.
							Type theType = Type.GetType("GalriVo.Effects." + node.Name + "Effect");
							if (theType == null)
								continue;
							object obj = Activator.CreateInstance(theType);
							SeedEffect newEffect = (SeedEffect)obj;
							if (newEffect != null) 
							{
								newEffect.Publish(node, false);
								EffectManager.Instance.AddEffect(newEffect);
							}
						}
						break;				
					case "galrivo_header":
						break;
					// The atlas path is kept so ReleaseSpriteAtlas can unload it later.
					case "SpriteAnimAtlas":
					{
						XmlAttribute atlasPathAttribute = root.ChildNodes[i].Attributes["path"];
						if(atlasPathAttribute != null)
						{
							this.SpriteAnimationAtlas = atlasPathAttribute.Value;
							Futile.atlasManager.LoadAtlas(atlasPathAttribute.Value);
						}
					}
						break;
					case "ParticlePrefabs":
					{
						XmlAttribute particlePrefabsPathAttribute = root.ChildNodes[i].Attributes["path"];
						if(particlePrefabsPathAttribute != null)
						{
							EffectManager.Instance.LoadParticlePrefabsFromFolder(particlePrefabsPathAttribute.Value);
						}
					}
						break;
					default:
						break;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears the stored path after unloading, so a second call does nothing.
		/// </summary>
		public void ReleaseSpriteAtlas()
		{
			if(this.SpriteAnimationAtlas != null && this.SpriteAnimationAtlas.Length > 0)
			{
				Futile.atlasManager.ActuallyUnloadAtlasOrImage(this.SpriteAnimationAtlas, true);
				this.SpriteAnimationAtlas = String.Empty;
			}
		}
	}
}
