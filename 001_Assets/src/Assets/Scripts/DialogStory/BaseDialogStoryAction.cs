/*
 * Base type for one dialog story step. DialogStorySys calls Start, then AsynchronousUpdate on each
 * update until ShouldChangeAction or a false result ends the step, and then Leave. Start
 * subscribes SynchronousUpdate to the Futile update signal and Leave removes it, so overrides
 * should keep both base calls. Parameters and ScriptName look up this step's script entry by story
 * EID and script index every time they are read.
 */
using System;
using System.Collections.Generic;
using GalriVo.ComponentSys;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.DialogStoryComponents;

namespace GalriVo.DialogStoryFramework
{
	public class BaseDialogStoryAction
	{
		protected UInt32		_CurrRunDialogStoryEID;
		protected Int32			_ScriptID;
		protected bool			_isChangeAction;
		public const string 	Tag = "tag";

		public BaseDialogStoryAction(UInt32 EID, Int32 id)
		{
			_CurrRunDialogStoryEID = EID;
			_ScriptID = id;
		}

		public virtual bool Start()
		{
			Futile.instance.SignalUpdate += SynchronousUpdate;
			return true;
		}

		public virtual void SynchronousUpdate()
		{

		}

		public virtual bool Leave()
		{
			Futile.instance.SignalUpdate -= SynchronousUpdate;
			return true;
		}

		public virtual bool AsynchronousUpdate()
		{
			return true;
		}

		public virtual bool ShouldChangeAction()
		{
			return _isChangeAction;
		}

		public virtual bool TouchEvent(FTouch touch)
		{
			return true;
		}

		protected void CheckParamters(params String[] ParamterNames)
		{
			for (Int32 i = 0; i < ParamterNames.Length; ++i)
			{
				// Asserts that each given name is a key of this step's script parameters, and
				// reports the script name when one is missing.
				DebugUtils.Assert(Parameters.ContainsKey(ParamterNames[i]), "scriptName:["+ScriptName+"] , there must have the paramter:["+ ParamterNames[i] +"]");
			}
		}

		protected Dictionary<string, string> Parameters {
			get {
				DialogAction d = DialogStoryManager.Instance.GetEnitybyEID<DialogAction>(_CurrRunDialogStoryEID);
				if (d == null) { return null; }

				return d.scripts[_ScriptID].paramters;
			}
		}

		protected string ScriptName {
			get {
				DialogAction d = DialogStoryManager.Instance.GetEnitybyEID<DialogAction>(_CurrRunDialogStoryEID);
				if (d == null) { return "NoName"; }
				
				return d.scripts[_ScriptID].Name;
			}
		}
			
	}
}
