using System.Globalization;
using System.Xml.Linq;
using RimWorld;
using Verse;
using Xunit;

// The host's state is static, so every test sits in this one class and runs in turn. Each starts
// the mod through the example's startup on a new config folder, with no window and no colonist.
public class ModTests
{
    private readonly string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly Mod mod;

    static ModTests() => Game.AddWorkTypes();

    public ModTests()
    {
        Find.WindowStack.Windows.Clear();
        PawnsFinder.AllMaps_FreeColonists.Clear();
        mod = Game.Start(config);
    }

    private static AutoWorkPrioritySettings Settings => AutoWorkPriorityMod.Settings;

    // The last screen line of that kind and text: the topmost window draws last.
    private static int Line(string kind, string text) =>
        Host.Screen.FindLastIndex(l => l.StartsWith(kind + " [") && l.EndsWith("] " + text));

    // Clicks the widget of that screen line, at that part of its width.
    private static void Click(int line, float across = 0.5f)
    {
        var text = Host.Screen[line];
        var r = text[(text.IndexOf('[') + 1)..text.IndexOf(']')].Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        Host.Click(r[0] + across * r[2], r[1] + r[3] / 2);
    }

    private static WorkTypeDef Work(string defName) => DefDatabase<WorkTypeDef>.AllDefs.Single(w => w.defName == defName);

    private static string Priorities(Pawn pawn) => string.Join(" ", DefDatabase<WorkTypeDef>.AllDefs
        .Where(w => pawn.workSettings.GetPriority(w) != 0).Select(w => w.defName + pawn.workSettings.GetPriority(w)));

    [Fact]
    public void StartupLoadsDefaultSettingsAndPatchesTheWorkTab()
    {
        Assert.Equal((0, 2, 1), (Settings.noPassionPriority, Settings.minorPassionPriority, Settings.majorPassionPriority));
        Assert.Empty(Settings.workTypeOverrides);
        Assert.Equal(5, Settings.globalSkillRanges.Count);
        Assert.All(Settings.globalSkillRanges, band => Assert.Equal((-1, -1), (band.minSkill, band.maxSkill)));
        Assert.Equal("Auto Work Priority", mod.SettingsCategory());

        Game.Do("work");
        Assert.Contains("button [850 10 140 32] Auto-Sort Work", Host.Screen);
    }

    [Fact]
    public void AutoSortSetsEveryFreeColonistsPriorities()
    {
        Game.Do("colonist Ann Cooking 8 Major Mining 3 Minor -Hauling");
        Game.Do("colonist Bob Plants 12 Minor Medicine 2 Major");
        Game.Do("work");
        Click(Line("button", "Auto-Sort Work"));

        var pawns = PawnsFinder.AllMaps_FreeColonists;
        Assert.Equal("Cooking1 Mining2", Priorities(pawns[0]));
        Assert.Equal("Doctor1 Growing2 PlantCutting2", Priorities(pawns[1]));
        Assert.Contains(Host.Screen, l => l.Contains("Ann: ") && l.Contains("Cooking 1, Hunting 0"));
        Assert.Contains("message Auto-sorted work priorities!", Host.Screen);
    }

    [Fact]
    public void AutoSortRules()
    {
        Settings.noPassionPriority = 4;
        Settings.globalSkillRanges[1].minSkill = 5;
        Settings.globalSkillRanges[1].maxSkill = 10;
        Settings.globalSkillRanges[2].minSkill = 8;
        Settings.globalSkillRanges[2].maxSkill = 15;
        foreach (var name in new[] { "Cooking", "Mining", "Growing", "Doctor", "Hauling" })
            Settings.workTypeOverrides[name] = 3;
        Game.Do("colonist Cy Cooking 8 None Construction 12 Major Mining 2 Major Plants 0 Minor -Art");
        Game.Do("colonist Dee");
        var (cy, dee) = (PawnsFinder.AllMaps_FreeColonists[0], PawnsFinder.AllMaps_FreeColonists[1]);
        cy.workSettings.EnableAndInitialize();
        cy.workSettings.SetPriority(Work("Art"), 2);
        dee.skills = null;
        Game.Do("work");
        Click(Line("button", "Auto-Sort Work"));

        int Priority(string workType) => cy.workSettings.GetPriority(Work(workType));
        Assert.Equal(1, Priority("Cooking"));      // level 8: bands 1 and 2 overlap, the first wins
        Assert.Equal(2, Priority("Construction")); // a band beats a Major passion
        Assert.Equal(1, Priority("Mining"));       // Major takes its slider, not the override
        Assert.Equal(2, Priority("Growing"));      // Minor takes its slider, not the override
        Assert.Equal(3, Priority("Doctor"));       // no passion: the override
        Assert.Equal(4, Priority("Warden"));       // no passion, no override: noPassionPriority
        Assert.Equal(3, Priority("Hauling"));      // no relevant skill: the override
        Assert.Equal(4, Priority("Cleaning"));     // no relevant skill, no override: noPassionPriority
        Assert.Equal(2, Priority("Art"));          // disabled: keeps what it had
        Assert.Equal("", Priorities(dee));         // no skills: left alone
    }

    [Fact]
    public void PassionSliderSetsItsPriority()
    {
        Game.Do("settings");
        Click(Line("label", "Major Passion Priority: 1") + 1, 0.8f);

        Assert.Equal(3, Settings.majorPassionPriority);
        Assert.NotEqual(-1, Line("label", "Major Passion Priority: 3"));
    }

    [Fact]
    public void WorkTypeOverrideFromTheFloatMenu()
    {
        Game.Do("settings");
        Click(Line("label", "Cooking") + 1);
        Click(Line("button", "3"));

        Assert.Equal(3, Settings.workTypeOverrides["Cooking"]);
        Assert.EndsWith("] 3", Host.Screen[Line("label", "Cooking") + 1]);

        Click(Line("label", "Cooking") + 1);
        Click(Line("button", "Auto"));
        Assert.False(Settings.workTypeOverrides.ContainsKey("Cooking"));
        Assert.Single(Find.WindowStack.Windows);
    }

    [Fact]
    public void SkillBandClickMovesTheNearerHandle()
    {
        Game.Do("settings");
        // -1..20 across the width: a value v lies at (v + 1) / 21.
        Click(Line("label", "Priority 0:") + 1, 11 / 21f);
        Click(Line("label", "Priority 0:") + 1, 4 / 21f);

        Assert.Equal((3, 10), (Settings.globalSkillRanges[0].minSkill, Settings.globalSkillRanges[0].maxSkill));
        Assert.Equal("3..10", Host.Screen[Line("label", "Priority 0:") + 1].Split("] ")[1]);
    }

    [Fact]
    public void ClosingTheSettingsWindowSavesThemForTheNextStart()
    {
        Game.Do("settings");
        Settings.minorPassionPriority = 4;
        Settings.workTypeOverrides["Cooking"] = 0;
        Settings.globalSkillRanges[3].minSkill = 6;
        Settings.globalSkillRanges[3].maxSkill = 9;
        Game.Do("close");

        Game.Start(config);
        Assert.Equal((0, 4, 1), (Settings.noPassionPriority, Settings.minorPassionPriority, Settings.majorPassionPriority));
        Assert.Equal(0, Settings.workTypeOverrides["Cooking"]);
        Assert.Equal((6, 9), (Settings.globalSkillRanges[3].minSkill, Settings.globalSkillRanges[3].maxSkill));

        // A file with three bands and no overrides node.
        var file = Directory.GetFiles(config).Single();
        var saved = XElement.Load(file);
        saved.Element("workTypeOverrides").Remove();
        saved.Element("globalSkillRanges").Elements().Take(2).Remove();
        saved.Save(file);
        Game.Start(config);
        Assert.Empty(Settings.workTypeOverrides);
        Assert.Equal(5, Settings.globalSkillRanges.Count);
        Assert.All(Settings.globalSkillRanges, band => Assert.Equal((-1, -1), (band.minSkill, band.maxSkill)));
    }
}
