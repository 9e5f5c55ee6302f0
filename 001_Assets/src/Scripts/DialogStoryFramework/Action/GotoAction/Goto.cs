/*
 * Moves the dialog story script by an offset when a trigger formula holds. Start resolves the
 * offset from jumprow or jumptag and splits the formula into a trigger name and its arguments. It
 * then asks the shared DialogStoryFormual to report each trigger-tagged method to
 * HandleCreateFormula, which remembers the method whose trigger name matches. AsynchronousUpdate
 * calls that method once by reflection and, on true, writes the offset to
 * DialogStorySys.offsetScriptIndex.
 */
using System;
using System.Reflection;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.DialogStoryFramework.Action
{
    /// <summary>
    /// Goto is used for jumping to one line based on the triggered result offset.
    /// The parameter is offset++.
    /// </summary>
    [DialogStoryAction("goto")]
    public class Goto : BaseDialogStoryAction
    {
        #region Parameters
        public const string formula = "formula";
        public const string jumprow = "jumprow";
        public const string jumptag = "jumptag";
        #endregion

        string _FormulaName;
        string[] _FormulaParameters;
        /// <summary>
        /// Holds the row count taken from jumprow, or the offset DialogStorySys computes for a tag
        /// within this script.
        /// </summary>
        int _offsetIndex;
        /// <summary>
        /// Set only by HandleCreateFormula during Start, and read by the reflective call in
        /// AsynchronousUpdate.
        /// </summary>
        string toCheckMethodName;
        public Goto(uint EID, int id)
            : base(EID, id)
        {
        }

        #region Implement BaseDialogStoryAction

        public override bool Start()
        {
            CheckParamters(new string[] { formula });
            string info;
            if (Parameters.TryGetValue(jumprow, out info))
            {
                _offsetIndex = Int32.Parse(info);
                DebugUtils.Log("it uses [jumprow]");
            }
            else if (Parameters.TryGetValue(jumptag, out info))
            {
                _offsetIndex = Singleton<DialogStorySys>.Instance.GetOffsetScriptIndexByTag(Int32.Parse(info), _ScriptID);
                DebugUtils.Log("it uses [jumptag]");
            }
            else
            {
                DebugUtils.Assert(false, "You must use [jumprow] or [jumptag]");
            }

            // For example, the formula "checkenemycount,0" gives the name checkenemycount and the
            // arguments ["0"]; a formula without commas leaves the arguments unchanged.
            DialogStoryFormual.SplitParameter(Parameters[formula], ref _FormulaName, ref _FormulaParameters);
            Singleton<DialogStorySys>.Instance.dialogStoryFormula.CreateFormulaDelegate(new DialogStoryFormual.HandleCreateFormual(HandleCreateFormula));
            return base.Start();
        }

        public override bool Leave()
        {
            return base.Leave();
        }

        public override void SynchronousUpdate()
        {
        }

        public override bool AsynchronousUpdate()
        {

            // The argument array is passed as the single params string[] argument of the trigger
            // method, invoked on the shared formula instance.
            bool ret = (bool)typeof(DialogStoryFormual).GetMethod(toCheckMethodName).Invoke(Singleton<DialogStorySys>.Instance.dialogStoryFormula, new object[] { _FormulaParameters });
            if (ret)
            {
                DebugUtils.Log("Goto skipping by offset: " + _offsetIndex);
                Singleton<DialogStorySys>.Instance.offsetScriptIndex = _offsetIndex;
            }
            else
            {
                DebugUtils.Log("Goto received false result...");
            }
            // The action finishes after one evaluation, whether the formula returned true or
            // false.
            _isChangeAction = true;
            return true;
        }

        public override bool ShouldChangeAction()
        {
            return base.ShouldChangeAction();
        }

        public override bool TouchEvent(FTouch touch)
        {
            return true;
        }

        #endregion

        public void HandleCreateFormula(object attr, MethodInfo info)
        {
            // Called once per trigger-tagged method. Only an attribute whose Name equals the
            // formula name records a method, and a later match overwrites an earlier one.
            string typename = ((DialogStoryTriggerAttribute)attr).Name;
            if (_FormulaName != typename)
                return;
            toCheckMethodName = info.Name;
        }
    }
}
