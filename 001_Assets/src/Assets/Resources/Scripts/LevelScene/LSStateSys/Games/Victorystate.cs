/*
 * Runs the level scene's victory step. On entry, in one call, it records the win, advances
 * level-pack progress for the selected season, adds gifts, works out earned experience, raises the
 * drop-rate bonus, saves user data and reports achievements. onUpdate waits until _EndTime and
 * then names Score as the next state.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
    using System;
    using UnityEngine;
    using GalriVo.Utility;
    using GalriVo.Utility.Tools;

    [LSGameState(LSGameStateMachine.StateID.Victory)]
    public class Victorystate : LSGameState
    {
        /// <summary>
        /// Time.time value, four seconds after entry, after which onUpdate moves on to Score.
        /// </summary>
        private float _EndTime;

        public Victorystate() { }

        public override bool onEnterState() 
        {
            PopupGameStatus.OnVictoryStateEnterState();
            scene.pickedLeaveSceneIndex = 1;
            scene.onDisplayVictory();
            _EndTime = Time.time + 4;

            FlurryBindings.LogEventParams("Gameplay", "Victory,FinishState");
            string season = UserData.Instance.data.selectedSeason;
            bool isActivity = false;
            string seasonLevelProgress = string.Empty;

            // The pack kind is picked by testing prefixes of the selected season name in this
            // order. A name matching an earlier prefix never reaches a later branch, and a name
            // matching none unlocks nothing.
            if (season.StartsWith("Season"))
            {
                LevelFlowContent.Level levelprogress = UserData.Instance.data.levelProgressData.GetCurrentProgress(season);
                if (levelprogress != null)
                {
                    // Only a win on the season's current frontier level unlocks the next level.
                    // Winning a replayed earlier level leaves progress unchanged.
                    if (levelprogress.id == UserData.Instance.data.currentLevel)
                    {
                        UserData.Instance.data.levelProgressData.UnlockNext(season);
                    }
                }
            }
            else if (season.StartsWith("Fan Levels"))
            {

            }
            else if (season.StartsWith("Special Level"))
            {
                UserData.Instance.data.levelProgressData.UnlockNextWithSpecial(season, (int)UserData.Instance.data.currentLevel, true);
            }
            else if (season.StartsWith(LevelProgress.PREMIUM))
            {
                UserData.Instance.data.levelProgressData.UnlockNextWithPremiumOrKids(season, (int)UserData.Instance.data.currentLevel, LevelProgress.PREMIUM, true);
                isActivity = true;
                seasonLevelProgress = LevelProgress.PREMIUM;
            }
            else if (season.StartsWith(LevelProgress.KIDS))
            {
                UserData.Instance.data.levelProgressData.UnlockNextWithPremiumOrKids(season, (int)UserData.Instance.data.currentLevel, LevelProgress.KIDS, true);
                isActivity = true;
                seasonLevelProgress = LevelProgress.KIDS;
            }

            // For premium and kids packs, the pack config can pair a free pack with a paid pack.
            // When this season is the free_pack of the entry bound to it, the same level is also
            // unlocked in the paid_pack.
            if (isActivity && !string.IsNullOrEmpty(seasonLevelProgress))
            {
                LevelPackConfigContent levelPackConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
                if (levelPackConfigContent != null)
                {
                    var packNode = levelPackConfigContent.level_pack_list.Find(n => n.level_pack_name == seasonLevelProgress);
                    if (packNode != null)
                    {
                        var progressNode = packNode.packArc.Find(n => n.bind == season);
                        if (progressNode != null && !string.IsNullOrEmpty(progressNode.paid_pack) 
                            && !string.IsNullOrEmpty(progressNode.free_pack) && progressNode.free_pack.Equals(season))
                        {
                            UserData.Instance.data.levelProgressData.UnlockNextWithPremiumOrKids(progressNode.paid_pack, (int)UserData.Instance.data.currentLevel, seasonLevelProgress, true);
                        }
                    }
                }
            }

            FlurryBindings.LogEventParams("Gameplay", UserData.Instance.data.currentLevel + ",FinishedLevelId");
            UserData.Instance.AddGiftsToBag();

            //calc exp
            LevelContent levelContent = (LevelContent)ContentManager.instance.findContent(UserData.Instance.data.currentLevel, ContentType.Level);
            if (levelContent != null)
            {
                float addExp = (int)levelContent.exp;
                ConfigContent configContent = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);
                if (configContent != null)
                {
                    string tempSeason = ContentHelper.convertSimpleLevelPackName(UserData.Instance.data.selectedSeason);
                    addExp += addExp * (configContent.getArgumentDetailWithFloat("LevelConfig##" + tempSeason, "add_exp_ratio") / 100f);
                }
                UserData.Instance.data.stageEarnedExp = (int)addExp;
            }

            //tutorial
            if (UserData.Instance.data.UITutorialState == 1)
            {
                // Winning while the tutorial is at step 1 moves it to step 2 and enables the back
                // button.
                UserData.Instance.data.UITutorialState = 2;
                GalriVo.UIFramework.UIBackButtonManager.EnableBackButton(true);
            }

            // Each win adds 0.3 to incDropRate, capped at 15. For example, 14.9 becomes 15.2 and
            // is then clamped to 15.
            UserData.Instance.data.incDropRate += 0.3f; if (UserData.Instance.data.incDropRate > 15f) { UserData.Instance.data.incDropRate = 15f; }
            // The save comes after progress, gifts, exp and drop rate are all updated.
            // Achievements are saved through their own Save call below.
            UserData.Instance.Save(true);

            //achievements
            LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;
            // The achievement totals come from the LevelScene, so nothing is reported when the
            // current scene is not one.
            if (levelScene != null)
            {
                GalriVo.DoctorWho.GameAchievement.ReportMatches(1);
                GalriVo.DoctorWho.GameAchievement.ReportCombos(levelScene.inLevelTotalCombo);
                GalriVo.DoctorWho.GameAchievement.ReportBeatLevels(levelScene.reportachievementdata);
                GalriVo.DoctorWho.GameAchievement.ReportDefeatEnemies(levelScene.reportachievementdata);
                GalriVo.DoctorWho.GameAchievement.ReportUseAllyAbilitiseTimes(levelScene.reportachievementdata);
                GalriVo.DoctorWho.GameAchievement.Save();
            }

            return true;
        }

        public override void onUpdate()
        {
            if (Time.time < _EndTime)
                return;

            _NextState = LSGameStateMachine.StateID.Score;
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            // Touches are swallowed: the method returns true without acting on them.
            return true;
        }

        public override void HandleComplete(StateInput stateInput)
        {
            DebugUtils.Log("VictoryState HandleComplete");
        }
    }
}
