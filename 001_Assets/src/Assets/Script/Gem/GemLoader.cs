/*
 * Builds gem and obstacle definition tables from loaded configuration and packs the gem textures
 * into one runtime atlas. CreateGemLoader makes the shared instance and runs Load again on every
 * call. The static DATA and OBSTACLE_DATA properties expose the instance's dictionaries, and
 * ConvertKeyToCokor searches the gem table. Load clears both tables, gathers gem IDs from every
 * level of the current LevelScene, packs their textures into the atlas named GemAtlasTexture, then
 * registers obstacle sprites whose images are set through ResourceManager callbacks.
 */
using System;
using System.Collections.Generic;
using GemConfig = GemsConfigContent.Gem;
using ObstacleConfig = SceneAddendaConfigContent.ObstacleData;

namespace GalriVo.GemFramework {
	public class GemLoader {

		private GemLoader() {}

		private static GemLoader instance = null;
		private Dictionary<string, GemDef> data = new Dictionary<string, GemDef>();
		private Dictionary<string, ObstacleDef> obstacleData = new Dictionary<string, ObstacleDef>();

		public static void CreateGemLoader() {
			if (instance == null) {
				instance = new GemLoader();
			}
			if (instance != null) {
				instance.Load();
			}
		}

		/// <summary>
		/// instance stays null until CreateGemLoader runs, so reading either property before that
		/// dereferences null.
		/// </summary>
		public static Dictionary<string, GemDef> DATA {
			get {
				return instance.data;
			}
		}

		public static Dictionary<string, ObstacleDef> OBSTACLE_DATA {
			get {
				return instance.obstacleData;
			}
		}

		/// <summary>
		/// Returns the first attribute of the gem definition whose gemID equals gemkey, or gemkey
		/// unchanged when no definition matches.
		/// </summary>
		public static int ConvertKeyToCokor(int gemkey) {
			foreach(KeyValuePair<string, GemDef> pair in instance.data) 
			{
				var gem = pair.Value as GemDef;
				if ((int)gem.gemID == gemkey)
				{
					var gemDef = pair.Value as GemDef;
					return (int)gemDef.Values[0];
				}
			}
			return gemkey;
		}

		public void Load() {

			data.Clear();
			obstacleData.Clear();
			
			var contentMgr = ContentManager.instance;
			var gemXml = (GemsConfigContent)contentMgr.findContent(global::ContentType.GemsConfig);
			// Without gem configuration the method stops here, so no atlas is built and no
			// obstacles load.
			if (gemXml == null) {
				return;
			}

			var levelScene = SceneManager.instance.currentScene as LevelScene;
			List<int> IDList;
			foreach (LevelBuilder.Level level in levelScene.levelBuilder.Levels)
			{
				// add gem resource
				IDList = new List<int>(12);
				foreach(KeyValuePair<int, float> pair in level.GemsChance)
				{
					IDList.Add(pair.Key);
				}
				// IDs 1 through 6 are always added after the level's own chance keys, so every
				// level loads at least those six when they are configured.
				for(int addIndex = 1; addIndex < 7; addIndex++)
				{
					if(!IDList.Contains(addIndex))
					{
						IDList.Add(addIndex);
					}
				}
				foreach(int gemID in IDList)
				{
					var gemConfig = gemXml.gems.Find( each => each.id == gemID);
					if (gemConfig == null)
						continue;

					uint resourceKey = gemConfig.id;
					string key = resourceKey.ToString();
					GemDef gemDef = new GemDef();
					gemDef.gemID = gemConfig.id;
					gemDef.textureName = gemXml.getResourceName("gem" + gemConfig.id + ".png");
					gemDef.Values = new List<uint>();

					uint value;
					foreach(int attr in gemConfig.attribute)
					{
						value = (uint)attr;
						gemDef.Values.Add(value);
					}

					// When the level builder reports this gem ID and the gem has attributes, the
					// entry is keyed by its first attribute instead of by its ID.
					if (gemDef.Values.Count > 0 && levelScene.levelBuilder.isHaveGemID((int)gemConfig.id))
					{
						int gemposition = gemConfig.attribute[0];
						key = gemposition.ToString();
					}

					// The first definition stored under a key wins; later levels producing the
					// same key do not replace it.
					if(!data.ContainsKey(key))
						data[key] = gemDef;
				}
			}

			UnityEngine.Texture2D[] textureArray = new UnityEngine.Texture2D[data.Count];
			int i = 0;
			foreach(KeyValuePair<string, GemDef> pair in data) 
			{
				// A texture whose atlas is missing is skipped without advancing i, so textureArray
				// stays packed with no gaps.
				if (!Futile.atlasManager.DoesContainAtlas(pair.Value.textureName))
				{
					GalriVo.Utility.DebugUtils.LogError("Could not find atlas for gem texture: " + pair.Value.textureName);
					continue;
				}

				textureArray[i] = Futile.atlasManager.GetAtlasWithName(pair.Value.textureName).texture as UnityEngine.Texture2D;
				textureArray[i].name = pair.Value.textureName;

				GalriVo.Utility.DebugUtils.Log("To pack: " + textureArray[i].width + ", " + textureArray[i].height);
				i++;
			}
			// Trims the unused slots left by skipped textures.
			Array.Resize(ref textureArray, i);
		
			UnityEngine.Texture2D packed = new UnityEngine.Texture2D(1024, 1024);
			
			/* pack textures without padding into an atlas of at most 512 pixels */
			UnityEngine.Rect[] uvRects = packed.PackTextures (textureArray, 0, 512);
			
			packed.filterMode = UnityEngine.FilterMode.Bilinear;
			packed.wrapMode = UnityEngine.TextureWrapMode.Repeat;
			
			// Unloading first lets a repeated Load replace the previous packed atlas with the same
			// name.
			Futile.atlasManager.UnloadAtlas("GemAtlasTexture");
			Futile.atlasManager.LoadAtlasFromTexture("GemAtlasTexture", packed);
			
			/* add one atlas element per packed texture to the packed texture's atlas */
			FAtlas textureAtlas = Futile.atlasManager.GetAtlasWithName("GemAtlasTexture");
			i = 0;
			foreach(UnityEngine.Rect uvRect in uvRects) {
				FAtlasElement atlasSpriteData = new FAtlasElement ();
				atlasSpriteData.sourceRect = new UnityEngine.Rect(0f, 0f, textureArray[i].width, textureArray[i].height);
				atlasSpriteData.sourceSize = new UnityEngine.Vector2(Futile.resourceScaleInverse * textureArray[i].width, Futile.resourceScaleInverse * textureArray[i].height);
				atlasSpriteData.sourcePixelSize = new UnityEngine.Vector2(textureArray[i].width * uvRect.width, textureArray[i].height * uvRect.height);
				atlasSpriteData.uvRect = uvRect;
				atlasSpriteData.uvTopLeft.Set (uvRect.xMin, uvRect.yMax);
				atlasSpriteData.uvTopRight.Set (uvRect.xMax, uvRect.yMax);
				atlasSpriteData.uvBottomRight.Set(uvRect.xMax, uvRect.yMin);
				atlasSpriteData.uvBottomLeft.Set(uvRect.xMin, uvRect.yMin);
				atlasSpriteData.atlas = textureAtlas;
				atlasSpriteData.atlasIndex = textureAtlas.index;
				// Each element takes its source texture's name plus "_packed".
				atlasSpriteData.name = textureArray[i].name + "_packed";

				atlasSpriteData.atlasIndex = textureAtlas.index;
				atlasSpriteData.indexInAtlas = (int) i;
				textureAtlas.elements.Add(atlasSpriteData);
				i++;
			}

            // 增加 barrier 障碍物素材
            var contentMger = ContentManager.instance;
            var obstacleXml = (SceneAddendaConfigContent)contentMger.findContent(global::ContentType.SceneAddendaConfig);
            if (obstacleXml == null)
                return;

            foreach(var barrier in obstacleXml.obstacle_list)
            {
                if (barrier == null)
                    continue;

                var key = barrier.id.ToString();
                var barrierDef = new ObstacleDef();
                barrierDef.ObstacleID = barrier.id;
                barrierDef.textureName = barrier.getImageName();
                // Starts with a white placeholder sprite; the callback swaps in the loaded image's
                // element when the resource arrives.
                barrierDef.fsprite = new FSprite(Futile.whiteElement);
                if(barrierDef.fsprite != null)
                {
                    ResourceManager.instance.LoadResource(barrierDef.textureName, (resource) => {
                            barrierDef.fsprite.SetElementByName(resource.Name);
                        });
                }

                // As with gems, the first obstacle stored under an ID is kept.
                if(!obstacleData.ContainsKey(key))
                    obstacleData[key] = barrierDef;
            }
		}
	}

	/// <summary>
	/// Plain holder of path-length, bonus and solution-count settings; the numbers default to zero
	/// and the Normal and Mass arrays stay null until assigned.
	/// </summary>
	public class GemPathData
	{
		public GemPathData() {/*nothing*/}

		public int max_path_length = 0;
		public float multi_orb_bonus = 0.0f;
		public float combo_bonus = 0.0f;
		public int max_solution_count = 0;

		public float[] Normal;
		public float[] Mass;
	}
	
}
