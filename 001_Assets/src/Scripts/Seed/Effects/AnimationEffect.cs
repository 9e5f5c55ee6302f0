/*
 * Loads tween definitions from XML into per-variable configs and plays them with GoKit to animate
 * a Futile node. Publish turns each child element into a FloatConfig or ColorConfig, builds its
 * GoTweenConfig, and creates one shared VariableValue per variable name. PlayEffect resets every
 * variable to its From value and starts one tween per config on that VariableValue. While the
 * effect is on the stage, Update copies the current values onto the node's position, scale, alpha,
 * color and label text. A tween chain removes the effect after EffectDuration unless a config
 * repeats forever.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility;

namespace GalriVo.Effects
{
	public class AnimationEffect : SeedEffect
	{			
		/// <summary>
		/// Holds the timing settings shared by float and color tweens; each instance owns a
		/// GoTweenConfig taken from Factory, which the finalizer hands back.
		/// </summary>
		public class BaseConfig
		{
			public BaseConfig()
			{
				Duration = 0.0f;
				VariableName = string.Empty;
				ValueType = string.Empty;
				
				Delay = 0.0f;
				Repeat = 0;
				LoopType = GoLoopType.RestartFromBeginning;
				EaseType = GoEaseType.Linear;

				TweenConfig = Factory.PopConfig();
				DebugUtils.Log("BaseConfig.id: " + TweenConfig.id);
			}
			
			/// <summary>
			/// The copy gets its own tween config through PopWithClone, so the original and the
			/// copy each return a different config when finalized.
			/// </summary>
			public BaseConfig(BaseConfig rhs)
			{
				this.Duration = rhs.Duration;
				this.VariableName = rhs.VariableName;
				this.ValueType = rhs.ValueType;
				this.Delay = rhs.Delay;
				this.Repeat = rhs.Repeat;
				this.LoopType = rhs.LoopType;
				this.EaseType = rhs.EaseType;
				this.TweenConfig = Factory.PopWithClone(rhs.TweenConfig);
				DebugUtils.Log("BaseConfig.rhs.id:" + this.TweenConfig.id);
			}
			
			public float Duration { get; set; }
			public string VariableName { get; set; }
			public string ValueType { get; set; } 
			public float Delay { get; set; }
			public int Repeat { get; set; }
			public GoLoopType LoopType { get; set; }
			public GoEaseType EaseType { get; set; }
			
			public GoTweenConfig TweenConfig{ get; set; }
			
			~BaseConfig()
			{
				Factory.PushConfig(TweenConfig);
			}
			
			/// <summary>
			/// The base returns null; FloatConfig and ColorConfig override it, and the
			/// AnimationEffect copy constructor relies on that to clone its config list.
			/// </summary>
			public virtual BaseConfig Clone()
			{
				return null;
			}
		}

		#region ~~~ Common ~~~

		public class FloatConfig : BaseConfig
		{
			public FloatConfig()
			{
				
			}
			
			public FloatConfig(FloatConfig rhs) : base(rhs)
			{
				this.From = rhs.From;
				this.To = rhs.To;
			}

			public float From { get; set; }
			public float To { get; set; }

			public override BaseConfig Clone()
			{
				return new FloatConfig(this);
			}
		}

		public class ColorConfig : BaseConfig
		{
			public ColorConfig()
			{
				
			}
			
			public ColorConfig(ColorConfig rhs) : base(rhs)
			{
				this.From = rhs.From;
				this.To = rhs.To;
			}
			
			public Color From { get; set; }
			public Color To { get; set; }

			public override BaseConfig Clone()
			{
				return new ColorConfig(this);
			}
		}

		#endregion

		#region ~~~ VariableValue ~~~
		
		/// <summary>
		/// The value a tween writes to and Update reads from; configs that share a variable name
		/// share one instance.
		/// </summary>
		public class VariableValue
		{
			public VariableValue()
			{
				FloatCurrent = 0.0f;
				ColorCurrent = new Color();
				HasReset = false;
			}

			public VariableValue(VariableValue rhs)
			{
				this.ValueType = rhs.ValueType;
				this.HasReset = rhs.HasReset;
			}

			public float FloatCurrent{ get; set; }
			public Color ColorCurrent{ get; set; }
			public string ValueType{ get; set; }
			/// <summary>
			/// Set by ResetProperty once the first config for this variable has applied its From
			/// value, so later configs with the same name don't overwrite it.
			/// </summary>
			public bool HasReset { get; set; }
		}

		#endregion

		/// <summary>
		/// Every loaded tween, in XML order; more than one entry may target the same variable name.
		/// </summary>
		public List<BaseConfig> GoKitConfigList = new List<BaseConfig>();
		public Dictionary<string,VariableValue> VariableList = new Dictionary<string,VariableValue>();
		
		/// <summary>
		/// Captured in SetNode; Update treats the X and Y variables as offsets from this position,
		/// and StopEffect restores it.
		/// </summary>
		protected Vector2 NodeOriginalPosition = new Vector2(0.0f, 0.0f);
		protected float NodeOriginalScale = 1.0F;
		protected float NodeOriginalAlpha = 1.0F;

		protected bool IsTextValueEnabled = false;
		/// <summary>
		/// Set when a loaded config has repeat -1; it keeps PlayEffect's completion handler from
		/// stopping the effect.
		/// </summary>
		protected bool IsStayForever = false;

		#region ~~~ Custom ~~~

		public AnimationEffect()
		{
			EffectType = EffectType.EFFECT_TYPE_ANIMATION;
		}

		/// <summary>
		/// Each VariableValue is rebuilt with only its ValueType and HasReset, and each config is
		/// cloned, so the copy can be played on its own.
		/// </summary>
		public AnimationEffect(AnimationEffect rhs) : base(rhs)
		{
			this.NodeOriginalPosition = rhs.NodeOriginalPosition;
			this.NodeOriginalScale = rhs.NodeOriginalScale;
			this.NodeOriginalAlpha = rhs.NodeOriginalAlpha;
			
			this.IsTextValueEnabled = rhs.IsTextValueEnabled;
			this.IsStayForever = rhs.IsStayForever;
			
			foreach(KeyValuePair<string,VariableValue> item in rhs.VariableList)
			{
				VariableValue newValue = new VariableValue(item.Value);
				this.VariableList.Add(item.Key, newValue);
			}
			
			foreach(BaseConfig config in rhs.GoKitConfigList)
			{
				this.GoKitConfigList.Add(config.Clone());
			}
		}

		/// <summary>
		/// Reads the From value of the first float config named "TextValue"; setting it updates
		/// every such config and turns on label text animation.
		/// </summary>
		public float FromTextValue
		{
			get
			{
				return GetFloatFromValueByKey("TextValue");
			}
			set 
			{
				SetFloatFromValueByKey("TextValue", value);
				IsTextValueEnabled = true;
			}
		}
		
		public float ToTextValue
		{
			get
			{
				return GetFloatToValueByKey("TextValue");
			}
			set 
			{
				SetFloatToValueByKey("TextValue", value);
				IsTextValueEnabled = true;
			}
		}

		/// <summary>
		/// A null node is ignored, so the original position, scale and alpha keep their last
		/// values.
		/// </summary>
		public override void SetNode(FNode node)
		{
			if(node != null)
			{
				base.SetNode(node);

				NodeOriginalPosition = node.GetPosition();
				NodeOriginalScale = node.scale;
				NodeOriginalAlpha = node.alpha;
			}
		}

		public override SeedEffect Clone()
		{
			return new AnimationEffect(this);
		}

		/// <summary>
		/// Hooks Update to Futile's per-frame signal only while the effect is on the stage;
		/// PlayEffect's chain adds it at start.
		/// </summary>
		public override void HandleAddedToStage()
		{
			Futile.instance.SignalUpdate += Update;			
			base.HandleAddedToStage();
		}
		
		public override void HandleRemovedFromStage()
		{
			Futile.instance.SignalUpdate -= Update;
			base.HandleRemovedFromStage();
		}

		#region ~~~ Publish ~~~

		/// <summary>
		/// Saving writes nothing and returns false; loading reads each child element, adds the
		/// configs it builds, resets all variables, and returns true.
		/// </summary>
		public override bool Publish(XmlNode node, bool isSaving)
		{
			base.Publish(node, isSaving);
			
			if (isSaving)
			{
			}
			else //Load
			{
				foreach (XmlNode tweenNode in node)
				{
					XmlAttribute varibleNameAttribute = tweenNode.Attributes["name"];
					if(varibleNameAttribute != null)
					{
						BaseConfig animConfig = null;
						XmlAttribute valueTypeAttribute = tweenNode.Attributes["type"];
						
						XmlAttribute fromValueAttribute = tweenNode.Attributes["from_value"];
						XmlAttribute toValueAttribute = tweenNode.Attributes["to_value"];
						
						// An element needs type, from_value and to_value; a type other than
						// "float" or "color" leaves animConfig null and the element is skipped.
						if(valueTypeAttribute != null && fromValueAttribute != null && toValueAttribute != null)
						{
							if(valueTypeAttribute.Value == "float")
							{
								animConfig = new FloatConfig();
								FloatConfig conf = animConfig as FloatConfig;
								if(conf != null)
								{
									conf.From = float.Parse(fromValueAttribute.Value);
									conf.To = float.Parse(toValueAttribute.Value);
								}
							}
							else if(valueTypeAttribute.Value == "color")
							{
								animConfig = new ColorConfig();
								ColorConfig conf = animConfig as ColorConfig;
								if(conf != null)
								{
									conf.From = ParseColor(fromValueAttribute.Value);
									conf.To = ParseColor(toValueAttribute.Value);
								}
							}
						}
						
						XmlAttribute durationAttribute = tweenNode.Attributes["duration"];
						
						XmlAttribute repeatCountAttribute = tweenNode.Attributes["repeat"];
						
						XmlAttribute loopTypeAttribute = tweenNode.Attributes["loop_type"];
						
						XmlAttribute easetypeAttribute = tweenNode.Attributes["ease_type"];
						
						XmlAttribute delayAttribute = tweenNode.Attributes["delay"];
						
						if (animConfig != null)
						{
							animConfig.ValueType = valueTypeAttribute.Value;
							animConfig.VariableName = varibleNameAttribute.Value;
							if(durationAttribute != null)
							{
								animConfig.Duration = float.Parse(durationAttribute.Value);
							}
							
							if (repeatCountAttribute != null)
							{
								animConfig.Repeat = Int32.Parse(repeatCountAttribute.Value);
								// A repeat of -1 marks the whole effect as staying on screen after
								// its duration.
								if (animConfig.Repeat == -1)
								{
									IsStayForever = true;
								}
							}
							
							if (loopTypeAttribute != null)
							{
								animConfig.LoopType = GetLoopType(loopTypeAttribute.Value);
							}
							
							if (easetypeAttribute != null)
							{
								animConfig.EaseType = GetEaseType(easetypeAttribute.Value);								
							}
							
							if (delayAttribute != null)
							{
								// A delay attribute below 0.001 is raised to 0.001, so
								// GenerateTweenConfig always sets a delay when the attribute is
								// present.
								animConfig.Delay = Mathf.Max(float.Parse(delayAttribute.Value), 0.001f);
							}
							
							// The tween config is built only after all attributes are set, because
							// To, Repeat, LoopType, EaseType and Delay are baked into it.
							GenerateTweenConfig(animConfig);
							GenerateVariable(animConfig);
							this.GoKitConfigList.Add(animConfig);
						}												
					}
				}	
				
				ResetProperty();
				
				return true;
			}
			
			return false;
		}

		#endregion

		#region ~~~ Common ~~~

		/// <summary>
		/// Variables are reset to their From values before the tweens start, so each play starts
		/// from the configured values rather than where the last play ended.
		/// </summary>
		public override void PlayEffect()
		{
			PlaySound();
			ResetProperty();
			
			foreach (BaseConfig config in GoKitConfigList)
			{			
				VariableValue value;
				// A config whose variable is missing from VariableList gets no tween.
				VariableList.TryGetValue(config.VariableName, out value);
				
				if (value != null)
				{
					Factory.CreateGoTo(value, config.Duration, config.TweenConfig);
				}									
			}
			
			if (this.Node != null)
			{
				GoTweenChain goTweenChain = Factory.CreateTweenChain();
				// The chain only waits; its begin and complete handlers add the effect to the
				// stage and stop it after EffectDuration.
				goTweenChain.appendDelay(this.EffectDuration);
				goTweenChain.setOnBeginHandler((tween) =>{
					Futile.stage.AddChild(this);
				});
				
				goTweenChain.setOnCompleteHandler((tween) => {
					if (!IsStayForever)
					{
						// Rounding can leave the label one step short of the target, so the final
						// text is forced to the rounded ToTextValue; for example a current 99.4
						// and target 100 gives 99, which is replaced by "100".
						if (IsTextValueEnabled)
						{
							FLabel label = Node as FLabel;
							if (label != null)
							{
								float value = Mathf.Round(GetFloatCurrentValueByKey("TextValue"));
								float target = Mathf.Round(this.ToTextValue);
								if (target != value)
								{
									DebugUtils.Log("****** setOnCompleteHandler GetFloatCurrentValueByKey(TextValue) : " 
									               + Mathf.Round(GetFloatCurrentValueByKey("TextValue")) 
									               + " != ToTextValue : " + Mathf.Round(this.ToTextValue) + " ******");
									label.text = string.Format("{0:0}", target);
								}
							}
						}
						
						StopEffect();
					}
				});				
				
				goTweenChain.play();	
			}
		}

		/// <summary>
		/// Alpha and color are not restored here, only scale and position.
		/// </summary>
		public override void StopEffect()
		{
			if (Node != null)
			{
				Node.scale = NodeOriginalScale;
				Node.SetPosition(NodeOriginalPosition);
				
				RemoveFromContainer();
			}
			
			// Tweens are killed both on the effect and on every VariableValue, since PlayEffect
			// targets the variables.
			Go.killAllTweensWithTarget(this);
			foreach (VariableValue variable in VariableList.Values)
			{
				Go.killAllTweensWithTarget(variable);
			}
		}

		/// <summary>
		/// Called every frame while on the stage. A missing X or Y variable reads as 0, so the node
		/// stays at its original position; with an original x of 100 and X at 20, x becomes 120.
		/// </summary>
		public void Update()
		{
			if (Node != null)
			{
				float value = 0.0f;
				
				if(VariableList.ContainsKey("Scale"))
				{
					value = GetFloatCurrentValueByKey("Scale");
					Node.scale = IsApplyOriginalScale ? value * NodeOriginalScale : value;
				}
				
				value = GetFloatCurrentValueByKey("X");
				Node.x = NodeOriginalPosition.x + value;
				
				value = GetFloatCurrentValueByKey("Y");
				Node.y = NodeOriginalPosition.y + value;
					
				if(VariableList.ContainsKey("Alpha"))
				{
					value = GetFloatCurrentValueByKey("Alpha");
					Node.alpha = value;
				}
				
				// The color key is only applied when present, so GetColorCurrentValueByKey's white
				// default never overwrites a node's color here.
				if(VariableList.ContainsKey("Color"))
				{
					FSprite sprite = Node as FSprite;
					if(sprite != null)
					{
						sprite.color = GetColorCurrentValueByKey("Color");
					}
					
					FLabel label = Node as FLabel;
					if(label != null)
					{
						label.color = GetColorCurrentValueByKey("Color");
					}
				}
				
				if(IsTextValueEnabled)
				{
					FLabel label = Node as FLabel;
					if(label != null)
					{
						float value2 = Mathf.Round(GetFloatCurrentValueByKey("TextValue"));
						label.text = string.Format("{0:0}", value2);
					}
				}
			}
		}

		/// <summary>
		/// Swaps in a fresh GoTweenConfig and returns the old one to Factory, then tweens
		/// FloatCurrent or ColorCurrent toward To. From is never put in the tween; ResetProperty
		/// writes it to the variable before play.
		/// </summary>
		protected void GenerateTweenConfig(BaseConfig baseConfig)
		{
			if (baseConfig != null)
			{
				GoTweenConfig config = Factory.PopConfig();
				if (config != null)
				{
					
					if(baseConfig.TweenConfig != null)
					{
						Factory.PushConfig(baseConfig.TweenConfig);
					}
					else
					{
						DebugUtils.LogError("baseConfig == null!");
					}
					
					baseConfig.TweenConfig = config;
					
					AbstractGoTweenProperty goTweenProperty = null;
					if(baseConfig.ValueType == "float")
					{
						FloatConfig floatConfig = baseConfig as FloatConfig;
						if(floatConfig != null)
						{
							// "FloatCurrent" and "ColorCurrent" match VariableValue's property
							// names, which the tween writes on its target.
							goTweenProperty = new FloatTweenProperty("FloatCurrent", floatConfig.To, false);
						}
					}
					else if(baseConfig.ValueType == "color")
					{
						ColorConfig colorConfig = baseConfig as ColorConfig;
						if(colorConfig != null)
						{
							goTweenProperty = new ColorTweenProperty("ColorCurrent", colorConfig.To, false);
						}
					}
					
					if(goTweenProperty != null)
					{
						config.addTweenProperty(goTweenProperty);
						// A Repeat of 0 leaves the iteration count at the config's default.
						if(baseConfig.Repeat != 0)
						{
							config.setIterations(baseConfig.Repeat, baseConfig.LoopType);
						}
						
						config.setEaseType(baseConfig.EaseType);
						if(baseConfig.Delay > 0)
						{
							config.setDelay(baseConfig.Delay);
						}
					}
				}
			}
		}

		/// <summary>
		/// The first config for a name creates the variable and fixes its ValueType; later configs
		/// with that name reuse it.
		/// </summary>
		protected void GenerateVariable(BaseConfig config)
		{
			if (config != null && !VariableList.ContainsKey(config.VariableName))
			{
				VariableValue variableValue = new VariableValue();
				variableValue.ValueType = config.ValueType;
				VariableList.Add(config.VariableName, variableValue);
			}
		}

		#endregion

		#region ~~~ Get/Set ~~~

		/// <summary>
		/// Returns 0 when the key is missing, which Update relies on for absent X and Y.
		/// </summary>
		protected float GetFloatCurrentValueByKey(string key)
		{
			float value = 0.0f;
			VariableValue variable;
			VariableList.TryGetValue(key, out variable);
			if (variable != null)
			{
				value = variable.FloatCurrent;
			}
			
			return value;
		}

		protected void SetFloatCurrentValueByKey(string key, float newValue)
		{
			VariableValue variable;
			VariableList.TryGetValue(key, out variable);
			if (variable != null)
			{
				variable.FloatCurrent = newValue;
			}
		}

		/// <summary>
		/// Returns the first float config's From for the key, or 0 if none matches.
		/// </summary>
		protected float GetFloatFromValueByKey(string key)
		{
			foreach (BaseConfig config in GoKitConfigList)
			{
				if (config.VariableName == key)
				{
					FloatConfig floatConfig = config as FloatConfig ;
					if (floatConfig != null)
					{
						return floatConfig.From;
					}					
				}				
			}	
			
			return 0.0f;
		}
		
		/// <summary>
		/// Updates every float config with this name and rebuilds each tween config.
		/// </summary>
		protected void SetFloatFromValueByKey(string key, float newValue)
		{
			foreach (BaseConfig config in GoKitConfigList)
			{
				if (config.VariableName == key)
				{
					FloatConfig floatConfig = config as FloatConfig ;
					if (floatConfig != null)
					{
						floatConfig.From = newValue;
						GenerateTweenConfig(floatConfig);
					}					
				}				
			}	
		}
			
		protected float GetFloatToValueByKey(string key)
		{
			foreach (BaseConfig config in GoKitConfigList)
			{
				if (config.VariableName == key)
				{
					FloatConfig floatConfig = config as FloatConfig ;
					if (floatConfig != null)
					{
						return floatConfig.To;
					}					
				}				
			}	
			
			return 0.0f;
		}
		
		/// <summary>
		/// The To value is baked into the tween property, so the tween config must be rebuilt after
		/// each change.
		/// </summary>
		protected void SetFloatToValueByKey(string key, float newValue)
		{
			foreach (BaseConfig config in GoKitConfigList)
			{
				if (config.VariableName == key)
				{
					FloatConfig floatConfig = config as FloatConfig ;
					if (floatConfig != null)
					{
						floatConfig.To = newValue;
						GenerateTweenConfig(floatConfig);
					}					
				}				
			}	
		}
		
		protected Color GetColorCurrentValueByKey(string key)
		{
			Color color = Color.white;
			VariableValue variable;
			VariableList.TryGetValue(key, out variable);
			if (variable != null)
			{
				color = variable.ColorCurrent;
			}
			
			return color;
		}

		#endregion

		#region ~~~ Help function ~~~
		
		/// <summary>
		/// Clearing HasReset first lets each variable take the From of only the first config naming
		/// it; with two "Alpha" configs whose From values are 0 and 1, Alpha starts at 0.
		/// </summary>
		protected void ResetProperty()
		{
			foreach(KeyValuePair<string,VariableValue> item in VariableList)
			{
				item.Value.HasReset = false;
			}
			
			foreach (BaseConfig config in GoKitConfigList)
			{							
				VariableValue value;
				VariableList.TryGetValue(config.VariableName, out value);		
				if(value != null && !value.HasReset)
				{
					if (config.ValueType == "float")
					{
						FloatConfig configFloat = config as FloatConfig;
						value.FloatCurrent = configFloat.From;
					}
					else if (config.ValueType == "color")
					{
						ColorConfig configColor = config as ColorConfig;
						value.ColorCurrent = configColor.From;
					}
					
					value.HasReset = true;
				}
			}
			
			// For text animation the start value comes from the label's current text; text that
			// does not parse as a number gives 0.
			if(IsTextValueEnabled && Node != null)
			{
				FLabel label = Node as FLabel;
				if(label != null)
				{
				
					FromTextValue = ParseTextToFloat(label);
					SetFloatFromValueByKey("TextValue", FromTextValue);
					SetFloatCurrentValueByKey("TextValue", FromTextValue);
				}
			}
		}

		#endregion

		#region ~~~ Parse data ~~~

		/// <summary>
		/// An empty or unknown name, such as "ElasticIn", yields Linear.
		/// </summary>
		protected GoEaseType GetEaseType(string easeType)
		{
			GoEaseType returnValue = GoEaseType.Linear;
			if (!string.IsNullOrEmpty(easeType))
			{
				switch (easeType)
				{
				case "CubicIn":
					returnValue = GoEaseType.CubicIn;
					break;
				case "CubicOut":
					returnValue = GoEaseType.CubicOut;
					break;
				case "CubicInOut":
					returnValue = GoEaseType.CubicInOut;
					break;
				case "QuadIn":
					returnValue = GoEaseType.QuadIn;
					break;
				case "QuadOut":
					returnValue = GoEaseType.QuadOut;
					break;
				case "QuadInOut":
					returnValue = GoEaseType.QuadInOut;
					break;
				case "BackIn":
					returnValue = GoEaseType.BackIn;
					break;
				case "BackInOut":
					returnValue = GoEaseType.BackInOut;
					break;
				case "BackOut":
					returnValue = GoEaseType.BackOut;
					break;
				case "BounceIn":
					returnValue = GoEaseType.BounceIn;
					break;
				case "BounceInOut":
					returnValue = GoEaseType.BounceInOut;
					break;
				case "BounceOut":
					returnValue = GoEaseType.BounceOut;
					break;
				case "Linear":
					returnValue = GoEaseType.Linear;
					break;
				default:
					break;
				}
			}
			
			return returnValue;
		}

		/// <summary>
		/// Only "PingPong" changes the result; "Restart", empty or unknown names all give
		/// RestartFromBeginning.
		/// </summary>
		protected GoLoopType GetLoopType(string loopType)
		{
			GoLoopType returnValue = GoLoopType.RestartFromBeginning;
			if (!String.IsNullOrEmpty(loopType))
			{
				switch (loopType)
				{
				case "PingPong":
					returnValue = GoLoopType.PingPong;
					break;
				case "Restart":
					break;
				default:
					break;
				}
			}
			
			return returnValue;
		}
		
		protected float ParseTextToFloat(FLabel label)
		{
			float returnValue = 0.0f;
			if(label != null)
			{
				float.TryParse(label.text, out returnValue);
			}
			
			return returnValue;
		}

		#endregion
		
		#endregion
	}
}
