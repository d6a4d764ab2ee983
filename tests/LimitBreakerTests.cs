/*
 * Drives the patched plug-in through the stub host and checks each switch by its effect. Settings
 * writes all five switches into the host's settings and makes the plug-in reread them. Plate
 * builds a plate from digit strings, and Lay runs plate initialisation for skill 1 with a fixed
 * seed, then collects the template-2 tiles. Each test sets its switches first because the switches
 * are static and shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using GameData.Common;
using GameData.Domains;
using GameData.Domains.CombatSkill;
using GameData.Domains.Taiwu;
using Xunit;
using static LimitBreaker.LimitBreaker;

// The plug-in's switches are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LimitBreakerTests
{
    const string ModId = "LimitBreaker";
    static readonly string[] Names = { "Breakthrough", "ReEducate", "ShowBlock", "MoreBlock", "MoreMoreBlock" };
    /// <summary>
    /// Static, so Initialize and its Harmony patching run once for the whole class.
    /// </summary>
    static readonly LimitBreaker.LimitBreaker Plugin = Load();
    /// <summary>
    /// A 7x7 plate whose central 3x3 holds three template-3 tiles, two template-1 tiles and four
    /// empty cells.
    /// </summary>
    static readonly string[] Board = { ".......", ".......", "..3.1..", "...3...", "..1.3..", ".......", "......." };

    static LimitBreaker.LimitBreaker Load()
    {
        var plugin = new LimitBreaker.LimitBreaker { ModIdStr = ModId };
        plugin.Initialize();
        return plugin;
    }

    static void Settings(params string[] on)
    {
        foreach (string name in Names)
        {
            // Every name is written, false unless listed, so a call also turns off whatever an
            // earlier test left on.
            DomainManager.Mod.Settings[(ModId, name)] = on.Contains(name);
        }
        Plugin.OnModSettingUpdate();
    }

    // '.' is an empty cell, a digit a hidden tile of that template with rate 40.
    static SkillBreakPlate Plate(params string[] rows)
    {
        var grids = rows.Select(row => row.Select(c => c == '.' ? null : new SkillBreakPlateGrid((sbyte)(c - '0'), 40, 1)).ToArray()).ToArray();
        return new SkillBreakPlate { Height = (byte)rows.Length, Width = (byte)rows[0].Length, Grids = grids, BonusGridSuccessRatePercentageFix = 10 };
    }

    // Lays the plate for skill 1, whose bonus tiles are two of type 5 and three of type 6, and gives the template-2 tiles.
    static List<(int Row, int Column, SkillBreakPlateGrid Grid)> Lay(SkillBreakPlate plate)
    {
        // Key page 0 matches because SelectedPages defaults to 0 and GetActiveOutlinePageType
        // returns it unchanged.
        CombatSkillDomain.BonusBreakGrids[(1, 0)] = new List<BreakGrid> { new BreakGrid { GridCount = 2, BonusType = 5 }, new BreakGrid { GridCount = 3, BonusType = 6 } };
        // Seed 7 makes the random placement the same on every run.
        new TaiwuDomain().InitSkillBreakPlate(new DataContext { Random = new Random(7) }, 1, plate);
        // Plate only makes templates from its digits, so on a plate with no '2' the list holds
        // only tiles the plug-in laid.
        return Enumerable.Range(0, plate.Height).SelectMany(row => Enumerable.Range(0, plate.Width).Select(column => (row, column, plate.Grids[row][column])))
            .Where(tile => tile.Item3?.TemplateId == 2).ToList();
    }

    [Fact]
    public void StartReadsTheHostsSettings()
    {
        Settings(Names);
        Assert.True(Breakthrough && ReEducate && ShowBlock && MoreBlock && MoreMoreBlock);
        // With the keys gone, GetSetting leaves its ref value untouched, so the four unnamed
        // switches stay true from the first call.
        DomainManager.Mod.Settings.Clear();
        DomainManager.Mod.Settings[(ModId, "ShowBlock")] = false;
        Plugin.OnModSettingUpdate();
        Assert.True(Breakthrough && ReEducate && MoreBlock && MoreMoreBlock && !ShowBlock);
    }

    [Fact]
    public void BreakthroughMakesEveryCellSure()
    {
        var plate = Plate("1");
        Settings("Breakthrough");
        Assert.Equal(100, plate.GetGridFinalSuccessRate(0, 0));
        Settings();
        Assert.Equal(40, plate.GetGridFinalSuccessRate(0, 0));
    }

    [Fact]
    public void ReEducatePushesTheLastResetBack()
    {
        var domain = new TaiwuDomain { CurrDate = 120 };
        domain.CombatSkills[1] = new TaiwuCombatSkill();
        Settings("ReEducate");
        domain.ClearBreakPlate(1);
        Assert.Equal(-1000, domain.CombatSkills[1].LastClearBreakPlateTime);
        Settings();
        domain.ClearBreakPlate(1);
        Assert.Equal(120, domain.CombatSkills[1].LastClearBreakPlateTime);
    }

    [Fact]
    public void MoreBlockLaysOneSetOnFreeInnerCells()
    {
        Settings("MoreBlock");
        var tiles = Lay(Plate(Board));
        // One set is 2 tiles of type 5 plus 3 of type 6, giving 5.
        Assert.Equal(5, tiles.Count);
        Assert.Equal(2, tiles.Count(tile => tile.Grid.BonusType == 5));
        Assert.All(tiles, tile =>
        {
            Assert.InRange(tile.Row, 2, 4);
            Assert.InRange(tile.Column, 2, 4);
            Assert.NotEqual('1', Board[tile.Row][tile.Column]);
            Assert.Equal(0, tile.Grid.State);
            Assert.InRange(tile.Grid.SuccessRate, -5, 25);
        });
    }

    [Fact]
    public void MoreMoreBlockLaysASecondSetOnlyWithMoreBlock()
    {
        Settings("MoreMoreBlock");
        // MoreMoreBlock alone lays nothing.
        Assert.Empty(Lay(Plate(Board)));
        Settings("MoreBlock", "MoreMoreBlock");
        var tiles = Lay(Plate(".........", ".........", ".........", ".........", ".........", ".........", "........."));
        // Two sets give 10 tiles, 4 of them type 5.
        Assert.Equal(10, tiles.Count);
        Assert.Equal(4, tiles.Count(tile => tile.Grid.BonusType == 5));
        Assert.True(tiles.Count(tile => tile.Grid.SuccessRate == 0) >= 5);
    }

    [Fact]
    public void MoreBlockStopsWhenTheCellsRunOut()
    {
        Settings("MoreBlock", "MoreMoreBlock");
        // The test expects no tiles on a 4x4 plate and exactly one on a 5x5 plate.
        Assert.Empty(Lay(Plate("....", "....", "....", "....")));
        Assert.Single(Lay(Plate(".....", ".....", ".....", ".....", ".....")));
    }

    [Fact]
    public void ShowBlockRevealsInnerBonusTiles()
    {
        Settings("ShowBlock");
        string[] rows = { "22222222", "22222222", "22222222", "22222322", "22222222", "22222222", "22222222", "22222222" };
        var plate = Plate(rows);
        Lay(plate);
        for (int row = 0; row < 8; row++)
        {
            for (int column = 0; column < 8; column++)
            {
                // Only template-2 cells in rows 3 to 4 and columns 3 to 4 should become State 0;
                // every other cell keeps the State 1 that Plate gives.
                bool shown = row >= 3 && row <= 4 && column >= 3 && column <= 4 && rows[row][column] == '2';
                Assert.Equal(shown ? 0 : 1, plate.Grids[row][column].State);
            }
        }
    }
}
