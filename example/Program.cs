// Does the host game's part: loads the plug-in with the settings named on the command line,
// lays the break plate read from standard input for skill 1, then clears that skill's plate.
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using GameData.Common;
using GameData.Domains;
using GameData.Domains.CombatSkill;
using GameData.Domains.Taiwu;

const string modId = "LimitBreaker";
foreach (string name in args)
{
    DomainManager.Mod.Settings[(modId, name)] = true;
}
var plugin = new LimitBreaker.LimitBreaker { ModIdStr = modId };
plugin.Initialize();
plugin.OnModSettingUpdate();

// One row a line: '.' an empty cell, a digit a hidden tile of that template.
string[] rows = Console.In.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
int width = rows.Max(row => row.Length);
var plate = new SkillBreakPlate { Height = (byte)rows.Length, Width = (byte)width };
plate.Grids = rows.Select(row => Enumerable.Range(0, width)
    .Select(i => i < row.Length && char.IsDigit(row[i]) ? new SkillBreakPlateGrid((sbyte)(row[i] - '0'), 50, 1) : null).ToArray()).ToArray();
CombatSkillDomain.BonusBreakGrids[(1, 0)] = new List<BreakGrid> { new BreakGrid { GridCount = 2, BonusType = 1 }, new BreakGrid { GridCount = 1, BonusType = 2 } };
var domain = new TaiwuDomain();
domain.InitSkillBreakPlate(new DataContext(), 1, plate);
Console.WriteLine("row column template bonus state rate");
for (int row = 0; row < plate.Height; row++)
{
    for (int column = 0; column < plate.Width; column++)
    {
        SkillBreakPlateGrid grid = plate.Grids[row][column];
        if (grid != null)
        {
            Console.WriteLine($"{row} {column} {grid.TemplateId} {grid.BonusType} {grid.State} {plate.GetGridFinalSuccessRate(row, column)}");
        }
    }
}

domain.CombatSkills[1] = new TaiwuCombatSkill();
domain.CurrDate = 120;
domain.ClearBreakPlate(1);
Console.WriteLine($"last reset time: {domain.CombatSkills[1].LastClearBreakPlateTime}");
