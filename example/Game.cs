// The start: plays the game's part for the mod through the stand-in in stubs/. It adds the work
// types, starts the mod, then reads one command a line and prints the screen after each:
//   colonist NAME [SKILL LEVEL PASSION]... [-WORKTYPE]...   settings   work   click X Y   close
using System.Globalization;
using RimWorld;
using Verse;

public static class Game
{
    private static Mod mod;

    public static void Main(string[] args)
    {
        AddWorkTypes();
        Start(args.Length > 0 ? args[0] : "config");
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Do(line);
            Console.WriteLine("> " + line + "\n" + string.Join("\n", Host.Screen));
        }
    }

    // The 20 work types of the mod's grid, each with its relevant skill as in the game.
    public static void AddWorkTypes()
    {
        string[] workTypes =
        {
            "Firefighter", "Patient", "Doctor Medicine", "PatientBedRest", "BasicWorker", "Warden Social",
            "Handling Animals", "Cooking Cooking", "Hunting Shooting", "Construction Construction",
            "Growing Plants", "Mining Mining", "PlantCutting Plants", "Smithing Crafting", "Tailoring Crafting",
            "Art Artistic", "Crafting Crafting", "Hauling", "Cleaning", "Research Intellectual"
        };
        foreach (var words in workTypes.Select(w => w.Split(' ')))
        {
            var workType = new WorkTypeDef { defName = words[0], labelShort = words[0].ToLowerInvariant() };
            if (words.Length > 1)
                workType.relevantSkills.Add(Def<SkillDef>(words[1]) ?? AddSkill(words[1]));
            DefDatabase<WorkTypeDef>.Add(workType);
        }
    }

    private static SkillDef AddSkill(string name)
    {
        var skill = new SkillDef { defName = name };
        DefDatabase<SkillDef>.Add(skill);
        return skill;
    }

    private static T Def<T>(string name) where T : Def => DefDatabase<T>.AllDefs.FirstOrDefault(d => d.defName == name);

    // Loads the mod from the config folder through the stand-in's startup, as the game does.
    public static Mod Start(string configFolder)
    {
        Host.ConfigFolder = Directory.CreateDirectory(configFolder).FullName;
        return mod = Host.Startup(typeof(AutoWorkPriorityMod).Assembly).Single();
    }

    public static void Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "colonist":
                var pawn = new Pawn { LabelShort = words[1], workSettings = new Pawn_WorkSettings(), skills = new Pawn_SkillTracker() };
                for (int i = 2; i < words.Length; i++)
                {
                    if (words[i].StartsWith('-'))
                    {
                        pawn.disabledWorkTypes.Add(Def<WorkTypeDef>(words[i].Substring(1)));
                        continue;
                    }
                    var skill = pawn.skills.GetSkill(Def<SkillDef>(words[i]));
                    skill.Level = int.Parse(words[++i]);
                    skill.passion = Enum.Parse<Passion>(words[++i]);
                }
                PawnsFinder.AllMaps_FreeColonists.Add(pawn);
                break;
            case "settings":
                Find.WindowStack.Add(new Dialog_ModSettings(mod));
                break;
            case "work":
                Find.WindowStack.Add(new MainTabWindow_Work());
                break;
            case "click":
                Host.Click(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                return;
            case "close":
                Find.WindowStack.TryRemove(Find.WindowStack.Windows.LastOrDefault());
                break;
            default:
                Console.Error.WriteLine("unknown command: " + line);
                break;
        }
        Host.Frame();
    }
}
