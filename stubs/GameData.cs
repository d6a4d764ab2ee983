// A plain stand-in for the host game's backend and modding library, which can't be had here.
// It holds only what the plug-in calls; the example and the tests fill in the host's data.
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace GameData.Serializer { }
namespace GameData.Domains.CharacterCalc { }
namespace GameData.Domains.Combat { }
namespace GameData.Domains.Item { }
namespace GameData.Domains.Item.Display { }
namespace GameData.Domains.Character { }
namespace GameData.Domains.Character.AvatarSystem { }
namespace GameData.GameDataBridge { }
namespace TaiwuModdingLib.Core.Utils { }

namespace TaiwuModdingLib.Core.Plugin
{
    public class PluginConfig : Attribute
    {
        public PluginConfig(string name, string author, string version)
        {
        }
    }

    public abstract class TaiwuRemakeHarmonyPlugin
    {
        // Given by the host when it loads the mod.
        public string ModIdStr;

        public void Initialize()
        {
            new Harmony(ModIdStr).PatchAll(GetType().Assembly);
        }

        public virtual void OnModSettingUpdate()
        {
        }
    }
}

namespace GameData.Domains.Mod
{
    public class ModDomain
    {
        // The host's mod settings, keyed by mod id and setting name.
        public Dictionary<(string, string), bool> Settings = new Dictionary<(string, string), bool>();

        public void GetSetting(string modIdStr, string key, ref bool value)
        {
            if (Settings.TryGetValue((modIdStr, key), out bool setting))
            {
                value = setting;
            }
        }
    }
}

namespace GameData.Domains
{
    public static class DomainManager
    {
        public static Mod.ModDomain Mod = new Mod.ModDomain();
    }
}

namespace GameData.Common
{
    public class DataContext
    {
        public Random Random = new Random();
    }
}

namespace Config
{
    public class BreakGrid
    {
        public int GridCount;
        public sbyte BonusType;
    }
}

namespace GameData.Domains.CombatSkill
{
    public static class CombatSkillStateHelper
    {
        public static sbyte GetActiveOutlinePageType(sbyte selectedPages)
        {
            return selectedPages;
        }
    }

    public static class CombatSkillDomain
    {
        // The host's data: each skill's bonus tiles, keyed by skill id and outline page type.
        public static Dictionary<(short, sbyte), List<Config.BreakGrid>> BonusBreakGrids = new Dictionary<(short, sbyte), List<Config.BreakGrid>>();

        public static List<Config.BreakGrid> GetBonusBreakGrids(short skillId, sbyte outlinePageType)
        {
            return BonusBreakGrids[(skillId, outlinePageType)];
        }
    }
}

namespace GameData.Domains.Taiwu
{
    public class TaiwuCombatSkill
    {
        public int LastClearBreakPlateTime;
    }

    public class SkillBreakPlateGrid
    {
        public sbyte TemplateId;
        public sbyte SuccessRate;
        public sbyte State;
        public sbyte BonusType;

        public SkillBreakPlateGrid(sbyte templateId, sbyte successRate, sbyte state)
        {
            TemplateId = templateId;
            SuccessRate = successRate;
            State = state;
        }
    }

    public class SkillBreakPlate
    {
        public byte Height;
        public byte Width;
        // Grids[row][column], null where a cell is empty.
        public SkillBreakPlateGrid[][] Grids;
        public sbyte SelectedPages;
        public sbyte BonusGridSuccessRatePercentageFix;

        public int GetGridFinalSuccessRate(int row, int column)
        {
            return Grids[row][column].SuccessRate;
        }
    }

    public class TaiwuDomain
    {
        private Dictionary<short, TaiwuCombatSkill> _combatSkills = new Dictionary<short, TaiwuCombatSkill>();

        // The skills that the player has, and the host's current date.
        public Dictionary<short, TaiwuCombatSkill> CombatSkills => _combatSkills;
        public int CurrDate;

        public void ClearBreakPlate(short skillTemplateId)
        {
            _combatSkills[skillTemplateId].LastClearBreakPlateTime = CurrDate;
        }

        public void InitSkillBreakPlate(Common.DataContext context, short skillId, SkillBreakPlate plate)
        {
        }
    }
}
