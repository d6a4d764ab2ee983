/*
 * Reads five on/off mod settings into static flags and uses Harmony patches on the game's skill
 * breakthrough plate that each check those flags before doing anything. One prefix can replace a
 * grid's success rate, and one postfix rewrites a combat skill's clear time. Another postfix, run
 * after a plate is built, can scatter extra bonus grids over its inner cells and change the state
 * of template 2 grids. The flags are only set in OnModSettingUpdate, so the patches see false
 * until that has run.
 */
using System;
using GameData.Domains;
using GameData.Serializer;
using GameData.Domains.CharacterCalc;
using GameData.Common;
using System.Collections.Generic;
using TaiwuModdingLib.Core.Plugin;
using HarmonyLib;
using TaiwuModdingLib.Core.Utils;
using GameData.Domains.Mod;
using GameData.Domains.Combat;
using GameData.Domains.Item;
using GameData.Domains.Taiwu;
using GameData.Domains.Item.Display;
using GameData.Domains.Character;
using GameData.Domains.Character.AvatarSystem;
using GameData.Domains.CombatSkill;
using GameData.GameDataBridge;

namespace LimitBreaker
{
    [PluginConfig("LimitBreaker_Backend", "Taldanix", "0.0.1")]
    public class LimitBreaker : TaiwuRemakeHarmonyPlugin{
        
        /// <summary>
        /// Public static fields so the patch classes can read them directly; all start false.
        /// </summary>
        public static bool Breakthrough;
        public static bool ReEducate;
        public static bool ShowBlock;
        public static bool MoreBlock;
        public static bool MoreMoreBlock;
        public override void OnModSettingUpdate(){
            DomainManager.Mod.GetSetting(ModIdStr, "Breakthrough", ref Breakthrough);
            DomainManager.Mod.GetSetting(ModIdStr, "ReEducate", ref ReEducate);
            DomainManager.Mod.GetSetting(ModIdStr, "ShowBlock", ref ShowBlock);
            DomainManager.Mod.GetSetting(ModIdStr, "MoreBlock", ref MoreBlock);
            DomainManager.Mod.GetSetting(ModIdStr, "MoreMoreBlock", ref MoreMoreBlock);
        }
    }

    [HarmonyPatch(typeof(SkillBreakPlate), "GetGridFinalSuccessRate")]
    class GetGridFinalSuccessRate_Patch{
        /// <summary>
        /// Returning false skips the original method, so the caller receives the 100 set in
        /// __result.
        /// </summary>
        public static bool Prefix(ref int __result){
            if (!LimitBreaker.Breakthrough) return true;
            __result = 100;
            return false;
        }
    }

    [HarmonyPatch(typeof(TaiwuDomain), "ClearBreakPlate")]
    class ClearBreakPlate_Patch{
        /// <summary>
        /// The four-underscore parameter is Harmony's injection of the domain's private
        /// _combatSkills field.
        /// </summary>
        public static void Postfix(short skillTemplateId, ref Dictionary<short, TaiwuCombatSkill> ____combatSkills){
            if(!LimitBreaker.ReEducate) return;
            ____combatSkills[skillTemplateId].LastClearBreakPlateTime = -1000;
        }
    }

    [HarmonyPatch(typeof(TaiwuDomain), "InitSkillBreakPlate")]
    class InitSkillBreakPlate_Patch{
        public static void Postfix(DataContext context, short skillId, SkillBreakPlate plate){
            if(LimitBreaker.MoreBlock){
                sbyte outlinePageType = CombatSkillStateHelper.GetActiveOutlinePageType(plate.SelectedPages);
                List<Config.BreakGrid> bonusBreakGrids = CombatSkillDomain.GetBonusBreakGrids(skillId, outlinePageType);
                List<(byte, byte)> candidatePositions = new List<(byte, byte)>();
                // Only inner cells are candidates: with Height 9, rows 2 through 6 are scanned,
                // leaving a two-cell border.
                for (byte row = 2; row < plate.Height-2; row += 1)
                {
                    for (byte column = 2; column < plate.Width-2; column += 1)
                    {
                        if (row % 2 == 0 && column == plate.Width - 1)
                        {
                            continue;
                        }
                        // Empty cells and cells holding template 3 are both eligible, so a
                        // template 3 grid can be overwritten.
                        if (plate.Grids[row][column] == null || plate.Grids[row][column].TemplateId == 3)
                        {
                            candidatePositions.Add((row, column));
                        }
                    }
                }
                for (int i = 0; i < bonusBreakGrids.Count; i++)
                {
                    Config.BreakGrid breakGrid = bonusBreakGrids[i];
                    // Each bonus entry places up to GridCount grids; removing the used position
                    // below keeps two grids off the same cell.
                    for (int j = 0; j < breakGrid.GridCount && candidatePositions.Count > 0; j++)
                    {
                        int index = context.Random.Next(candidatePositions.Count);
                        (byte, byte) pos = candidatePositions[index];
                        // Next(-15, 16) yields -15 to 15, so with a fix of 10 the rate falls in -5
                        // to 25; the sbyte cast wraps values outside -128 to 127.
                        sbyte successRate = (sbyte)(context.Random.Next(-15, 16) + plate.BonusGridSuccessRatePercentageFix);
                        SkillBreakPlateGrid skillBreakPlateGrid = new SkillBreakPlateGrid(2, successRate, 0);
                        skillBreakPlateGrid.BonusType = breakGrid.BonusType;
                        plate.Grids[pos.Item1][pos.Item2] = skillBreakPlateGrid;
                        candidatePositions.RemoveAt(index);
                    }
                    // Once every candidate cell is filled, the remaining bonus entries are
                    // skipped.
                    if (candidatePositions.Count == 0)
                    {
                        break;
                    }
                }
                // A second pass over the same bonus list uses the cells left over from the first,
                // placing them with a success rate of 0.
                if(LimitBreaker.MoreMoreBlock){
                    for (int i = 0; i < bonusBreakGrids.Count; i++)
                    {
                        Config.BreakGrid breakGrid = bonusBreakGrids[i];
                        for (int j = 0; j < breakGrid.GridCount && candidatePositions.Count > 0; j++)
                        {
                            int index = context.Random.Next(candidatePositions.Count);
                            (byte, byte) pos = candidatePositions[index];
                            SkillBreakPlateGrid skillBreakPlateGrid = new SkillBreakPlateGrid(2, 0, 0);
                            skillBreakPlateGrid.BonusType = breakGrid.BonusType;
                            plate.Grids[pos.Item1][pos.Item2] = skillBreakPlateGrid;
                            candidatePositions.RemoveAt(index);
                        }
                        if (candidatePositions.Count == 0)
                        {
                            break;
                        }
                    }
                }
            }
            // Runs whether or not MoreBlock is on, so it also affects grids the game placed
            // itself.
            if(!LimitBreaker.ShowBlock) return;
            // A margin of 3 scans fewer cells than the 2 used above: with Width 9 only columns 3
            // to 5 are reached.
            byte margin = 3;
            for (byte row = margin; row < plate.Height-margin; row += 1)
            {
                for (byte column = margin; column < plate.Width-margin; column += 1)
                {
                    // The null check has to come first, since empty cells hold no grid whose
                    // TemplateId could be read.
                    if(plate.Grids[row][column] != null && plate.Grids[row][column].TemplateId == 2){
                        plate.Grids[row][column].State = 0;
                    }
                }
            }
        }
    }
}
