// A plain stand-in for the part of RimWorld's Verse API that the mod calls, with the few host
// parts (marked host) that let a program play the game's part: startup, settings files, an
// immediate-mode screen of text lines, and clicks. It is not the game.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    public class ModContentPack { }

    public interface IExposable
    {
        void ExposeData();
    }

    public abstract class ModSettings : IExposable
    {
        public virtual void ExposeData() { }
    }

    public enum LookMode { Value, Deep }

    public abstract class Mod
    {
        private ModSettings settings;

        /// <summary>
        /// The content pack is ignored in this stub, while the game's Mod keeps it for its Content
        /// property.
        /// </summary>
        public Mod(ModContentPack content) { }

        // host: one XML file a settings class, in the host's config folder
        private string SettingsPath => Path.Combine(Host.ConfigFolder, $"Mod_{GetType().Name}_{settings.GetType().Name}.xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (settings == null)
            {
                settings = new T();
                if (File.Exists(SettingsPath))
                    Scribe.Run(XDocument.Load(SettingsPath).Root, false, settings.ExposeData);
            }
            return (T)settings;
        }

        public void WriteSettings()
        {
            if (settings == null)
                return;
            var root = new XElement("SettingsBlock");
            Scribe.Run(root, true, settings.ExposeData);
            root.Save(SettingsPath);
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }

        public virtual string SettingsCategory() => "";
    }

    // host: the XML node that ExposeData reads or writes, and which of the two it does
    internal static class Scribe
    {
        internal static XElement node;
        internal static bool saving;

        internal static void Run(XElement at, bool save, Action expose)
        {
            var (outerNode, outerSaving) = (node, saving);
            (node, saving) = (at, save);
            try { expose(); }
            finally { (node, saving) = (outerNode, outerSaving); }
        }

        internal static T Parse<T>(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.saving)
            {
                if (!Equals(value, defaultValue))
                    Scribe.node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else
            {
                var element = Scribe.node.Element(label);
                value = element == null ? defaultValue : Scribe.Parse<T>(element.Value);
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            if (Scribe.saving)
            {
                if (list != null)
                    Scribe.node.Add(new XElement(label, list.Select(item => Write(item, lookMode))));
                return;
            }
            list = Scribe.node.Element(label)?.Elements("li").Select(li => Read<T>(li, lookMode)).ToList();
        }

        private static XElement Write<T>(T item, LookMode lookMode)
        {
            var li = new XElement("li");
            if (lookMode == LookMode.Deep)
                Scribe.Run(li, true, ((IExposable)item).ExposeData);
            else
                li.Value = Convert.ToString(item, CultureInfo.InvariantCulture);
            return li;
        }

        private static T Read<T>(XElement li, LookMode lookMode)
        {
            if (lookMode != LookMode.Deep)
                return Scribe.Parse<T>(li.Value);
            var item = Activator.CreateInstance<T>();
            Scribe.Run(li, false, ((IExposable)item).ExposeData);
            return item;
        }

        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode, ref List<K> keysWorkingList, ref List<V> valuesWorkingList)
        {
            XElement element;
            if (Scribe.saving)
            {
                if (dict == null)
                    return;
                keysWorkingList = dict.Keys.ToList();
                valuesWorkingList = dict.Values.ToList();
                Scribe.node.Add(element = new XElement(label));
            }
            else if ((element = Scribe.node.Element(label)) == null)
            {
                dict = null;
                return;
            }
            var outer = Scribe.node;
            Scribe.node = element;
            Look(ref keysWorkingList, "keys", keyLookMode);
            Look(ref valuesWorkingList, "values", valueLookMode);
            Scribe.node = outer;
            if (!Scribe.saving)
                dict = keysWorkingList.Zip(valuesWorkingList).ToDictionary(pair => pair.First, pair => pair.Second);
        }
    }

    public class Def
    {
        public string defName;
    }

    public class WorkTypeDef : Def
    {
        public string labelShort;
        public List<SkillDef> relevantSkills = new List<SkillDef>();
    }

    public class SkillDef : Def { }

    public class MessageTypeDef : Def { }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static IEnumerable<T> AllDefs => defs;

        // host: the game loads its defs; the host adds them here
        public static void Add(T def) => defs.Add(def);
    }

    public static class GenText
    {
        public static string CapitalizeFirst(this string str) => string.IsNullOrEmpty(str) ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);
    }

    public static class Messages
    {
        /// <summary>
        /// Only the text is recorded, and the screen shows it on the next frame; the message type
        /// and the historical flag are ignored here, while the game uses both when it shows and
        /// keeps the message.
        /// </summary>
        public static void Message(string text, MessageTypeDef def, bool historical = true) => Host.messages.Add(text);
    }

    public class Pawn
    {
        public string LabelShort; // host: the name the work tab shows
        public Pawn_WorkSettings workSettings;
        public Pawn_SkillTracker skills;
        public readonly List<WorkTypeDef> disabledWorkTypes = new List<WorkTypeDef>(); // host: what it is incapable of

        /// <summary>
        /// In the game this follows from the pawn's backstories, traits and other sources; in this
        /// stub it is only the host-filled list.
        /// </summary>
        public bool WorkTypeIsDisabled(WorkTypeDef w) => disabledWorkTypes.Contains(w);
    }

    public abstract class Window
    {
        public Rect windowRect = new Rect(0f, 0f, 1000f, 700f); // host: where it stands on the screen

        public abstract void DoWindowContents(Rect inRect);

        public virtual void PostClose() { }
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>(); // host: the topmost last

        public void Add(Window window) => Windows.Add(window);

        // host: closes a window
        public void TryRemove(Window window)
        {
            if (Windows.Remove(window))
                window.PostClose();
        }
    }

    public static class Find
    {
        public static WindowStack WindowStack { get; } = new WindowStack();
    }

    // host: the game's settings window for one mod; closing it writes the mod's settings
    public class Dialog_ModSettings : Window
    {
        private readonly Mod mod;

        public Dialog_ModSettings(Mod mod)
        {
            this.mod = mod;
            windowRect = new Rect(0f, 0f, 900f, 740f);
        }

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(new Rect(0f, 0f, inRect.width, 35f), mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(0f, 40f, inRect.width, inRect.height - 40f));
        }

        public override void PostClose() => mod.WriteSettings();
    }

    public enum MenuOptionPriority { Default }

    public class FloatMenuOption
    {
        public readonly string Label;
        public readonly Action action;

        public FloatMenuOption(string label, Action action, MenuOptionPriority priority = MenuOptionPriority.Default)
        {
            Label = label;
            this.action = action;
        }
    }

    // Opens where the last click fell; any click closes it.
    public class FloatMenu : Window
    {
        private readonly List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options)
        {
            this.options = options;
            windowRect = new Rect(Host.lastClick.x, Host.lastClick.y, 100f, 30f * options.Count);
        }

        public override void DoWindowContents(Rect inRect)
        {
            bool clicked = Host.click != null;
            for (int i = 0; i < options.Count; i++)
                if (Widgets.ButtonText(new Rect(0f, 30f * i, inRect.width, 30f), options[i].Label))
                    options[i].action();
            if (clicked)
                Find.WindowStack.TryRemove(this);
        }
    }

    public struct IntRange
    {
        public int min, max;

        public IntRange(int min, int max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public static class Text
    {
        /// <summary>
        /// Only stored in this stub; no widget reads it, while the game aligns drawn text by it.
        /// </summary>
        public static TextAnchor Anchor { get; set; }
    }

    public static class Widgets
    {
        private static readonly Stack<Vector2> outerOrigins = new Stack<Vector2>();

        public static bool ButtonText(Rect rect, string label) => Host.Show("button", label, rect, true) != null;

        public static void Label(Rect rect, string label) => Host.Show("label", label, rect);

        // A click moves the nearer handle to the whole value under it; where both handles stand on
        // one value, the max handle moves for a click above it.
        public static void IntRange(Rect rect, int id, ref IntRange range, int min = 0, int max = 100)
        {
            if (Host.Show("range", $"{range.min}..{range.max}", rect, true) is float across)
            {
                int value = (int)Math.Round(min + across * (max - min));
                if (value > range.max || (value > range.min && value - range.min > range.max - value))
                    range.max = value;
                else
                    range.min = value;
            }
        }

        // No scrolling and no clipping: the view is drawn at outRect's place.
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
            outerOrigins.Push(Host.origin);
            Host.origin = new Vector2(Host.origin.x + outRect.x, Host.origin.y + outRect.y);
        }

        public static void EndScrollView() => Host.origin = outerOrigins.Pop();
    }

    public class Listing_Standard
    {
        private Rect rect;

        public float CurHeight { get; private set; }

        public void Begin(Rect rect)
        {
            this.rect = rect;
            CurHeight = 0f;
        }

        /// <summary>
        /// Does nothing in this stub; in the game Begin opens a GUI group that End closes.
        /// </summary>
        public void End() { }

        public Rect GetRect(float height)
        {
            var row = new Rect(rect.x, rect.y + CurHeight, rect.width, height);
            CurHeight += height;
            return row;
        }

        /// <summary>
        /// The row is always 22 high in this stub, while the game sizes a label's row from the
        /// text's height at the column width.
        /// </summary>
        public void Label(string label) => Widgets.Label(GetRect(22f), label);

        public float Slider(float value, float min, float max) =>
            Host.Show("slider", value, GetRect(22f), true) is float across ? min + across * (max - min) : value;

        public void Gap(float gapHeight = 12f) => CurHeight += gapHeight;

        /// <summary>
        /// Only adds the gap in this stub; the game also draws a horizontal line across its middle.
        /// </summary>
        public void GapLine(float gapHeight = 12f) => Gap(gapHeight);
    }

    // host: creates the mods, keeps the screen that a frame draws, and hands a click to the
    // topmost window for one frame.
    public static class Host
    {
        public static string ConfigFolder = "";
        public static readonly List<string> Screen = new List<string>();
        internal static readonly List<string> messages = new List<string>();
        internal static Vector2 origin;
        internal static Vector2? click;
        internal static Vector2 lastClick;

        // As the game does: each Mod subclass first, then each [StaticConstructorOnStartup] class.
        public static List<Mod> Startup(Assembly assembly)
        {
            var mods = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract)
                .Select(t => (Mod)Activator.CreateInstance(t, new ModContentPack())).ToList();
            foreach (var type in assembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return mods;
        }

        public static void Frame() => Draw(null);

        public static void Click(float x, float y)
        {
            lastClick = new Vector2(x, y);
            Draw(lastClick);
            Draw(null);
        }

        private static void Draw(Vector2? at)
        {
            Screen.Clear();
            var windows = Find.WindowStack.Windows.ToList();
            foreach (var window in windows)
            {
                click = window == windows.Last() ? at : null;
                origin = new Vector2(window.windowRect.x, window.windowRect.y);
                window.DoWindowContents(new Rect(0f, 0f, window.windowRect.width, window.windowRect.height));
            }
            click = null;
            if (at != null)
                return;
            Screen.AddRange(messages.Select(text => "message " + text));
            messages.Clear();
        }

        // Puts a widget's line on the screen. A clickable one that holds the click takes it and
        // returns where across its width the click fell: 0 at its left end, 1 at its right.
        internal static float? Show(string kind, object value, Rect rect, bool clickable = false)
        {
            var r = new Rect(rect.x + origin.x, rect.y + origin.y, rect.width, rect.height);
            Screen.Add(string.Create(CultureInfo.InvariantCulture, $"{kind} [{r.x} {r.y} {r.width} {r.height}] {value}"));
            if (!clickable || click is not Vector2 c || c.x < r.x || c.x > r.xMax || c.y < r.y || c.y > r.y + r.height)
                return null;
            click = null;
            return (c.x - r.x) / r.width;
        }
    }
}
