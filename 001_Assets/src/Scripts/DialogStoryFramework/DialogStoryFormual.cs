/*
 * Holds the trigger predicates that dialog story scripts name in formulas, plus the reflection
 * helpers that find them. Each trigger is a public method tagged with DialogStoryTriggerAttribute
 * that takes its arguments as strings. Each one reads live game state, such as gems, monsters, the
 * level's state machine or the wave index, and returns true when its condition holds. All but the
 * gem check return false unless the current scene is a LevelScene. CreateFormulaDelegate walks the
 * public methods and hands each tagged one to a handler; Goto uses it to pick a method by trigger
 * name and then invokes it with the arguments from SplitParameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalriVo.GemFramework;
using GalriVo.MonsterFramework;
using GalriVo.DialogStoryFramework;
using GalriVo.Utility.Tools;
using GalriVo.Utility;

namespace GalriVo.DialogStoryFramework
{
    public class DialogStoryFormual
    {
        /// <summary>
        /// These are the category names passed as the second argument of each trigger attribute.
        /// </summary>
        public const string TRIGGER_WAIT_TYPE = "wait";
        public const string TRIGGER_NORMAL_TYPE = "Normal";
        public const string TRIGGER_JUMP_TYPE = "jump";
        //Don't forget to make these categories consistant
        #region Trigger Formualas

        /// <summary>
        /// Compares gem type
        /// </summary> 
        /// <param name="comparatype"></param>
        /// <param name="comparecount"></param>
        [DialogStoryTrigger("comparegemtype", TRIGGER_NORMAL_TYPE)]
        public bool TSCompareGemType(params string[] parameters)
        {
            // The arguments are a gem type and a minimum count. For example, "2,3" is true when
            // three or more gems list type 2 among their types.
            int comparatype;
            DebugUtils.Assert(Int32.TryParse(parameters[0], out comparatype), "Expecting to parse int --> " + parameters[0]);
            int comparecount;
            DebugUtils.Assert(Int32.TryParse(parameters[1], out comparecount), "Expecting to parse int --> " + parameters[1]);

            uint[] gems = DWGemManager.Instance.GetAllEID();
            // Each gem's types are cast to long before comparing, and a gem counts once however
            // many of its types match.
            var q = from eid in gems
                    where (DWGemManager.Instance.gemtypes[eid].types.Where(type => ((long)type == comparatype)).Count() != 0)
                    select eid;
            List<uint> l = q.ToList();
            if (l.Count >= comparecount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the monster GEM ID.
        /// </summary>
        /// <param name="id">Identifier.</param>
        [DialogStoryTrigger("checkmonsterlifebyid", TRIGGER_JUMP_TYPE)]
        public bool TSJumpCheckMonsterLifeByID(params string[] parameters)
        {
            // The loop stops at the first monster without a MonsterID component and returns false,
            // even if a later monster would match.
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                int id = Int32.Parse(parameters[0]);
                for (int index = 0; index < DWMonsterManager.Instance.monsterObjects.Count; index++)
                {
                    MonsterObject monsterObj = DWMonsterManager.Instance.monsterObjects[index];
                    if (DWMonsterManager.Instance.GetEnitybyEID<MonsterID>(monsterObj.EID) == null)
                    {
                        DebugUtils.LogWarning("no found monster");

                        return false;
                    }
                    // The int argument and the uint id are both widened to long for the
                    // comparison, so a negative argument never matches.
                    uint monsterID = DWMonsterManager.Instance.GetEnitybyEID<MonsterID>(monsterObj.EID).id;
                    if (id == monsterID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [DialogStoryTrigger("waitattack", TRIGGER_WAIT_TYPE)]
        public bool TSWaitAttack(params string[] parameters)
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                // Ignores its arguments and is true only while the level state machine is in
                // MATCH3ATTACKTIMER.
                if (scene.lsFiniteStatMachine.CurrentStateID == (int)LevelScene.ELEvelState.MATCH3ATTACKTIMER)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// waits the battle state.
        /// </summary>
        /// <returns><c>true</c>, if battle state was waited, <c>false</c> otherwise.</returns>
        /// <param name="parameters">Parameters.</param>
        [DialogStoryTrigger("checkbattlesysstate", TRIGGER_WAIT_TYPE)]
        public bool TSWaitCheckBattleSysState(params string[] parameters)
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                int state = Int32.Parse(parameters[0]);
                DebugUtils.Log("checkbattlesysstate :" + state);
                // Compares the battle system's current turn id with the argument.
                if (scene.battleSys.CurrentTurnID == state)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the monster number.
        /// </summary>
        /// <returns><c>true</c>, if monster number was checked, <c>false</c> otherwise.</returns>
        /// <param name="parameters">Parameters.</param>
        [DialogStoryTrigger("checkenemycount", TRIGGER_WAIT_TYPE)]
        public bool TSCheckEnemyCount(params string[] parameters)
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                // This is an exact equality check: "0" is true only when no monster objects
                // remain.
                if (DWMonsterManager.Instance.monsterObjects.Count == Int32.Parse(parameters[0]))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks the state of the game.
        /// </summary>
        /// <returns><c>true</c>, if game state was checked, <c>false</c> otherwise.</returns>
        /// <param name="parameters">Parameters.</param>
        [DialogStoryTrigger("checkgamestate", TRIGGER_WAIT_TYPE)]
        public bool TSWaitCheckGameState(params string[] parameters)
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                int gamestate = Int32.Parse(parameters[0]);
                // The argument is the numeric state id, compared with the level state machine's
                // current state.
                if (scene.lsFiniteStatMachine.CurrentStateID == gamestate)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks the monster use ability.
        /// </summary>
        /// <returns><c>true</c>, if monster use ability was checked, <c>false</c> otherwise.</returns>
        /// <param name="parameters">Parameters.</param>
        [DialogStoryTrigger("checkmonsterability", TRIGGER_WAIT_TYPE)]
        public bool TSWaitCheckMonsterUseAbility(params string[] parameters)
        {

            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                // The arguments are a monster list index, an ability name and a round. An index at
                // or past the monster count returns false.
                int monsterIndex = Int32.Parse(parameters[0]);
                string ability_name = parameters[1];
                int round = Int32.Parse(parameters[2]);

                if (DWMonsterManager.Instance.monsterObjects.Count <= monsterIndex)
                {
                    return false;
                }
                MonsterObject monsterObj = DWMonsterManager.Instance.monsterObjects[monsterIndex];
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monsterObj.EID) == null)
                {
                    DebugUtils.LogWarning("no found Monster");

                    return false;
                }
                MonsterAbility monsterAbility = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(monsterObj.EID);
                for (int index = 0; index < monsterAbility.datas.Count; index++)
                {
                    MonsterAbility.data abilityData = monsterAbility.datas[index];
                    // True when any ability entry on that monster has the given name and its
                    // NowRound equals the round.
                    if (abilityData.name == ability_name && abilityData.NowRound == round)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the monster use ability by identifier.
        /// </summary>
        /// <returns><c>true</c>, if monster use ability by identifier was checked, <c>false</c> otherwise.</returns>
        /// <param name="parameters">Parameters.</param>
        [DialogStoryTrigger("checkmonsterabilitybyid", TRIGGER_WAIT_TYPE)]
        public bool TSWaitCheckMonsterUseAbilityByID(params string[] parameters)
        {

            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                int id = Int32.Parse(parameters[0]);
                string ability_name = parameters[1];
                int round = Int32.Parse(parameters[2]);
                MonsterAbility monsterAbility = null;
                foreach (MonsterObject monsterObj in DWMonsterManager.Instance.monsterObjects)
                {
                    // Unlike checkmonsterlifebyid, this skips monsters without a MonsterID and
                    // keeps searching; the first monster whose id matches supplies the abilities.
                    if (DWMonsterManager.Instance.GetEnitybyEID<MonsterID>(monsterObj.EID) == null)
                    {
                        DebugUtils.LogWarning("no found monster");
                        continue;
                    }
                    uint monst_id = DWMonsterManager.Instance.GetEnitybyEID<MonsterID>(monsterObj.EID).id;
                    if (id == monst_id)
                    {
                        monsterAbility = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(monsterObj.EID);
                        break;
                    }
                }

                // If no monster matched, monsterAbility is still null and the check returns false.
                if (monsterAbility == null)
                {
                    UnityEngine.Debug.Log("should found ability");
                    return false;
                }
                foreach (MonsterAbility.data data in monsterAbility.datas)
                {
                    if (data.name == ability_name && data.NowRound == round)
                    {
                        return true;
                    }
                }


            }
            return false;
        }
        /// <summary>
        /// Checks the tutorial gem get to end.
        /// </summary>
        /// <returns><c>true</c>, if tutorial gem get to end was checked, <c>false</c> otherwise.</returns>
        /// <param name="parameters">Parameters.</param>
        [DialogStoryTrigger("checkgettoend", TRIGGER_WAIT_TYPE)]
        public bool TSWaitCheckTutorialGemGetToEnd(params string[] parameters)
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                // Ignores its arguments and reports the tutorial data's isGetToEnd flag.
                if (scene.tutorialData.isGetToEnd)
                {
                    return true;
                }
            }
            return false;
        }

        [DialogStoryTrigger("waitwaveindex", TRIGGER_WAIT_TYPE)]
        public bool TSWaitWaveIndex(params string[] parameters)
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                // The argument is parsed as a uint and compared with the current wave index.
                if (scene.currWaveIndex == UInt32.Parse(parameters[0]))
                    return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Splits on commas: the first token is the trigger name and the rest become the arguments.
        /// For example, "checkmonsterabilitybyid,7,x,2" gives the name checkmonsterabilitybyid and
        /// ["7","x","2"]. With no comma, only funname is set and parameters keeps its previous
        /// value.
        /// </summary>
        public static void SplitParameter(String formula, ref string funname, ref string[] parameters)
        {
            string[] strings = formula.Split(',');
            funname = strings[0];
            if (strings.Length > 1)
            {

                parameters = new string[strings.Length - 1];

                Array.Copy(strings, 1, parameters, 0, strings.Length - 1);
            }
        }
        public delegate void HandleCreateFormual(object attr, MethodInfo info);
        public void CreateFormulaDelegate(HandleCreateFormual handler)
        {
            // GetMethods with no flags returns the public instance and static methods, including
            // inherited ones.
            MethodInfo[] methodInfos = this.GetType().GetMethods();

            foreach (MethodInfo tinfo in methodInfos)
            {
                object[] attributes = tinfo.GetCustomAttributes(true);
                foreach (object attr in attributes)
                {


                    // The exact type comparison skips attributes derived from
                    // DialogStoryTriggerAttribute. Each matching attribute on a method causes one
                    // handler call.
                    if (attr.GetType() == typeof(DialogStoryTriggerAttribute))
                    {
                        handler(attr, tinfo);
                    }

                }
            }
        }
    }
}
