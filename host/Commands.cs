/*
 * Turns one typed line into simulated user input, a reflected method call or a printout, then lets
 * the player run so the effects settle. Execute splits off the verb, waits out the loading screen
 * for input verbs, and dispatches to a handler. Find resolves names and paths through Is and
 * Matches, and Call, Type, Drag and Convert rely on it. Print, Values and Show render a subtree as
 * text. The input handlers advance the player in 1/60 s frames.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Turns typed commands into what a user (or an inspector-wired event) would do, then lets
    /// the player loop run. No job logic lives here.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Instance members of any visibility: Call uses these flags to reach private methods, and
        /// Values adds DeclaredOnly.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public void Execute(string line)
        {
            // At most two parts, so rest keeps its inner spaces: "type Field hello world" gives
            // rest "hello world".
            var parts = line.Split(' ', 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            // Only verbs that act like a user wait for loading; call, print, wait, dialog and quit
            // do not.
            if (parts[0] is "click" or "type" or "key" or "drag" or "touch") AwaitLoading();
            switch (parts[0])
            {
                // Parsed with the invariant culture, so "0.5" reads the same in any locale. It
                // returns before the extra 0.1 s below.
                case "wait": StandIn.Player.Run(float.Parse(rest, CultureInfo.InvariantCulture)); return;
                case "print": Console.Write(Print(Find(rest), "")); return;
                case "call": Call(rest); break;
                case "click": Click(rest); break;
                case "type": Type(rest); break;
                // Key returns here because it already runs the player for 0.1 s itself.
                case "key": Key(rest); return;
                case "drag": Drag(rest); break;
                case "touch": Touches(rest); break;
                // The answer is only queued; no player time runs for it.
                case "dialog": StandIn.Dialogs.Answers.Enqueue(rest); return;
                case "quit": Application.Quit(); break;
                default: throw new ArgumentException("unknown command " + parts[0]);
            }
            // Reached by the verbs that break (call, click, type, drag, touch, quit), which all
            // get 0.1 s of player time before the next line.
            StandIn.Player.Run(0.1f);
        }

        /// <summary>A user acts once the loading screen, which blocks the window's input, is gone (at most 30 s).</summary>
        public static void AwaitLoading()
        {
            // 1800 steps of 1/60 s is 30 s. The loop stops early once IsLoading is false, and
            // returns silently if the cap is reached.
            for (int i = 0; i < 1800 && PELVOTIX.Utilities.LoadingManager.Instance.IsLoading; i++)
                StandIn.Player.Step(1f / 60f);
        }

        /// <summary>A live object by name or by path (a/b/c); an active one first. A part may end with
        /// [label]: an object of that name showing that text (itself or a child), e.g. UserItem(Clone)[ClasseA];
        /// or #n: the n-th active sibling that matches, e.g. ScriptingCase(Clone)#2.</summary>
        public static GameObject Find(string name)
        {
            // The last part must name the object itself. The earlier parts are checked against its
            // ancestors, nearest first, by Matches starting at index Length-2. For "a/b/c" the
            // object is c, its parent is b and its grandparent is a, and nothing above a is
            // checked.
            var path = name.Split('/');
            var all = StandIn.Player.Objects.Where(o => o != null && Is(o, path[path.Length - 1]) && Matches(o.transform.parent, path, path.Length - 2));
            // Ranks active objects 0, inactive ones 1 and prefabs 2. OrderBy is stable, so ties
            // keep the order of Player.Objects.
            var found = all.OrderBy(o => StandIn.Player.IsPrefab(o) ? 2 : o.activeInHierarchy ? 0 : 1).FirstOrDefault();
            return found ?? throw new ArgumentException("no object " + name);
        }

        static bool Matches(Transform parent, string[] path, int i)
        {
            // A negative index means every path part has been matched. For a one-part name this is
            // true from the start, whatever the parent.
            if (i < 0) return true;
            return parent != null && Is(parent.gameObject, path[i]) && Matches(parent.parent, path, i - 1);
        }

        static bool Is(GameObject o, string part)
        {
            // k > 0 makes a name that starts with '#' a plain name. If the text after '#' is not
            // an integer, the part falls through to the label or plain-name checks.
            int k = part.LastIndexOf('#');
            // n is 1-based and counts the parent's direct children that are activeSelf and match
            // the prefix, which may itself carry a [label]. Too few matches yields null, hence
            // false. An object without a parent never matches.
            if (k > 0 && int.TryParse(part.Substring(k + 1), out int n))
                return o.transform.parent != null && o.transform.parent.Cast<Transform>()
                    .Where(t => t.gameObject.activeSelf && Is(t.gameObject, part.Substring(0, k))).ElementAtOrDefault(n - 1) == o.transform;
            // For "UserItem(Clone)[ClasseA]", open is 15, so the name is "UserItem(Clone)" and the
            // label is "ClasseA".
            int open = part.IndexOf('[');
            // A '[' at index 0, or no closing ']', means the whole part is compared as a name.
            if (open <= 0 || !part.EndsWith("]")) return o.name == part;
            var label = part.Substring(open + 1, part.Length - open - 2);
            // Passing true includes inactive children. The label must equal a legacy Text or
            // TMP_Text text exactly.
            return o.name == part.Substring(0, open) && o.GetComponentsInChildren<Component>(true)
                .Any(c => (c as UnityEngine.UI.Text)?.text == label || (c as TMPro.TMP_Text)?.text == label);
        }

        /// <summary>call &lt;object&gt; &lt;Component.Method&gt; [args]: what an inspector-wired event does.</summary>
        void Call(string rest)
        {
            // Three parts: the object name (so it cannot contain spaces), Component.Method, and
            // everything else as arguments.
            var p = rest.Split(' ', 3);
            var go = Find(p[0]);
            var names = p[1].Split('.');
            // Matched on the simple type name; the first such component on the object wins.
            var component = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == names[0])
                ?? throw new ArgumentException(p[0] + " has no " + names[0]);
            var args = p.Length > 2 ? p[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
            // Overloads are ordered by parameter count, so the smallest one that fits wins. For
            // M(int a, int b = 0) with one argument, 2 >= 1 and one required parameter <= 1, so it
            // fits.
            var method = component.GetType().GetMethods(Members).OrderBy(m => m.GetParameters().Length)
                .FirstOrDefault(m => m.Name == names[1] && m.GetParameters().Length >= args.Length && m.GetParameters().Count(q => !q.IsOptional) <= args.Length)
                ?? throw new ArgumentException(names[0] + " has no " + names[1] + " taking " + args.Length);
            // Parameters beyond the given arguments take their declared DefaultValue.
            var values = method.GetParameters().Select((q, i) => i < args.Length ? Convert(args[i], q.ParameterType) : q.DefaultValue).ToArray();
            // Invoke wraps an exception thrown by the method; the main loop prints the inner
            // message.
            var result = method.Invoke(component, values);
            // A returned IEnumerator is started as a coroutine on the component, so it advances
            // during later player steps.
            if (result is IEnumerator routine) ((MonoBehaviour)component).StartCoroutine(routine);
            Console.WriteLine("called " + p[1] + (result != null ? " -> " + result : ""));
        }

        /// <summary>click &lt;object&gt; (its pointer handlers) or click &lt;x&gt; &lt;y&gt; (whatever is under that screen point).</summary>
        void Click(string rest)
        {
            var p = rest.Split(' ');
            // A point only when there are exactly two words and the first parses as a float;
            // otherwise the whole rest is an object name, spaces included. Frame runs between
            // press and release.
            var hit = p.Length == 2 && float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                ? StandIn.Pointer.Click(new Vector2(x, float.Parse(p[1], CultureInfo.InvariantCulture)), afterDown: Frame)
                : StandIn.Pointer.Click(Find(rest), Frame);
            Console.WriteLine("clicked " + (hit != null ? hit.name : "nothing"));
        }

        /// <summary>
        /// One player frame at 60 per second, passed to the pointer as the step between input
        /// events.
        /// </summary>
        static void Frame() => StandIn.Player.Step(1f / 60f);

        /// <summary>type &lt;object&gt; &lt;text&gt;: an input field edit, then end of edit ("-" for the focused field);
        /// on a dropdown, the option of that label is picked; on a colour picker, a colour (#RRGGBB) goes into its hex field.</summary>
        void Type(string rest)
        {
            var p = rest.Split(' ', 2);
            // "-" takes the EventSystem's current selection and throws when nothing is selected.
            var target = p[0] == "-" ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject ?? throw new ArgumentException("no focused field") : Find(p[0]);
            // The value becomes the index of the first option whose text equals the typed text
            // exactly.
            if (target.GetComponent<UnityEngine.UI.Dropdown>() is UnityEngine.UI.Dropdown list)
                list.value = list.options.FindIndex(o => o.text == p[1]);
            else if (target.GetComponent<ColorPicker>() is ColorPicker picker)
                picker.CurrentColor = ColorUtility.TryParseHtmlString(p[1], out Color colour) ? colour : throw new ArgumentException("not a colour: " + p[1]);
            else
            {
                var field = target.GetComponent<StandIn.TextEntry>() ?? throw new ArgumentException(p[0] + " has no input field");
                // Focus, then text, then deactivation, matching the edit-then-end-of-edit sequence
                // of a user. A missing text argument enters an empty string.
                field.ActivateInputField();
                field.text = p.Length > 1 ? p[1] : "";
                field.DeactivateInputField();
            }
            Console.WriteLine("typed into " + p[0]);
        }

        /// <summary>key &lt;keys&gt;: keys held together, e.g. ctrl+z, delete, leftarrow.</summary>
        static void Key(string rest)
        {
            // Each key is trimmed and lowercased. The seven aliases map to fixed KeyCodes, and any
            // other name is parsed case-insensitively as a KeyCode name ("leftarrow" gives
            // LeftArrow). An unknown name throws from Enum.Parse.
            var keys = rest.Split('+').Select(k => k.Trim().ToLowerInvariant() switch
            {
                "ctrl" => KeyCode.LeftControl, "shift" => KeyCode.LeftShift, "alt" => KeyCode.LeftAlt, "cmd" => KeyCode.LeftCommand,
                "del" => KeyCode.Delete, "enter" => KeyCode.Return, "esc" => KeyCode.Escape,
                var name => (KeyCode)Enum.Parse(typeof(KeyCode), name, true),
            }).ToList();
            // All keys go down together, stay held for two frames, then are released together.
            foreach (var k in keys) StandIn.HostInput.Key(k, true);
            StandIn.Player.Step(1f / 60f);
            StandIn.Player.Step(1f / 60f);
            foreach (var k in keys) StandIn.HostInput.Key(k, false);
            StandIn.Player.Run(0.1f);
            Console.WriteLine("pressed " + rest);
        }

        /// <summary>drag &lt;object&gt; &lt;x1&gt; &lt;y1&gt; &lt;x2&gt; &lt;y2&gt; [seconds] [shift]: positions relative to the object's centre, which takes the press
        /// wherever it is on screen ("-" for screen positions, the press going to what is there); 10 frames, or the given time; Shift held.</summary>
        void Drag(string rest)
        {
            var p = rest.Split(' ');
            // With "-" there is no target and the origin is zero, so the offsets are plain screen
            // positions.
            var target = p[0] == "-" ? null : Find(p[0]);
            // Offsets are relative to the target's centre: with the centre at (400,300), "-50 0 50
            // 0" drags from (350,300) to (450,300).
            var origin = target == null ? Vector2.zero : StandIn.Pointer.Center(target);
            float F(int i) => float.Parse(p[i], CultureInfo.InvariantCulture);
            // A trailing "shift" takes a slot, so seconds are present only with more than six
            // words instead of five.
            bool shift = p[p.Length - 1] == "shift";
            if (shift) StandIn.HostInput.Key(KeyCode.LeftShift, true);
            // Frames equal seconds × 60, truncated (0.5 s gives 30), with 10 by default. Each
            // frame steps 1/60 s, and the target receives the press.
            StandIn.Pointer.Drag(origin + new Vector2(F(1), F(2)), origin + new Vector2(F(3), F(4)), p.Length > (shift ? 6 : 5) ? (int)(F(5) * 60) : 10, () => StandIn.Player.Step(1f / 60f), target);
            if (shift) StandIn.HostInput.Key(KeyCode.LeftShift, false);
            Console.WriteLine("dragged " + p[0]);
        }

        /// <summary>touch &lt;x1&gt; &lt;y1&gt; &lt;x2&gt; &lt;y2&gt; &lt;x3&gt; &lt;y3&gt; &lt;x4&gt; &lt;y4&gt;: two fingers down at the screen points
        /// (x1, y1), then (x2, y2) a frame later, moved in ten frames to (x3, y3) and (x4, y4), then lifted.</summary>
        static void Touches(string rest)
        {
            // Expects eight numbers in the order x1 y1 x2 y2 x3 y3 x4 y4.
            var p = rest.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // Finger 0 runs from p[0],p[1] to p[4],p[5], and finger 1 from p[2],p[3] to p[6],p[7];
            // t blends start and end.
            Touch Finger(int id, float t, TouchPhase phase) =>
                new Touch { fingerId = id, phase = phase, position = Vector2.Lerp(new Vector2(p[2 * id], p[2 * id + 1]), new Vector2(p[2 * id + 4], p[2 * id + 5]), t) };
            StandIn.HostInput.SetTouches(Finger(0, 0, TouchPhase.Began));
            Frame();
            // The first finger is held stationary while the second begins, one frame after the
            // first.
            StandIn.HostInput.SetTouches(Finger(0, 0, TouchPhase.Stationary), Finger(1, 0, TouchPhase.Began));
            Frame();
            // t goes 0.1, 0.2 … 1.0, so the tenth frame puts both fingers on their end points.
            for (int i = 1; i <= 10; i++)
            {
                StandIn.HostInput.SetTouches(Finger(0, i / 10f, TouchPhase.Moved), Finger(1, i / 10f, TouchPhase.Moved));
                Frame();
            }
            StandIn.HostInput.SetTouches(Finger(0, 1, TouchPhase.Ended), Finger(1, 1, TouchPhase.Ended));
            Frame();
            // No touches at all clears the input after the Ended frame.
            StandIn.HostInput.SetTouches();
            Console.WriteLine("touched " + rest);
        }

        static object Convert(string value, Type type)
        {
            // Enum names are matched case-insensitively.
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(string)) return value;
            // A Color is returned only when the text parses as an HTML colour.
            if (type == typeof(Color) && ColorUtility.TryParseHtmlString(value, out Color color)) return color;
            // Unity object arguments are object names resolved with Find. A GameObject is returned
            // as is; any other type is that component on it.
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                var go = Find(value);
                return type == typeof(GameObject) ? go : go.GetComponent(type);
            }
            // Everything else uses the invariant culture, e.g. "1.5" as float or "true" as bool.
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The subtree: active state, rect, each component's public and serialized values.</summary>
        public static string Print(GameObject go, string indent)
        {
            var sb = new StringBuilder();
            sb.Append(indent).Append(go.name).Append(go.activeSelf ? "" : " (inactive)");
            if (go.transform is RectTransform rt)
            {
                var c = new Vector3[4];
                rt.GetWorldCorners(c);
                // Corner 0 is bottom-left and corner 2 is top-right, giving x, y, width and height
                // with at most one decimal.
                sb.Append(Invariant($" rect=({c[0].x:0.#},{c[0].y:0.#},{c[2].x - c[0].x:0.#},{c[2].y - c[0].y:0.#})"));
            }
            sb.AppendLine();
            foreach (var component in go.GetComponents<Component>())
            {
                // This skip also covers RectTransform, whose rect was already printed.
                if (component is Transform) continue;
                sb.Append(indent).Append("  [").Append(component.GetType().Name).Append(']');
                foreach (var (name, value) in Values(component))
                    sb.Append(' ').Append(name).Append('=').Append(value);
                sb.AppendLine();
            }
            // Children recurse with two more spaces, so indentation shows depth.
            foreach (Transform child in go.transform)
                sb.Append(Print(child.gameObject, indent + "  "));
            return sb.ToString();
        }

        static System.Collections.Generic.IEnumerable<(string, string)> Values(Component component)
        {
            // Components from Unity's own assembly list all their fields; other components only
            // public or [SerializeField] ones.
            var unityType = component.GetType().Assembly == typeof(Component).Assembly;
            // Walks from the concrete type up to, but not including, MonoBehaviour, Behaviour or
            // Component. DeclaredOnly lists each field once, at the type that declares it.
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.Name.Contains('<') || !(unityType || f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var v = Show(f.GetValue(component));
                    // A null from Show drops the field rather than printing it.
                    if (v != null) yield return (f.Name, v);
                }
            }
        }

        static string Show(object v)
        {
            switch (v)
            {
                // A real null prints as "null", unlike Show's own null return, which drops the
                // value.
                case null: return "null";
                case string s: return "\"" + s.Replace("\n", "\\n") + "\"";
                // A destroyed Unity object compares equal to null and prints "null". A texture
                // shows its size, e.g. Texture2D(256x128).
                case UnityEngine.Object o: return o == null ? "null" : (o is Texture t ? Invariant($"{o.GetType().Name}({t.width}x{t.height})") : o.GetType().Name + "(" + o.name + ")");
                case Delegate _: return null;
                case IEnumerable e when !(v is string):
                    // Only the first 20 items are shown, each through Show recursively.
                    var items = e.Cast<object>().Take(20).Select(Show).ToList();
                    return "[" + string.Join(",", items) + "]";
                // Invariant formatting keeps '.' as the decimal point for floats and vectors.
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    var text = v.ToString();
                    // A ToString that only gives back the full type name says nothing, so the
                    // value is dropped.
                    return text == v.GetType().FullName ? null : text;
            }
        }

        static string Invariant(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);
    }
}
