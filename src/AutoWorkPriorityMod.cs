/*
 * This is the mod entry class. It loads the persisted settings into a static field that the
 * work-tab patch reads, and it draws the mod's settings page. The page is one scrolling listing
 * with three passion sliders, a grid of per-work-type override dropdowns, and five skill-range
 * sliders, one for each priority from 0 to 4. Slider edits are written straight into the shared
 * settings object on each frame. Dropdown choices are applied only when an option in the float
 * menu is picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

public class AutoWorkPriorityMod : Mod
{
    /// <summary>
    /// Set in the constructor. It stays null until RimWorld constructs the mod.
    /// </summary>
    public static AutoWorkPrioritySettings Settings;

    /// <summary>
    /// Kept across frames so the settings page keeps its scroll offset between redraws.
    /// </summary>
    private Vector2 scrollPosition = Vector2.zero;

    public AutoWorkPriorityMod(ModContentPack content) : base(content)
    {
        Settings = GetSettings<AutoWorkPrioritySettings>();
    }

    public override void DoSettingsWindowContents(Rect inRect)
    {
        // Each box is 82.5px wide
        float columnWidth = 82.5f;
        float rowHeight = 50f;
        float padding = 1f;
        // Fixes the display order of the grid. A name with no loaded WorkTypeDef that matches it
        // case-insensitively is dropped, so the grid can hold fewer than 20 boxes.
        string[] prioritizedOrder = new[] {
            "Firefighter",
            "Patient",
            "Doctor",
            "PatientBedRest",
            "BasicWorker",
            "Warden",
            "Handling",
            "Cooking",
            "Hunting",
            "Construction",
            "Growing",
            "Mining",
            "PlantCutting",
            "Smithing",
            "Tailoring",
            "Art",
            "Crafting",
            "Hauling",
            "Cleaning",
            "Research"
        };

        // Get all relevant WorkTypeDefs in priority order
        var workTypes = prioritizedOrder
            .Select(name => DefDatabase<WorkTypeDef>.AllDefs
                .FirstOrDefault(wt => wt.defName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            .Where(wt => wt != null)
            .ToList();

        int columns = 10;
        int rows = Mathf.CeilToInt(workTypes.Count / (float)columns);
        Rect outerRect = new Rect(inRect.x, inRect.y, inRect.width - 20f, inRect.height);
        // The scrollable content height is fixed at 660 px, whatever the listing actually needs.
        Rect viewRect = new Rect(0f, 0f, outerRect.width - 16f, 660f);

        Widgets.BeginScrollView(outerRect, ref scrollPosition, viewRect);

        Listing_Standard listing = new Listing_Standard();

        // The finally block keeps BeginScrollView and EndScrollView paired even if drawing throws
        // partway through.
        try
        {
            listing.Begin(viewRect);


        listing.GapLine();


            listing.Label($"No Passion Priority: {Settings.noPassionPriority}");
            // The cast truncates the slider's float value, so a value of 3.9 is stored as 3.
            Settings.noPassionPriority = (int)listing.Slider(Settings.noPassionPriority, 0, 4);
            listing.Label($"Minor Passion Priority: {Settings.minorPassionPriority}");
            Settings.minorPassionPriority = (int)listing.Slider(Settings.minorPassionPriority, 0, 4);
            listing.Label($"Major Passion Priority: {Settings.majorPassionPriority}");
            Settings.majorPassionPriority = (int)listing.Slider(Settings.majorPassionPriority, 0, 4);

        listing.GapLine();


            listing.Label("Work Type Priorities:");

            // Prepare a grid area
            float gridX = 0f;
            // The boxes are drawn at absolute positions starting from the listing's current
            // height, outside the listing's own layout, so the listing cursor doesn't move while
            // they are drawn.
            float gridY = listing.CurHeight;

            for (int i = 0; i < workTypes.Count; i++)
            {
                var workType = workTypes[i];
                int row = i / columns;
                int col = i % columns;
                // For example, i = 13 gives row 1 and col 3, so x = 3 × 83.5 = 250.5 and y = gridY
                // + 51.
                float x = gridX + (columnWidth + padding) * col;
                float y = gridY + row * (rowHeight + padding);
                Rect boxRect = new Rect(x, y, columnWidth, rowHeight);
                DrawWorkTypeBox(boxRect, workType);
            }

            // Move the layout cursor below the grid
            listing.Gap(rowHeight * 2f + padding * 3f);


        listing.GapLine();


            listing.Label("Skill Based Priorities:");

            for (int idx = 0; idx < 5; idx++) {
                // Indexes 0 to 4, which relies on the settings always holding exactly five ranges.
                var globalRange = Settings.globalSkillRanges[idx];

                listing.Label($"Priority {idx}:");
                var rect = listing.GetRect(30f); // Allocate a single line
                var intRange = new IntRange(globalRange.minSkill, globalRange.maxSkill);
                // 1000 + idx gives each slider its own control ID. A lower bound of -1 lets a
                // range sit below every skill level so it never matches.
                Widgets.IntRange(rect, 1000 + idx, ref intRange,
                    min: -1, max: 20);
                // SkillPriorityRange is a class, so these writes update the list entry in place.
                globalRange.minSkill = intRange.min;
                globalRange.maxSkill = intRange.max;

            listing.GapLine();

            }

            listing.End();
    }
    finally
        {
            Widgets.EndScrollView();
        }
    }

    public override string SettingsCategory()
    {
        return "Auto Work Priority";
    }

    private void DrawWorkTypeBox(Rect rect, WorkTypeDef workType)
    {
        // Priority options with "Auto" as 0th entry
        string[] priorityLabels = new[] { "Auto", "0", "1", "2", "3", "4" };
        int[] priorityValues = new[] { -1, 0, 1, 2, 3, 4 };

        // A work type with no stored override shows as "Auto" (-1).
        int current = Settings.workTypeOverrides.TryGetValue(workType.defName, out int val) ? val : -1;
        int index = System.Array.IndexOf(priorityValues, current);
        // A stored value outside 0 to 4 also shows as "Auto".
        if (index == -1) index = 0; // If somehow not found, default to "Auto"

        // Draw the work type name
        Text.Anchor = TextAnchor.MiddleCenter;
        // Text.Anchor is shared global state, so it is reset right after this label to avoid
        // centering later text.
        Widgets.Label(new Rect(rect.x, rect.y, rect.width, 20f), workType.labelShort.CapitalizeFirst());
        Text.Anchor = TextAnchor.UpperLeft;

        // Draw the dropdown button for priority
        Rect dropdownRect = new Rect(rect.x + 5, rect.y + 24, rect.width - 10, 22);
        if (Widgets.ButtonText(dropdownRect, priorityLabels[index]))
        {
            // Build FloatMenu options
            var options = new List<FloatMenuOption>();
            for (int i = 0; i < priorityLabels.Length; i++)
            {
                // Copies the value into a per-iteration local, because each lambda would otherwise
                // capture the single shared loop variable i.
                int selected = priorityValues[i];
                options.Add(new FloatMenuOption(priorityLabels[i], () =>
                {
                    // Choosing "Auto" removes the override, so the patch falls back to the
                    // no-passion default instead.
                    if (selected == -1)
                        Settings.workTypeOverrides.Remove(workType.defName);
                    else
                        Settings.workTypeOverrides[workType.defName] = selected;
                }, MenuOptionPriority.Default));
            }
            // The menu opens on a later frame, and the chosen option's action runs only when the
            // player clicks it.
            Find.WindowStack.Add(new FloatMenu(options));
        }
    }
}
