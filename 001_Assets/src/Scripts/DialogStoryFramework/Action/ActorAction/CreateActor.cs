/*
 * Places a named character sprite on the window that belongs to the running story's background, as
 * the story action tagged "actor". If the name is already cached in the story's
 * DSCharacterImage.Characters, that sprite is added again. Otherwise a sprite is built from a
 * "unit."/"enemy." id, from a src_type/src_value pair, or from a plain resource name, then cached
 * under the name and added at the chosen layer. When a needed content record is not loaded yet,
 * the load is queued, LoadingProgressCallBack is subscribed to ContentManager.notifyProgress and
 * false is returned, and the callback reruns ShowCharacter once loading finishes. Position,
 * rotation, scale, colour and alpha are applied last, after every successful build.
 */
using System;
using System.Linq;
using GalriVo.DialogStoryComponents;
using GalriVo.Utility.Tools;
using GalriVo.UIFramework;
using GalriVo.Utility;

namespace GalriVo.DialogStoryFramework.Action
{
    [DialogStoryAction("actor")]
    public class CreateActor : BaseDialogStoryAction
    {
        #region Parameters

        /// <summary>
        /// Keys looked up in Parameters. Name is required: Start passes it to CheckParamters before
        /// use, and it is also the key the sprite is cached under in Characters.
        /// </summary>
        public const string Name = "name";
        public const string Width = "width";
        public const string Height = "height";
        /// <summary>
        /// Xpos and Ypos values are split on commas, and only the first token is parsed as a float,
        /// so "40,80" gives 40.
        /// </summary>
        public const string Xpos = "xpos";
        public const string Ypos = "ypos";
        /// <summary>
        /// Front,Back,Center
        /// </summary>
        public const string Layer = "layer";
        /// <summary>
        /// The key text is "color". Its value goes through XMLNodeUtility.GetAttributeValue, and
        /// the colour is applied only when that call returns true.
        /// </summary>
        public const string Diffuse = "color";
        public const string Alpha = "alpha";

        /// <summary>
        /// The src_type/src_value path is taken only when both keys are present and src_type is one
        /// of the seven listed types. src_value is parsed with uint.Parse, so text that is negative
        /// or not a number throws.
        /// </summary>
        public const string SourceType = "src_type";
        public const string SourceValue = "src_value";

        /// <summary>
        /// scale is applied before scalex and scaley, so a per-axis key set in the same action is
        /// written after the uniform one.
        /// </summary>
        public const string scale = "scale";
        public const string scaleX = "scalex";
        public const string scaleY = "scaley";
        /// <summary>
        /// alignx and aligny are fractions of the device screen size added to xpos and ypos. For
        /// example, xpos 20 with alignx 0.5 on a 1280-wide screen gives x = 20 + 640 = 660.
        /// </summary>
        public const string alignx = "alignx";
        public const string aligny = "aligny";
        public const string rotation = "rotation";
        #endregion

        /// <summary>
        /// The sprite most recently fetched or built by ShowCharacter. MakeResourceVisible writes
        /// to this field, so it must still hold the placeholder whose resource load was requested.
        /// </summary>
        public FSprite sprite;
        public CreateActor(uint EID, int id)
            : base(EID, id)
        {
        }


        #region implememt BaseDialogStoryAction


        /// <summary>
        /// If ShowCharacter places the sprite straight away, the action is flagged to change and
        /// Start returns true. If it is waiting on content loads, control falls to base.Start(),
        /// and LoadingProgressCallBack sets _isChangeAction later.
        /// </summary>
        public override bool Start()
        {
            CheckParamters(Name);
            DebugUtils.Log("[CreateActor.Start] _isChangeAction: " + _isChangeAction);
            if (ShowCharacter(Parameters[Name]))
            {
                _isChangeAction = true;
                return true;
            }
            return base.Start();
        }

        public override void SynchronousUpdate()
        {
        }
        public override bool Leave()
        {
            return base.Leave();
        }

        /// <summary>
        /// Does no per-frame work and returns true on every call.
        /// </summary>
        public override bool AsynchronousUpdate()
        {
            return true;
        }

        public override bool ShouldChangeAction()
        {
            return base.ShouldChangeAction();
        }

        /// <summary>
        /// Accepts every touch without inspecting it.
        /// </summary>
        public override bool TouchEvent(FTouch touch)
        {
            return true;
        }

        #endregion
        /// <summary>
        /// Returns true once the sprite is placed and configured. Returns false when it has queued
        /// a content load (a later rerun happens through LoadingProgressCallBack), or when the
        /// level has no enemy for the given src_value (no rerun is scheduled).
        /// </summary>
        public bool ShowCharacter(string characterName)
        {
            //First get the character from the dialog story character images
            //we can use this to get sprite for the wnd controller
            DSCharacterImage actors = DialogStoryManager.Instance.GetEnitybyEID<DSCharacterImage>(_CurrRunDialogStoryEID);
            //Get Background Then to get Global Id
            uint bgEID = DialogStoryManager.Instance.GetEnitybyEID<DialogBackground>(this._CurrRunDialogStoryEID).WndEID;
            bool isfound = false;
            // A cached name skips every construction branch below. The transform parameters are
            // still applied afterwards to the reused sprite.
            if (actors.Characters.ContainsKey(characterName))
            {
                isfound = true;
            }


            // The window is looked up by the background's window EID. The Assert further down
            // reports a null result together with that EID.
            Wnds wnd = (GalriVo.UIFramework.Wnds)DWUIManager.Instance.FindWndInstance(bgEID);
            //Determine Layer
            string layer;
            ZOrderIndex zen = ZOrderIndex.DialogFront;

            if (Parameters.TryGetValue(Layer, out layer))
            {
                // ToLower makes the layer match case-insensitive, so "Back" and "BACK" both choose
                // ZOrderIndex.UIBottom.
                switch (layer.ToLower())
                {
                    case "back":
                        zen = ZOrderIndex.UIBottom;
                        break;
                    case "center":
                        zen = ZOrderIndex.DialogCenter;
                        break;
                    case "front":
                        zen = ZOrderIndex.DialogFront;
                        break;
                    default:
                        zen = ZOrderIndex.DialogFront;
                        break;
                }
            }

            DebugUtils.Assert(wnd != null, "no found WndEID :" + bgEID);
            DebugUtils.Log("[CreateActor.ShowCharacter] name: " + characterName + ", isfound: " + isfound);
            if(isfound)
            {
                // The cached sprite is added again at the layer chosen for this action. Its
                // position and other settings are reset below from this action's parameters.
                sprite = actors.Characters[characterName];
                wnd.AddSprite(sprite, zen);
            }
            else
            {
                // Dotted names carry a kind and a content id. For example, "unit.1024" splits into
                // ["unit", "1024"], and 1024 becomes the unit id.
                string[] names = characterName.Split('.');

                if ((!Parameters.ContainsKey(SourceType)) ||
                    (!Parameters.ContainsKey(SourceValue)) ||
                    (!new[] { "suit", "enemy_image", "scene_image", "doctor", "companion", "enemy", "unit" }.Contains(Parameters[SourceType])))
                //If source type is not a custom c# condition, just create a character with the given source image
                {
                    //If we've got a "." in our character names we can make it show more cool stuff
                    if (names.Length > 1 && (names[0] == "unit" || names[0] == "enemy"))
                    {
                        if (names[0] == "unit")
                        {
                            // Convert.ToUInt32 throws when the text after the dot is not a valid
                            // unsigned number.
                            uint id = Convert.ToUInt32(names[1]);
                            UnitContent content = (UnitContent)ContentManager.instance.findContent(id, ContentType.Unit);
                            if (content != null)
                            {
                                //using actual unit content
                                //create an empty sprite
                                sprite = new FSprite(Futile.whiteElement);
                                if (sprite != null)
                                {
                                    sprite.isVisible = false;
                                    //try to load the avatar resource
                                    ResourceManager.instance.LoadResource(content.getImageName(), new Action<BaseResource>(MakeResourceVisible));
                                }
                                // Width and height are set on the placeholder now, before the real
                                // element arrives through MakeResourceVisible.
                                if (Parameters.ContainsKey(Width))
                                {
                                    sprite.width = float.Parse(Parameters[Width]);
                                }
                                if (Parameters.ContainsKey(Height))
                                {
                                    sprite.height = float.Parse(Parameters[Height]);
                                }

                                // The name was not found in Characters earlier, so this Add does
                                // not meet an existing key.
                                actors.Characters.Add(characterName, sprite);
                                wnd.AddSprite(sprite, zen);
                            }
                            else
                            {
                                // The missing unit record is queued and loading starts. The
                                // progress callback then reruns ShowCharacter once the remaining
                                // count reaches zero, and by then findContent should return the
                                // record.
                                ContentManager.instance.addLoadFile(id, ContentType.Unit, true);
                                ContentManager.instance.load(false, true);
                                ContentManager.notifyProgress += LoadingProgressCallBack;
                                return false;
                            }
                        }
                        else if (names[0] == "enemy")
                        {
                            // Mirrors the unit branch, using an EnemyContent record and its image
                            // name.
                            uint id = Convert.ToUInt32(names[1]);
                            EnemyContent content = (EnemyContent)ContentManager.instance.findContent(id, ContentType.Enemy);
                            if (content != null)
                            {
                                //use content
                                //create an empty sprite
                                sprite = new FSprite(Futile.whiteElement);
                                if (sprite != null)
                                {
                                    sprite.isVisible = false;
                                    //try to load the avatar resource
                                    ResourceManager.instance.LoadResource(content.getImageName(), new Action<BaseResource>(MakeResourceVisible));
                                }
                                if (Parameters.ContainsKey(Width))
                                {
                                    sprite.width = float.Parse(Parameters[Width]);
                                }
                                if (Parameters.ContainsKey(Height))
                                {
                                    sprite.height = float.Parse(Parameters[Height]);
                                }

                                actors.Characters.Add(characterName, sprite);
                                wnd.AddSprite(sprite, zen);
                            }
                            else
                            {
                                // Same deferred-load pattern as the unit branch, but for an enemy
                                // record.
                                ContentManager.instance.addLoadFile(id, ContentType.Enemy, true);
                                ContentManager.instance.load(false, true);
                                ContentManager.notifyProgress += LoadingProgressCallBack;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        //otherwise try to load an actual resource by the given name
                        sprite = new FSprite(Futile.whiteElement);
                        if (sprite != null)
                        {
                            sprite.isVisible = false;
                            //try to load the avatar resource
                            ResourceManager.instance.LoadResource(characterName, new Action<BaseResource>(MakeResourceVisible));
                            // Logs the player's current level whenever a sprite is built from a
                            // plain resource name.
                            DebugUtils.LogWarning("DialogStory CreateActor ShowCharacter currentLevel = " + UserData.Instance.data.currentLevel);
                        }
                        //not sure if we need width & height
                        if (Parameters.ContainsKey(Width))
                        {
                            sprite.width = float.Parse(Parameters[Width]);
                        }
                        if (Parameters.ContainsKey(Height))
                        {
                            sprite.height = float.Parse(Parameters[Height]);
                        }
                        // The sprite is cached and attached even though its resource may still be
                        // loading. MakeResourceVisible completes it later.
                        actors.Characters.Add(characterName, sprite);
                        wnd.AddSprite(sprite, zen);
                    }
                }
                else//If its got special condition parameters
                {
                    string srcType = Parameters[SourceType];
                    string srcValue = Parameters[SourceValue];
                    //To keep content id within 32 bit range, we can tempfix with parse
                    uint sourceValue = uint.Parse(srcValue);
                    if (srcType == "suit")
                    {
                        // A suit id is resolved to its image, and that image is loaded
                        // asynchronously into a hidden placeholder.
                        SuitContent content = (SuitContent)ContentManager.instance.findContent(sourceValue, ContentType.Suit);
                        if (content != null)
                        {
                            //create an empty sprite
                            sprite = new FSprite(Futile.whiteElement);
                            if (sprite != null)
                            {
                                sprite.isVisible = false;
                                //try to load the avatar resource
                                ResourceManager.instance.LoadResource(content.getImageName(), new Action<BaseResource>(MakeResourceVisible));
                            }

                            if (Parameters.ContainsKey(Width))
                            {
                                sprite.width = float.Parse(Parameters[Width]);
                            }
                            if (Parameters.ContainsKey(Height))
                            {
                                sprite.height = float.Parse(Parameters[Height]);
                            }

                            actors.Characters.Add(characterName, sprite);
                            wnd.AddSprite(sprite, zen);
                        }
                        else
                        {
                            ContentManager.instance.addLoadFile(sourceValue, ContentType.Suit, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }
                    }
                    else if (srcType == "enemy_image")
                    {
                        // An enemy-image id is resolved the same way as a suit.
                        EnemyImageContent content = (EnemyImageContent)ContentManager.instance.findContent(sourceValue, ContentType.EnemyImage);
                        if (content != null)
                        {
                            //use content
                            //create an empty sprite
                            sprite = new FSprite(Futile.whiteElement);
                            if (sprite != null)
                            {
                                sprite.isVisible = false;
                                //try to load the avatar resource
                                ResourceManager.instance.LoadResource(content.getImageName(), new Action<BaseResource>(MakeResourceVisible));
                            }
                            if (Parameters.ContainsKey(Width))
                            {
                                sprite.width = float.Parse(Parameters[Width]);
                            }
                            if (Parameters.ContainsKey(Height))
                            {
                                sprite.height = float.Parse(Parameters[Height]);
                            }

                            actors.Characters.Add(characterName, sprite);
                            wnd.AddSprite(sprite, zen);
                        }
                        else
                        {
                            ContentManager.instance.addLoadFile(sourceValue, ContentType.EnemyImage, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }
                    }
                    else if (srcType == "scene_image")
                    {
                        // A scene-image id is resolved the same way as a suit.
                        SceneImageContent content = (SceneImageContent)ContentManager.instance.findContent(sourceValue, ContentType.SceneImage);
                        if (content != null)
                        {
                            //use content
                            //create an empty sprite
                            sprite = new FSprite(Futile.whiteElement);
                            if (sprite != null)
                            {
                                sprite.isVisible = false;
                                //try to load the avatar resource
                                ResourceManager.instance.LoadResource(content.getImageName(), new Action<BaseResource>(MakeResourceVisible));
                            }
                            if (Parameters.ContainsKey(Width))
                            {
                                sprite.width = float.Parse(Parameters[Width]);
                            }
                            if (Parameters.ContainsKey(Height))
                            {
                                sprite.height = float.Parse(Parameters[Height]);
                            }

                            actors.Characters.Add(characterName, sprite);
                            wnd.AddSprite(sprite, zen);
                        }
                        else
                        {
                            ContentManager.instance.addLoadFile(sourceValue, ContentType.SceneImage, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }
                    }
                    else if (srcType == "doctor" || srcType == "companion")
                    {
                        // "doctor" always uses team slot 0, while "companion" uses src_value as
                        // the slot. An index past the end is clamped to the last slot: with three
                        // team units and src_value 5, index 2 is used.
                        int index = 0;
                        if (srcType == "companion")
                        {
                            index = (int)sourceValue;
                        }

                        //saftey first!
                        if (index >= UserData.Instance.data.teamUnitIds.Length)
                            index = UserData.Instance.data.teamUnitIds.Length - 1;

                        // From here on, sourceValue holds the unit id taken from the team slot
                        // rather than the parsed slot index.
                        uint unitid = sourceValue = UserData.Instance.data.teamUnitIds[index];

                        UnitContent content = (UnitContent)ContentManager.instance.findContent(unitid, ContentType.Unit);
                        if (content == null)
                        {
                            ContentManager.instance.addLoadFile(unitid, ContentType.Unit, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }

                        // The unit's default suit is used unless the player's bag holds data for
                        // this unit, in which case the suit it is wearing wins.
                        uint suitid = content.default_suit;

                        UnitData userData = UserData.Instance.data.bag_data.GetUnitByID(unitid);
                        if (userData != null)
                        {
                            suitid = userData.wear_suit;
                        }


                        SuitContent suitcontent = (SuitContent)ContentManager.instance.findContent(suitid, ContentType.Suit);
                        if (suitcontent != null)
                        {
                            //create the sprite
                            sprite = new FSprite(suitcontent.getImageName());

                            if (Parameters.ContainsKey(Width))
                            {
                                sprite.width = float.Parse(Parameters[Width]);
                            }
                            if (Parameters.ContainsKey(Height))
                            {
                                sprite.height = float.Parse(Parameters[Height]);
                            }

                            actors.Characters.Add(characterName, sprite);
                            wnd.AddSprite(sprite, zen);
                        }
                        else
                        {
                            ContentManager.instance.addLoadFile(suitid, ContentType.Suit, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }
                    }
                    else if (srcType == "enemy")
                    {
                        // "enemy" reads the player's current level. src_value is passed to
                        // getLevelEnemy, and the level record is loaded first if it is missing.
                        LevelContent c = (LevelContent)ContentManager.instance.findContent(UserData.Instance.data.currentLevel, ContentType.Level);
                        if (c == null)
                        {
                            ContentManager.instance.addLoadFile(UserData.Instance.data.currentLevel, ContentType.Level, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }


                        LevelContent.Enemy enemy = c.getLevelEnemy(sourceValue);
                        if (enemy == null)
                        {
                            // A level without a matching enemy returns false without queueing any
                            // load, so no callback reruns this method.
                            return false;
                        }

                        // Resolving an enemy takes three steps: level entry, then enemy record,
                        // then enemy image. Each missing record triggers its own load-and-retry,
                        // so a cold start can pass through this method up to four times.
                        EnemyContent ec = (EnemyContent)ContentManager.instance.findContent(enemy.enemy_id, ContentType.Enemy);

                        if (ec == null)
                        {
                            ContentManager.instance.addLoadFile(enemy.enemy_id, ContentType.Enemy, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }

                        EnemyImageContent image = (EnemyImageContent)ContentManager.instance.findContent(ec.image_id, ContentType.EnemyImage);
                        if (image != null)
                        {
                            sprite = new FSprite(image.getImageName());

                            if (Parameters.ContainsKey(Width))
                            {
                                sprite.width = float.Parse(Parameters[Width]);
                            }
                            if (Parameters.ContainsKey(Height))
                            {
                                sprite.height = float.Parse(Parameters[Height]);
                            }

                            actors.Characters.Add(characterName, sprite);
                            wnd.AddSprite(sprite, zen);
                        }
                        else
                        {
                            ContentManager.instance.addLoadFile(ec.image_id, ContentType.EnemyImage, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }
                    }
                    else if (srcType == "unit")
                    {
                        // "unit" always shows the unit's default suit and does not consult the
                        // player's bag, unlike "doctor" and "companion".
                        UnitContent content = (UnitContent)ContentManager.instance.findContent(sourceValue, ContentType.Unit);
                        if (content == null)
                        {
                            ContentManager.instance.addLoadFile(sourceValue, ContentType.Unit, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }

                        uint defSuit = content.default_suit;

                        SuitContent suitcontent = (SuitContent)ContentManager.instance.findContent(defSuit, ContentType.Suit);
                        if (suitcontent != null)
                        {
                            sprite = new FSprite(suitcontent.getImageName());

                            if (Parameters.ContainsKey(Width))
                            {
                                sprite.width = float.Parse(Parameters[Width]);
                            }
                            if (Parameters.ContainsKey(Height))
                            {
                                sprite.height = float.Parse(Parameters[Height]);
                            }

                            actors.Characters.Add(characterName, sprite);
                            wnd.AddSprite(sprite, zen);
                        }
                        else
                        {
                            ContentManager.instance.addLoadFile(defSuit, ContentType.Suit, true);
                            ContentManager.instance.load(false, true);
                            ContentManager.notifyProgress += LoadingProgressCallBack;
                            return false;
                        }
                    }
                }
            }
            //Now update position etc based on given parameters
            float xpos;
            float ypos;
            //reset to default
            sprite.x = 100;
            sprite.y = 150;
            //Now do any relative transformations
            xpos = 0;
            ypos = 0;
            if (Parameters.ContainsKey(Xpos))
            {
                string[] tokens = Parameters[Xpos].Split(',');
                xpos = float.Parse(tokens[0]);
            }

            if (Parameters.ContainsKey(Ypos))
            {
                string[] tokens = Parameters[Ypos].Split(',');
                ypos = float.Parse(tokens[0]);
            }

            if (Parameters.ContainsKey(alignx))
            {
                float val = float.Parse(Parameters[alignx]);
                xpos += SceneManager.instance.deviceScreenWidth * (val);
            }

            if (Parameters.ContainsKey(aligny))
            {
                float val = float.Parse(Parameters[aligny]);
                ypos += SceneManager.instance.deviceScreenHeight * (val);
            }
            // These assignments replace the 100,150 written just above.
            sprite.x = xpos;
            sprite.y = ypos;
            //Now handle rotation, scale etc
            if (Parameters.ContainsKey(rotation))
            {
                sprite.rotation = float.Parse(Parameters[rotation]);
            }
            if (Parameters.ContainsKey(scale))
            {
                sprite.scale = float.Parse(Parameters[scale]);
            }
            if (Parameters.ContainsKey(scaleX))
            {
                sprite.scaleX = float.Parse(Parameters[scaleX]);
            }
            if (Parameters.ContainsKey(scaleY))
            {
                sprite.scaleY = float.Parse(Parameters[scaleY]);
            }
            UnityEngine.Color color;
            // The layer variable is reused here to hold the colour text, and then the alpha text.
            if (Parameters.TryGetValue(Diffuse, out layer))
            {
                if (XMLNodeUtility.GetAttributeValue(layer, out color))
                {
                    sprite.color = color;
                }
            }
            if (Parameters.TryGetValue(Alpha, out layer))
            {
                // This runs after the colour step, so an explicit alpha value is applied after any
                // colour set from the "color" key.
                sprite.alpha = float.Parse(layer);
            }
            return true;
        }



        /// <summary>
        /// Runs on every progress notification but acts only when remainCount reaches 0. It
        /// unsubscribes before the rerun, so a further missing record can subscribe again without a
        /// duplicate handler. It then marks the action ready to change.
        /// </summary>
        private void LoadingProgressCallBack(int remainCount, string file)
        {
            if (remainCount == 0)
            {
                ContentManager.notifyProgress -= LoadingProgressCallBack;
                ShowCharacter(Parameters[Name]);
                _isChangeAction = true;
            }
        }

        /// <summary>
        /// Completes a placeholder sprite once its resource is loaded, by switching the sprite to
        /// the element named after the resource and making it visible.
        /// </summary>
        private void MakeResourceVisible(BaseResource resource)
        {
            sprite.SetElementByName(resource.Name);
            sprite.isVisible = true;
        }

    }
}
