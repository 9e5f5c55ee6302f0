/*
 * Turns one level content record into a Level object and appends it to Levels. The object holds
 * gem drop weights, a name/value component list per enemy, a scene and enemy placements per wave,
 * and loaded dialog story data. buildLevel must run before the other methods, because they index
 * Levels by position in build order. Those methods read the list through the static instance,
 * which belongs to the first LevelBuilder constructed since the last Release. PreloadWaveResources
 * loads a wave's images and reports back through a counting callback. CreateWave then spawns the
 * wave's monsters, gives each its enemy components through DWMonsterManager, and sorts the
 * manager's monster list.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using GalriVo.Utility.Tools;
using GalriVo.Control;
using GalriVo.Utility;

using System.Linq;

using GalriVo.GemFramework;
using GalriVo.PerkSkillFrameWork;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;
using GalriVo.MathFramework;


using GalriVo.DropFramework;
using GalriVo.DialogStoryFramework;

public class LevelBuilder
{
    /// <summary>
    /// Set only by the first constructor call while null. Instance methods read instance.Levels
    /// rather than this.Levels, so a later builder's own list is never used by them.
    /// </summary>
    static LevelBuilder instance = null;
    /// <summary>
    /// Clears the shared instance so the next LevelBuilder constructed becomes the one the instance
    /// methods read.
    /// </summary>
    public static void Release()
    {
        if (instance != null)
        {
            instance = null;
        }
    }

    public LevelBuilder()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public const float MONSTER_SPRITE_SCALE = 1.0f;

    /// <summary>
    /// Used as plain numbers: CreateMonsterObj places a new monster at WIDTH / 2 = 160 and MIN_Y =
    /// 750.
    /// </summary>
    public enum MonsterConfig
    {
        MIN_X = 0,
        MIN_Y = 750,
        WIDTH = 320,
        HEIGHT = 485,
        NumMonsters = 3,
    };

    /// <summary>
    /// Precondition: content of type Level must exist for id, and the scene content for every
    /// wave's scene_id must exist too. Each call appends one more Level, so Levels indexes follow
    /// the order of calls.
    /// </summary>
    public void buildLevel(uint id)
    {
        // Content loaded at this step.
        GemsConfigContent gemContent = ContentManager.instance.findContent(ContentType.GemsConfig) as GemsConfigContent;

        // Get the Gem Skin Data on server
        if (UserData.Instance.data.gemSkinData == null)
        {
            // Gives the skin loop below an empty list to iterate when the user owns no gem skins.
            UserData.Instance.data.gemSkinData = new List<uint>();
        }

        LevelContent levelContent = ContentManager.instance.findContent(id, ContentType.Level) as LevelContent;

        Level leve = new Level();
        
        // drop gem rate
        List<SimpleGemDef> drop_gems = new List<SimpleGemDef>();

        // Level-supplied rates win. Otherwise six default gems are used, with weights 17 × 5 + 15
        // = 100.
        if (levelContent.gems_drop != null && levelContent.gems_drop.Count > 0)
        {
            foreach (LevelContent.DropGem dropGem in levelContent.gems_drop)
            {
                drop_gems.Add(new LevelBuilder.SimpleGemDef((uint)dropGem.id, dropGem.rate));
            }
        }
        else
        {
            drop_gems.Add(new SimpleGemDef(1u, 17f));
            drop_gems.Add(new SimpleGemDef(2u, 17f));
            drop_gems.Add(new SimpleGemDef(3u, 17f));
            drop_gems.Add(new SimpleGemDef(4u, 17f));
            drop_gems.Add(new SimpleGemDef(5u, 17f));
            drop_gems.Add(new SimpleGemDef(6u, 15f));
        }

        // Swaps in skins: when an owned skin id has the same attribute as a drop gem, that entry's
        // id becomes the skin id, so the chance is keyed by the skin. Later skins are compared
        // against the already replaced id.
        if (gemContent != null)
        {
            foreach (uint dropId in UserData.Instance.data.gemSkinData)
            {
                foreach (SimpleGemDef def in drop_gems)
                {
                    if (gemContent.isSameAttributeGem(dropId, def.gemId))
                    {
                        def.gemId = dropId;
                    }
                }
            }
        }

        foreach (SimpleGemDef def in drop_gems)
        {
            // Uses indexer assignment, so two entries with the same gem id leave the last chance
            // instead of failing.
            leve.GemsChance[(int)def.gemId] = def.chance;
        }


        leve.id = levelContent.id;
        leve.name = levelContent.name;
        leve.count = levelContent.waves.Count;

        leve.Scenes.Clear();
        leve.Enemys.Clear();

        // *** Level Enemys parse below
        // Enemy parse   
        foreach (LevelContent.Enemy tmpEnemy in levelContent.enemies_mod)
        {
            // initial enemy entry
            Level.Enemy enemyEntry = new Level.Enemy();
            // Only the first property set of each level enemy is read, so properties must hold at
            // least one entry.
            LevelContent.Enemy.Property levelEnemyProperty = tmpEnemy.properties[0];
            uint enemyId = tmpEnemy.enemy_id;
            enemyEntry.id = (uint)(tmpEnemy.id);

            // Component names act as keys: CreateWave looks up a manager entity by each Name, so
            // the names must match what DWMonsterManager knows.
            addComponentToEnemy(enemyEntry, "hp", levelEnemyProperty.hp.ToString());
            addComponentToEnemy(enemyEntry, "attackvalue", levelEnemyProperty.atk.ToString());
            addComponentToEnemy(enemyEntry, "attackcount", levelEnemyProperty.cd.ToString());
            addComponentToEnemy(enemyEntry, "image", enemyId.ToString());
            addComponentToEnemy(enemyEntry, "enemyid", enemyEntry.id.ToString());
            addComponentToEnemy(enemyEntry, "defend", levelEnemyProperty.def.ToString());
            addComponentToEnemy(enemyEntry, "Vulnerability", levelEnemyProperty.attribute.ToString());
            // ability
            if (levelEnemyProperty.abilities != null)
            {
                foreach (AbilityData abilityData in levelEnemyProperty.abilities.abilities)
                {
                    // The field order is positional: name, cd twice, rate, count, link_image,
                    // roll_hp divided by 100 (50 becomes 0.5), the GM name, then every extra
                    // parameter, all joined by commas.
                    string str = abilityData.name + "," + abilityData.cd + "," + abilityData.cd + "," + abilityData.rate + "," + abilityData.count + "," + abilityData.link_image + "," + (((float)abilityData.roll_hp) / 100f) + "," + abilityData.getAbilityGMName();
                    foreach (string para in abilityData.parameters)
                    {
                        str += "," + para;
                    }
                    addComponentToEnemy(enemyEntry, "ability", str);
                }
            }

            // monster dropItems
            bool bDailyLevel = false;
            DailyMissionConfigContent.DailyLevelData dailyLevelData = null;
            // Daily drops apply only when daily missions are enabled and this level has daily
            // data. In every other case the enemy's normal drop is used.
            if (UserData.Instance.IsDailyMissionEnable())
            {
                bDailyLevel = UserData.Instance.GetDailyLevelDataByLevelID((int)leve.id, out dailyLevelData);
            }

            int dropId = -1;
            if (bDailyLevel)
            {
                // Daily Mission User ...
                if (levelEnemyProperty.daily_drop_data_array != null && dailyLevelData != null && dailyLevelData.drop_type_id < (uint)levelEnemyProperty.daily_drop_data_array.Count)
                {
                    DailyDropData dailyDropData = levelEnemyProperty.getDailyDropDataBytypeID((int)dailyLevelData.drop_type_id);
                    if (dailyDropData != null && dailyDropData.daily_drop != null)
                    {
                        // Drop card key is level id × 1000 + enemy entry id, so level 12, enemy 3
                        // gives 12003. When no card is built, dropId stays -1 and is still stored
                        // as the dropItem component.
                        dropId = DropBuilder.Instance.buildDropCard((int)leve.id * 1000 + (int)enemyEntry.id, dailyDropData.daily_drop);
                    }
                }
            }
            else
            {
                // normal someone :)
                if (levelEnemyProperty.drop != null)
                {
                    dropId = DropBuilder.Instance.buildDropCard((int)leve.id * 1000 + (int)enemyEntry.id, levelEnemyProperty.drop);
                }
            }
            addComponentToEnemy(enemyEntry, "dropItem", dropId.ToString());

            leve.Enemys.Add(enemyEntry);
        }

        // *** Waves parse below
        // Wave parse
        for (int i = 0; i < levelContent.waves.Count; ++i)
        {
            LevelContent.Wave waveResource = levelContent.waves[i];
            Level.Wave waveEntry = new Level.Wave();
            // Wave ids are 1-based (the first wave gets id 1), and Waves is keyed by them. WaveId
            // in PreloadWaveResources and CreateWave therefore starts at 1.
            waveEntry.id = (uint)(i + 1);

            // Timer
            if (levelContent.limit_time > 0)
            {
                waveEntry.Properties["timedmode"] = levelContent.limit_time.ToString();
            }
            if (levelContent.limit_count > 0)
            {
                waveEntry.Properties["turnmode"] = levelContent.limit_count.ToString();
            }
            // Stored as text; IsBossFight parses it back.
            waveEntry.Properties["bossfight"] = waveResource.boss_fight.ToString();

            // Scene
            string sceneKey = waveResource.scene_id.ToString();
            // Scenes are cached per level by scene_id text, so waves sharing a scene share one
            // Scene object and its images are built once.
            if (leve.Scenes.ContainsKey(sceneKey) == false)
            {
                SceneContent sceneContent = ContentManager.instance.findContent(waveResource.scene_id, ContentType.Scene) as SceneContent;
                Level.Wave.Scene newScene = new Level.Wave.Scene();
                newScene.Name = sceneKey;
                // Depth is the image's index in its own list, so backgrounds and foregrounds are
                // each numbered from 0.
                for (int sceneImageIndex = 0; sceneImageIndex < sceneContent.bg_list.Count; sceneImageIndex++)
                {
                    Level.Wave.Scene.Property newBackGround = createSceneProperty(sceneContent.bg_list[sceneImageIndex], sceneImageIndex);
                    newScene.BackGrounds.Add(newBackGround);
                }

                for (int sceneImageIndex = 0; sceneImageIndex < sceneContent.fg_list.Count; sceneImageIndex++)
                {
                    Level.Wave.Scene.Property newForeGround = createSceneProperty(sceneContent.fg_list[sceneImageIndex], sceneImageIndex);
                    newScene.ForeGrounds.Add(newForeGround);
                }

                leve.Scenes.Add(newScene.Name, newScene);
            }
            waveEntry.GameScene = leve.Scenes[sceneKey];

            // When the cache holds an entry keyed "Scene1", every wave uses it in place of its own
            // scene.
            if (leve.Scenes.ContainsKey("Scene1"))
            {
                waveEntry.GameScene = leve.Scenes["Scene1"];
            }

            // enemy
            foreach (LevelContent.Wave.Enemy enemy in waveResource.enemies)
            {
                Level.Wave.Scene.WaveEnemyData waveEnemyData = new LevelBuilder.Level.Wave.Scene.WaveEnemyData();
                waveEnemyData.id = enemy.id;
                // Stays 0 when the wave enemy id has no level enemy definition.
                // PreloadWaveResources looks up enemy content by this value.
                waveEnemyData.texture_id = 0;
                
                LevelContent.Enemy levelDefineEnemy = levelContent.getLevelEnemy(waveEnemyData.id);
                LevelContent.Enemy levelEnemy = levelDefineEnemy;
                if (levelEnemy != null)
                {
                    waveEnemyData.texture_id = levelEnemy.enemy_id;
                }
                waveEnemyData.posX = enemy.pos_x;
                waveEnemyData.posY = enemy.pos_y;
                // The 0-based wave position, which CreateWave later attaches as the "index"
                // component.
                waveEnemyData.index = i;
                waveEntry.EnemyDatas.Add(waveEnemyData);
            }

            // Without a grid, the wave keeps its empty default MatchGrid.
            if (waveResource.match_grid != null)
            {
                waveEntry.MatchGrid = waveResource.match_grid;
            }


            leve.Waves.Add(waveEntry.id, waveEntry);
        }

        // Add to list
        Levels.Add(leve);

        // A script containing "<stories>" is parsed as dialog XML directly. Otherwise dialog comes
        // from the "DialogStoryData" asset file.
        if (levelContent.script != null && levelContent.script.Contains("<stories>"))
        {
            DebugUtils.Log("Handle dialogstorydata from server");
            XmlDocument tmpDoc = new XmlDocument();
            tmpDoc.LoadXml(levelContent.script);
            DialogStoryBuilder.Instance.ParseDialogStoryXmlDoc(ref tmpDoc);
        }
        else
        {
            AssetHelper.ParseFile("DialogStoryData", DialogStoryBuilder.Instance.ParseDialogStoryXmlDoc);
        }
    }

    /// <summary>
    /// Create a property for the scene image.
    /// </summary>
    /// <param name="sceneImage">Scene image.</param>
    /// <param name="depth">Image rendering depth.</param>
    public Level.Wave.Scene.Property createSceneProperty(SceneContent.Image sceneImage, int depth)
    {
        // Image positions are offsets from the screen-dependent scene origin, so the scene follows
        // the device height.
        Vector2 root = getSceneOrigin();

        Level.Wave.Scene.Property newProperty = new Level.Wave.Scene.Property();
        newProperty.Name = sceneImage.getImageName();
        newProperty.Position = new Vector2(sceneImage.pos_x + root.x, sceneImage.pos_y + root.y);
        newProperty.InitPosition = newProperty.Position;
        newProperty.Depth = depth;
        newProperty.Anchor = new Vector2(sceneImage.an_x, sceneImage.an_y);
        newProperty.Size = new Vector2(sceneImage.width, sceneImage.height);
        // A tilt_x of 0 is replaced by 25, so (0, 10) becomes (25, 10). Any nonzero tilt is kept
        // as given.
        if (sceneImage.tilt_x == 0f)
        {
            newProperty.Tilt = new Vector2(25f, sceneImage.tilt_y);
        }
        else
        {
            newProperty.Tilt = new Vector2(sceneImage.tilt_x, sceneImage.tilt_y);
        }
        return newProperty;
    }

    /// <summary>
    /// Always appends without checking for an existing name, which is how one enemy carries several
    /// "ability" components.
    /// </summary>
    public void addComponentToEnemy(Level.Enemy enemy, string name, string val)
    {
        Level.Enemy.Component tmp;
        tmp = new Level.Enemy.Component();
        tmp.Name = name;
        tmp.Value = val;
        enemy.Components.Add(tmp);
    }

    #region Level Data Handle

    public class Level
    {
        public class Wave
        {
            public class Scene
            {
                public class WaveEnemyData
                {
                    public uint id;
                    public uint texture_id;

                    public float posX;
                    public float posY;
                    public int index;
                }
                public class Property
                {
                    public string Name;
                    public Vector2 Size;
                    public Vector2 Position;
                    public Vector2 InitPosition;
                    public Vector2 Anchor;
                    public int Depth;
                    public Vector2 Tilt;
                }

                public string Name;
                public List<Property> BackGrounds = new List<Property>();
                public List<Property> ForeGrounds = new List<Property>();

                /// <summary>
                /// Orders both image lists by ascending Depth; buildLevel adds them already in
                /// depth order.
                /// </summary>
                public void Sort()
                {
                    BackGrounds.Sort((x, y) => { return x.Depth.CompareTo(y.Depth); });
                    ForeGrounds.Sort((x, y) => { return x.Depth.CompareTo(y.Depth); });
                }
            } 

            public uint id;
            public List<Scene.WaveEnemyData> EnemyDatas = new List<Scene.WaveEnemyData>();
            public Scene GameScene;
            public bool isCreateObstacle = false;
            
            public Dictionary<string, string> BackgroundProperties = new Dictionary<string, string>();
            public Dictionary<string, string> Properties = new Dictionary<string, string>();
        
            public List<List<int>> MatchGrid = new List<List<int>>();

            /// <summary>
            /// True only when "bossfight" parses as the unsigned number 1. A missing key,
            /// non-numeric text or any other number gives false.
            /// </summary>
            public bool IsBossFight()
            {
                string p;

                if (Properties.TryGetValue("bossfight", out p))
                {
                    uint isFight;
                    if (uint.TryParse(p, out isFight))
                        return isFight == 1 ? true : false;
                }

                return false;
            }
        }

        public class Enemy
        {
            public class Component
            {
                public string Name;
                public string Value;
            }
            public uint id;
            public List<Component> Components = new List<Component>();

            /// <summary>
            /// ToList makes a new list holding the same Component objects. Adding components to the
            /// clone leaves the level's template enemy unchanged, which CreateWave relies on.
            /// </summary>
            public Enemy Clone()
            {
                var newEnemy = new Enemy();
                newEnemy.id = id;
                newEnemy.Components = this.Components.ToList();
                return newEnemy;
            }
        }

        public int count;
        public uint id;
        public string name;
        public string[] gemColor = new string[] { "1", "2", "3", "4", "5", "6" };
        public Dictionary<uint, Wave> Waves = new Dictionary<uint, Wave>();
        /// <summary>
        /// Values are relative weights, not percentages; they need not sum to 100, and perks can
        /// raise them.
        /// </summary>
        public Dictionary<int/*enum gem type*/, float/*rate*/> GemsChance = new Dictionary<int, float>();
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public Dictionary<string, Wave.Scene> Scenes = new Dictionary<string, Wave.Scene>();
        public List<Enemy> Enemys = new List<Enemy>();
    }

    public class SimpleGemDef
    {
        public SimpleGemDef(uint id, float c)
        {
            gemId = id;
            chance = c;
        }
        public uint gemId { get; set; }
        public float chance { get; set; }
    }

    public List<Level> Levels = new List<Level>();

    /// <summary>
    /// Weighted pick over GemsChance. With default weights 17,17,17,17,17,15 the total is 100; a
    /// roll of 40 passes cumulative sums 17 and 34 and stops at 51, returning "3". Zero weights are
    /// skipped. The argument indexes Levels, not waves.
    /// </summary>
    public string GenerateRandomGemID(uint waveIndex)
    {
        Level level = instance.Levels[(int)waveIndex];

        float chanceTotal = 0f;
        foreach (var G in level.GemsChance)
        {
            chanceTotal += G.Value;
        }

        // Unity's float Range can return the total itself, which the last nonzero weight still
        // catches through the <= test.
        float rand = UnityEngine.Random.Range(0, chanceTotal);

        chanceTotal = 0;
        foreach (var G in level.GemsChance)
        {
            if (G.Value == 0) continue;
            chanceTotal += G.Value;
            if (rand <= chanceTotal)
            {
                return G.Key.ToString();
            }
        }
        return level.GemsChance.Last().Value.ToString();
    }

    /// <summary>
    /// Asks the perk system, with command 21 and the gem's color, for an extra rate per gem and
    /// adds it to that gem's weight. Each call adds again, so repeated calls stack.
    /// </summary>
    public void FixDropGemRateByPerk(uint waveIndex)
    {
        Level level = instance.Levels[(int)waveIndex];

        Dictionary<int, float> fix_petter = new Dictionary<int, float>();

        // get fix perk
        foreach (KeyValuePair<int, float> keyVal in level.GemsChance)
        {
            DROP_GEM_STRONG_RATE_IPT ipt = new DROP_GEM_STRONG_RATE_IPT(21);
            ipt.color = GemLoader.ConvertKeyToCokor(keyVal.Key);
            // The result is cast with as and read without a null check, so the perk system must
            // answer this command with a DROP_GEM_STRONG_RATE_OPT.
            DROP_GEM_STRONG_RATE_OPT opt = Singleton<PerkSkillSys>.Instance.TriggetCommand(ipt) as DROP_GEM_STRONG_RATE_OPT;

            // record
            fix_petter.Add(keyVal.Key, opt.addreate);
        }

        // fix perk
        foreach (KeyValuePair<int, float> keyVal in fix_petter)
        {
            level.GemsChance[keyVal.Key] = level.GemsChance[keyVal.Key] + keyVal.Value; 
        }
    }

    /// <summary>
    /// Checks only the first built level's weights, whatever other levels exist.
    /// </summary>
    public bool isHaveGemID(int gemid)
    {
        foreach(var G in instance.Levels[0].GemsChance)
        {
            if(G.Key == gemid) 
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Wave Handle

    /// <summary>
    /// Expects bg + fg + enemy count completions. Each load callback adds one to the shared
    /// counter, and action receives every requested name once the counter reaches the total. When
    /// the wave has no scene, nothing is loaded and action is not called.
    /// </summary>
    public void PreloadWaveResources(int WaveIndex, int WaveId, Action<List<string>> action)
    {
        var wave = instance.Levels[WaveIndex].Waves[(uint)WaveId];
        if (wave.GameScene != null)
        {
            int resourceCount = 0;
            // Example: 2 backgrounds, 1 foreground and 3 enemies give 6; action fires on the sixth
            // completion.
            int totalResourceCount = wave.GameScene.BackGrounds.Count + wave.GameScene.ForeGrounds.Count + wave.EnemyDatas.Count;
            List<string> waveResources = new List<string>(totalResourceCount);
            foreach (var p in wave.GameScene.BackGrounds)
            {
                waveResources.Add(p.Name);
                ResourceManager.instance.LoadResource(p.Name, resource =>
                {
                    resourceCount++;
                    if (resourceCount >= totalResourceCount)
                    {
                        if (action != null)
                        {
                            action(waveResources);
                        }
                    }
                });
            }
            foreach (var p in wave.GameScene.ForeGrounds)
            {
                waveResources.Add(p.Name);
                ResourceManager.instance.LoadResource(p.Name, resource =>
                {
                    resourceCount++;
                    if (resourceCount >= totalResourceCount)
                    {
                        if (action != null)
                        {
                            action(waveResources);
                        }
                    }
                });
            }

            // Tracks enemy image names already requested in this call, so a repeated image is
            // counted at once instead of being loaded again.
            List<string> ResNames = new List<string>(10);
            foreach (var p in wave.EnemyDatas)
            {
                EnemyContent enemyContent = ContentManager.instance.findContent(p.texture_id,ContentType.Enemy) as EnemyContent;
                if(enemyContent != null)
                {
                    // Names are added for every enemy with content, so the list handed to action
                    // can repeat an image name.
                    waveResources.Add(enemyContent.getImageName());
                    string result = ResNames.Find( (string item) => { return item == enemyContent.getImageName() ; });
                    if(!String.IsNullOrEmpty(result) ) 
                    {
                        resourceCount++;
                        if (resourceCount >= totalResourceCount)
                        {
                            if (action != null)
                            {
                                action(waveResources);
                            }
                        }
                        continue;
                    }
                    ResNames.Add(enemyContent.getImageName());
                    ResourceManager.instance.LoadResource(enemyContent.getImageName(), resource =>
                    {
                        resourceCount++;
                        if (resourceCount >= totalResourceCount)
                        {
                            if (action != null)
                            {
                                action(waveResources);
                            }
                        }
                    });
                }
                else
                {
                    // An enemy without content counts toward the total without being loaded,
                    // keeping the expected count reachable.
                    resourceCount ++;
                }
            }
        }
    }

    /// <summary>
    /// Creates a monster object for each wave enemy and finds the level enemy with the same id. It
    /// clones that enemy, adds position and wave index, assigns every component to the manager
    /// entity matching its name and the monster's EID, then initializes the UI. A wave enemy with
    /// no matching definition still gets an object, but no data and no InitUI.
    /// </summary>
    public LevelBuilder.Level.Wave CreateWave(int WaveIndex, int WaveId, FContainer addTo)
    {
        var wave = instance.Levels[WaveIndex].Waves[(uint)WaveId];
        foreach (var p in wave.EnemyDatas)
        {
            //Create the Monster
            MonsterObject monster = CreateMonsterObj(p.id, addTo);
            uint entry = monster.EID;

            foreach (var tempEnemy in instance.Levels[WaveIndex].Enemys)
            {
                if (tempEnemy.id == p.id)
                {
                    var enemy = tempEnemy.Clone();

                    addComponentToEnemy(enemy, "posX", p.posX.ToString());
                    addComponentToEnemy(enemy, "posY", p.posY.ToString());
                    addComponentToEnemy(enemy, "index", p.index.ToString());

                    //Create Param for Monster
                    foreach (Level.Enemy.Component param in enemy.Components)
                    {
                        GalriVo.MonsterFramework.DWMonsterManager.Instance.GetEnitybyKeyAndEID(param.Name, entry).AssignData(monster, param.Value);
                    }
                    //Init Monster
                    monster.InitUI(false, addTo);
                }
            }
        }
        // Runs over the manager's whole monster list, which includes any monster objects created
        // earlier and still held there.
        foreach (var item in GalriVo.MonsterFramework.DWMonsterManager.Instance.monsterObjects)
        {
            item.InitPostion();
        }
        // Sorts by x descending, so monsters at x 500, 200 and 350 end up ordered 500, 350, 200.
        GalriVo.MonsterFramework.DWMonsterManager.Instance.monsterObjects.Sort((foo1, foo2) => { return foo2.Position.x.CompareTo(foo1.Position.x); });  

        return wave;
    }

    #endregion

    #region Monsters Handle
    /// <summary>
    /// Get the battle scene origin.
    /// </summary>
    /// <returns>The battle scene origin.</returns>
    public Vector2 getSceneOrigin()
    {
        const float HIGH_SCREEN_X = 640f;
        const float SHORT_SCREEN_Y = 911f;
        const float CENTER_SHORT_SCREEN_Y = 748f;
        const float LONG_SCREEN_Y = 1136f;
        const float CENTER_LONG_SCREEN_Y = 960f;

        Vector2 sceneOrigin = new Vector2();

        // Clamps the height to 960–1136, maps it linearly to a factor from 0 to 1, and shifts y up
        // to 163 above 748. A height of 1048 gives factor 0.5, offset 81.5 and origin (320,
        // 829.5).
        float deviceScreenHeight = SceneManager.instance.deviceScreenHeight;

        if (deviceScreenHeight > LONG_SCREEN_Y)
            deviceScreenHeight = LONG_SCREEN_Y;
        if (deviceScreenHeight < CENTER_LONG_SCREEN_Y)
            deviceScreenHeight = CENTER_LONG_SCREEN_Y;

        float factor = (deviceScreenHeight - CENTER_LONG_SCREEN_Y) / (LONG_SCREEN_Y - CENTER_LONG_SCREEN_Y);

        float offsetY = (SHORT_SCREEN_Y - CENTER_SHORT_SCREEN_Y) * factor;

        sceneOrigin.x = HIGH_SCREEN_X / 2;
        sceneOrigin.y = CENTER_SHORT_SCREEN_Y + offsetY;
        return sceneOrigin;
    }

    /// <summary>
    /// Creates the manager component, wraps it with a "GameDefault" sprite at the default spot
    /// (160, 750), registers it in the manager's list and adds it to the container. Both steps must
    /// happen before CreateWave's sort and InitPostion pass.
    /// </summary>
    public static MonsterObject CreateMonsterObj(uint id, FContainer addTo)
    {
        GalriVo.MonsterFramework.Monster monster = GalriVo.MonsterFramework.DWMonsterManager.Instance.CreateComponent(id);
        FSprite spr = new FSprite("GameDefault");

        MonsterObject mon = MonsterObject.CreateCMonsterObject(monster.EID, spr);

        mon.x = (float)((int)MonsterConfig.WIDTH / 2);
        mon.y = (float)MonsterConfig.MIN_Y;

        spr.scaleX = MONSTER_SPRITE_SCALE;
        spr.scaleY = MONSTER_SPRITE_SCALE;

        GalriVo.MonsterFramework.DWMonsterManager.Instance.monsterObjects.Add(mon);
        addTo.AddChild(mon);
        return mon;
    }
    #endregion

}
