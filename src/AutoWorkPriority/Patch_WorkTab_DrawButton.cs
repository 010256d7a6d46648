/*
 * Adds an "Auto-Sort Work" button to the work tab after the tab draws, and clicking it rewrites
 * the work priorities of every free colonist on all maps. For each work type a pawn can do, the
 * code reads that work type's first relevant skill. The first skill range in the mod settings that
 * holds the skill's level gives the priority. If no range matches, the skill's passion decides it.
 * Work types with no relevant skill use a per-work-type override or the no-passion default.
 * Settings come from AutoWorkPriorityMod.Settings, which the mod constructor must have set.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using System.Linq;

namespace AutoWorkPriority
{
    [HarmonyPatch(typeof(MainTabWindow_Work), "DoWindowContents")]
    public static class Patch_WorkTab_DrawButton
    {
        [HarmonyPostfix]
        public static void Postfix([HarmonyArgument(0)] Rect inRect)
        {
            float buttonWidth = 140f;
            float buttonHeight = 32f;
            float margin = 10f;
            // Pins the button to the top-right corner. With inRect.xMax = 1000 it spans x 850 to
            // 990 and starts 10 px below the top.
            Rect btnRect = new Rect(inRect.xMax - buttonWidth - margin, inRect.yMin + margin, buttonWidth, buttonHeight);

            // The postfix runs on every frame the tab draws, and ButtonText returns true only on
            // the frame of the click.
            if (Widgets.ButtonText(btnRect, "Auto-Sort Work"))
            {
                ApplyWorkPrioritiesToAllColonists();
                Messages.Message("Auto-sorted work priorities!", MessageTypeDefOf.TaskCompletion, false);
            }
        }

        private static void ApplyWorkPrioritiesToAllColonists()
        {
            var settings = AutoWorkPriorityMod.Settings;
            foreach (var pawn in PawnsFinder.AllMaps_FreeColonists)
            {
                if (pawn.workSettings == null || pawn.skills == null)
                    continue;

                // Makes sure the pawn's work settings are enabled before SetPriority writes to
                // them.
                pawn.workSettings.EnableAndInitialize();

                foreach (var workType in DefDatabase<WorkTypeDef>.AllDefs)
                {
                    if (pawn.WorkTypeIsDisabled(workType))
                        continue;
                    // Safe version: get first skill, could be null
                    var mainSkillDef = workType.relevantSkills?.FirstOrDefault();
                    // Only the first relevant skill is considered. A work type with no relevant
                    // skills gets null here, which skips both of the next two steps.
                    SkillRecord mainSkill = mainSkillDef != null ? pawn.skills.GetSkill(mainSkillDef) : null;

                    // 1. Highest priority: custom global skill level ranges.
                    int priority = -1;
                    if (mainSkill != null) {
                      for (int i = 0; i < settings.globalSkillRanges.Count; i++) {
                        var range = settings.globalSkillRanges[i];
                        // Both bounds are inclusive, and the first matching range wins, so lower
                        // indexes take precedence over later ones. For example, if range 2 is
                        // 8..12 and ranges 0 and 1 don't match, a skill level of 10 gives priority
                        // 2. The default -1..-1 ranges match no skill level.
                        if (range.minSkill <= mainSkill.Level && mainSkill.Level <= range.maxSkill) {
                          priority = i;  // priorities: 0, 1, 2, 3, 4
                          break;
                        }
                      }
                    }

                    // 2. Only use passion slider if skill-based priority wasn't set
                    if (priority == -1 && mainSkill != null)
                    {
                        switch (mainSkill.passion)
                        {
                            case Passion.Major:
                                priority = settings.majorPassionPriority;
                                break;
                            case Passion.Minor:
                                priority = settings.minorPassionPriority;
                                break;
                            case Passion.None:
                            default:
                                // For pawns with no passion, a per-work-type override takes
                                // precedence over the no-passion slider.
                                if (settings.workTypeOverrides.TryGetValue(workType.defName, out int passionOverride))
                                    priority = passionOverride;
                                else
                                    priority = settings.noPassionPriority;
                                break;
                        }
                    }

                    // 3. Lowest priority: general work type overrides, else noPassionPriority
                    if (priority == -1) {
                      // This is reached only when the work type has no relevant skill, because
                      // every case of the passion switch sets a value.
                      if (settings.workTypeOverrides.TryGetValue(workType.defName, out int wtOverride))
                        priority = wtOverride;
                      else
                        priority = settings.noPassionPriority;
                    }

                    // Set work priority (skip if still <0)
                    if (priority >= 0) {  // Only set when we have a true value
                      // In RimWorld, priority 0 means the pawn does not do this work, so a slider,
                      // range or override set to 0 disables the work type rather than ranking it
                      // first.
                      pawn.workSettings.SetPriority(workType, priority);
                    }
                }
            }
        }
    }
}
