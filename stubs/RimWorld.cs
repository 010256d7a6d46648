// A plain stand-in for the part of RimWorld's own API that the mod calls: colonists, their skills
// and work settings, and the work tab. It is not the game.
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public enum Passion { None, Minor, Major }

    public class SkillRecord
    {
        public int Level;
        public Passion passion;
    }

    public class Pawn_SkillTracker
    {
        private readonly Dictionary<SkillDef, SkillRecord> skills = new Dictionary<SkillDef, SkillRecord>();

        // Every pawn has every skill: one never set is level 0 with no passion.
        public SkillRecord GetSkill(SkillDef skillDef) =>
            skills.TryGetValue(skillDef, out var record) ? record : skills[skillDef] = new SkillRecord();
    }

    public class Pawn_WorkSettings
    {
        private Dictionary<WorkTypeDef, int> priorities;

        public void EnableAndInitialize() => priorities ??= new Dictionary<WorkTypeDef, int>();

        public void SetPriority(WorkTypeDef w, int priority) => priorities[w] = priority;

        public int GetPriority(WorkTypeDef w) => priorities != null && priorities.TryGetValue(w, out int priority) ? priority : 0;
    }

    public static class PawnsFinder
    {
        public static List<Pawn> AllMaps_FreeColonists { get; } = new List<Pawn>(); // host: the host adds them
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef TaskCompletion = new MessageTypeDef { defName = "TaskCompletion" };
    }

    // The work tab: a label a free colonist, with its name and each work type's priority.
    public class MainTabWindow_Work : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DoWindowContents(Rect rect)
        {
            float y = rect.y + 50f;
            foreach (var pawn in PawnsFinder.AllMaps_FreeColonists)
            {
                var priorities = DefDatabase<WorkTypeDef>.AllDefs.Select(w => $"{w.defName} {pawn.workSettings?.GetPriority(w) ?? 0}");
                Widgets.Label(new Rect(rect.x, y, rect.width, 24f), pawn.LabelShort + ": " + string.Join(", ", priorities));
                y += 24f;
            }
        }
    }
}
