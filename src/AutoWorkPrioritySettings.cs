/*
 * Holds the mod's persisted settings: three passion priorities, work-type overrides keyed by
 * defName, and five skill ranges whose list index is the priority assigned. ExposeData saves and
 * loads these through RimWorld's Scribe system. After loading, a null overrides dictionary is
 * replaced with an empty one. A skill-range list that is null or not exactly five long is rebuilt
 * with -1..-1 ranges, which match no skill level.
 */
using System.Collections.Generic;
using Verse;

public class AutoWorkPrioritySettings : ModSettings
{
    // Passion-based priorities
    public int noPassionPriority = 0;
    public int minorPassionPriority = 2;
    public int majorPassionPriority = 1;

    // Per work type override: defName -> priority (0-4)
    public Dictionary<string, int> workTypeOverrides = new Dictionary<string, int>();

    // Called to initialize defaults for globalSkillRanges.
    public AutoWorkPrioritySettings() : base()
    {
        EnsureSkillRangesInitialized();
    }

    private void EnsureSkillRangesInitialized()
    {
        // Any list of the wrong length is discarded as a whole, not padded, so custom ranges from
        // it are lost.
        if (globalSkillRanges == null || globalSkillRanges.Count != 5)
        {
            globalSkillRanges = new List<SkillPriorityRange>();
            for (int i = 0; i < 5; i++)
            {
                globalSkillRanges.Add(new SkillPriorityRange()
                {
                    minSkill = -1,
                    maxSkill = -1,
                    priority = i
                });
            }
        }
    }

    public override void ExposeData()
    {
        Scribe_Values.Look(ref noPassionPriority, "noPassionPriority", 0);
        Scribe_Values.Look(ref minorPassionPriority, "minorPassionPriority", 2);
        Scribe_Values.Look(ref majorPassionPriority, "majorPassionPriority", 1);
        // Scribe_Collections needs these working lists to save and load the dictionary's keys and
        // values.
        Scribe_Collections.Look(ref workTypeOverrides, "workTypeOverrides", LookMode.Value, LookMode.Value, ref keysWorkingList, ref valuesWorkingList);
        if (workTypeOverrides == null)
            workTypeOverrides = new Dictionary<string, int>();

        // Serialize/deserialize the global skill ranges
        Scribe_Collections.Look(ref globalSkillRanges, "globalSkillRanges", LookMode.Deep);
        EnsureSkillRangesInitialized();
    }

    private List<string> keysWorkingList;
    private List<int> valuesWorkingList;

    public class SkillPriorityRange : IExposable
    {
        public int minSkill = 0;
        public int maxSkill = 20;
        /// <summary>
        /// Saved and loaded, but the work-tab patch assigns priority by the range's list position
        /// and never reads this field.
        /// </summary>
        public int priority = 3;

        public void ExposeData()
        {
            Scribe_Values.Look(ref minSkill, "minSkill", 0);
            Scribe_Values.Look(ref maxSkill, "maxSkill", 20);
            Scribe_Values.Look(ref priority, "priority", 3);
        }
    }

    // globalSkillRanges defaults to an empty list and will be corrected during constructor and ExposeData
    public List<SkillPriorityRange> globalSkillRanges = new List<SkillPriorityRange>();
}
