// Stand-in of the Unity player's window: typed commands act as the user's mouse and keyboard, `show` prints the UI.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityStandIn
{
    /// <summary>A console command: its help line and its handler (argument text in, report out).</summary>
    public sealed class ConsoleCommand
    {
        public ConsoleCommand(string help, Func<string, string> run)
        {
            Help = help;
            Run = run;
        }

        public string Help { get; }
        public Func<string, string> Run { get; }
    }

    /// <summary>
    /// Reads commands (one per line) on a reader thread while the main thread runs frames in real time; each command runs
    /// on the main thread between frames, one per frame, and prints what it did or why it could not.
    /// </summary>
    public static class ConsolePlayer
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_busyUntil;
        static bool s_running;

        public static readonly Dictionary<string, ConsoleCommand> Commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase)
        {
            ["show"] = new ConsoleCommand("show                      print the visible UI (names, texts, inputs, toggles, buttons)", a => Show()),
            ["click"] = new ConsoleCommand("click <name|path>         press and release the left mouse button on it", Click),
            ["type"] = new ConsoleCommand("type <name|path> <text>   set an input field's text (or pick a dropdown option, or a slider value)", TypeText),
            ["submit"] = new ConsoleCommand("submit <name|path>        press Enter in an input field", Submit),
            ["clip"] = new ConsoleCommand("clip <text>               copy the text to the clipboard", a => { GUIUtility.systemCopyBuffer = a; return "clipboard: \"" + a + "\""; }),
            ["key"] = new ConsoleCommand("key <KeyCode>             press a key for one frame", a => Key(a, true, true)),
            ["hold"] = new ConsoleCommand("hold <KeyCode>            press a key and keep it down", a => Key(a, true, false)),
            ["release"] = new ConsoleCommand("release <KeyCode>         let a held key go", a => Key(a, false, true)),
            ["hover"] = new ConsoleCommand("hover <name|path> [x y z] move the mouse over it, at that world point (hover none: away)", Hover),
            ["pick"] = new ConsoleCommand("pick <path>               the next file dialog answers with this file or folder", Pick),
            ["mic"] = new ConsoleCommand("mic <wav>                 the microphone hears that file (mic alone: silence); plugs one in", Mic),
            ["mouse"] = new ConsoleCommand("mouse <dx> <dy>           move the mouse by that much (hold Mouse1 to look around)", a => Mouse(a, false)),
            ["scroll"] = new ConsoleCommand("scroll <dy>               turn the mouse wheel (zoom)", a => Mouse("0 " + a, true)),
            ["wait"] = new ConsoleCommand("wait <seconds>            let time pass", Wait),
            ["help"] = new ConsoleCommand("help                      list the commands", a => Help()),
            ["quit"] = new ConsoleCommand("quit                      quit the application", a => { Application.Quit(); return "quitting"; })
        };

        /// <summary>Raised on the main thread when the mouse moves onto an object (null: onto nothing).</summary>
        public static event Action<GameObject> Hovered;

        public static GameObject HoveredObject { get; private set; }

        /// <summary>The world point `hover` gave on the hovered object, or null.</summary>
        public static Vector3? HoveredPoint { get; private set; }

        static ConsolePlayer()
        {
            Engine.OnReset += () => (HoveredObject, HoveredPoint) = (null, null);
        }

        /// <summary>Runs the player until EOF, `quit` or Application.Quit(). Echo prints each command before its report.</summary>
        public static void Run(TextReader input, TextWriter output, bool echo = false)
        {
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            bool eof = false;
            Thread reader = new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        lines.Enqueue(line);
                    }
                }
                catch (Exception)
                {
                }
                Volatile.Write(ref eof, true);
            }) { IsBackground = true, Name = "console reader" };
            reader.Start();
            s_running = true;
            try
            {
                double last = s_clock.Elapsed.TotalSeconds;
                while (!Engine.QuitRequested)
                {
                    if (s_clock.Elapsed.TotalSeconds >= s_busyUntil)
                    {
                        if (lines.TryDequeue(out string line))
                        {
                            if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                            {
                                if (echo)
                                {
                                    output.WriteLine("> " + line.Trim());
                                }
                                output.WriteLine(Execute(line));
                                output.Flush();
                            }
                        }
                        else if (Volatile.Read(ref eof) && lines.IsEmpty)
                        {
                            Application.Quit();
                            break;
                        }
                    }
                    double now = s_clock.Elapsed.TotalSeconds;
                    Engine.Step((float)Math.Min(0.1, Math.Max(now - last, 1.0 / 240)));
                    last = now;
                    int sleep = (int)((now + 1.0 / 60 - s_clock.Elapsed.TotalSeconds) * 1000);
                    if (sleep > 0)
                    {
                        Thread.Sleep(sleep);
                    }
                }
            }
            finally
            {
                s_running = false;
            }
        }

        /// <summary>Runs one command line now (main thread) and returns its report. Tests may call it directly.</summary>
        public static string Execute(string line)
        {
            line = line.Trim();
            int sp = line.IndexOf(' ');
            string name = sp < 0 ? line : line.Substring(0, sp);
            string args = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            if (!Commands.TryGetValue(name, out ConsoleCommand cmd))
            {
                return "unknown command '" + name + "' (try help)";
            }
            try
            {
                return cmd.Run(args);
            }
            catch (Exception e)
            {
                return name + " failed: " + e.Message;
            }
        }

        /// <summary>For commands that take time: inside Run, later commands wait; outside, frames are stepped now.</summary>
        public static void WaitSeconds(float seconds)
        {
            if (s_running)
            {
                s_busyUntil = s_clock.Elapsed.TotalSeconds + seconds;
            }
            else
            {
                Engine.RunFor(seconds);
            }
        }

        static string Help()
        {
            return string.Join(Environment.NewLine, Commands.Values.Select(c => "  " + c.Help));
        }

        static string Wait(string a)
        {
            if (!float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out float s) || s < 0)
            {
                return "wait: give seconds, e.g. wait 1.5";
            }
            WaitSeconds(s);
            return "waited " + s.ToString(CultureInfo.InvariantCulture) + " s";
        }

        static string Pick(string a)
        {
            string path = a.Trim().Trim('"');
            if (path.Length == 0 || !File.Exists(path) && !Directory.Exists(path))
            {
                return "pick: no file or folder '" + path + "'";
            }
            SimpleFileBrowser.FileBrowser.QueueAnswer(Path.GetFullPath(path));
            return "the next file dialog answers with " + Path.GetFullPath(path);
        }

        static string Mic(string a)
        {
            AudioClip sound = a.Length > 0 && File.Exists(a) ? AudioClip.FromWav(Path.GetFileName(a), File.ReadAllBytes(a)) : null;
            if (a.Length > 0 && sound == null)
            {
                return "mic: cannot read '" + a + "' as a WAV file";
            }
            if (Microphone.devices.Length == 0)
            {
                Microphone.SetDevices("Mikrofon");
            }
            Microphone.Hear(sound);
            return sound != null ? "the microphone hears " + a + " (" + sound.length.ToString("0.#", CultureInfo.InvariantCulture) + " s)" : "the microphone hears silence";
        }

        static string Mouse(string a, bool wheel)
        {
            string[] p = a.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length != 2 || !float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                return wheel ? "scroll: give a number, e.g. scroll 1" : "mouse: give dx and dy, e.g. mouse 40 0";
            }
            Input.QueueMouse(wheel ? Vector2.zero : new Vector2(x, y), wheel ? new Vector2(0, y) : Vector2.zero);
            return wheel ? "scrolled " + p[1] : "moved the mouse by " + p[0] + ", " + p[1];
        }

        // ---- finding objects ----

        public static string PathOf(GameObject go)
        {
            List<string> names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                names.Insert(0, t.name);
            }
            return string.Join("/", names);
        }

        static bool Matches(GameObject go, string[] parts, StringComparison cmp)
        {
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || !string.Equals(t.name, parts[i], cmp))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The active object with that name or path suffix ("Panel/OK"), visible UI first; "Name#2" is the second visible
        /// one of that name, in the order `show` lists them. Null with the reason.
        /// </summary>
        public static GameObject Find(string nameOrPath, out string why)
        {
            why = null;
            int hash = nameOrPath.LastIndexOf('#');
            int nth = 0;
            if (hash > 0 && int.TryParse(nameOrPath.Substring(hash + 1), out nth))
            {
                nameOrPath = nameOrPath.Substring(0, hash);
            }
            string[] parts = nameOrPath.Trim().Trim('/').Split('/');
            List<GameObject> all = Engine.s_gameObjects.ToList();
            List<GameObject> hits = all.Where(g => Matches(g, parts, StringComparison.Ordinal)).ToList();
            if (hits.Count == 0)
            {
                hits = all.Where(g => Matches(g, parts, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            if (hits.Count == 0)
            {
                why = "no object named '" + nameOrPath + "'";
                return null;
            }
            List<GameObject> active = hits.Where(g => g.activeInHierarchy).ToList();
            if (active.Count == 0)
            {
                why = "'" + nameOrPath + "' is not active (" + PathOf(hits[0]) + ")";
                return null;
            }
            if (nth > 0)
            {
                List<GameObject> shown = active.Where(g => HiddenBy(g) == null).OrderBy(ShowOrder, StringComparer.Ordinal).ToList();
                why = nth <= shown.Count ? null : "only " + shown.Count + " visible '" + nameOrPath + "'";
                return why == null ? shown[nth - 1] : null;
            }
            return active.FirstOrDefault(g => HiddenBy(g) == null) ?? active[0];
        }

        /// <summary>Sibling indices from the root down: sorts objects as the hierarchy lists them.</summary>
        static string ShowOrder(GameObject go)
        {
            string key = "";
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                key = t.GetSiblingIndex().ToString("D6") + "/" + key;
            }
            return key;
        }

        /// <summary>The CanvasGroup that hides it (alpha 0) or blocks its pointer events, or null.</summary>
        static string HiddenBy(GameObject go, bool forPointer = false)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                    {
                        continue;
                    }
                    // A group at alpha 0 also refuses the pointer here, while in Unity such a
                    // group still receives raycasts and clicks as long as blocksRaycasts is on.
                    // Only a disabled group is skipped in both.
                    if (g.alpha <= 0f)
                    {
                        return "hidden by the CanvasGroup on '" + t.name + "' (alpha 0)";
                    }
                    if (forPointer && !g.blocksRaycasts)
                    {
                        return "the CanvasGroup on '" + t.name + "' lets the pointer through (blocksRaycasts off)";
                    }
                    if (g.ignoreParentGroups)
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unity's EventSystem also stops at the first object up the parents that has an active
        /// handler, but it then calls every active handler component on that object. Here only the
        /// first component found gets the event.
        /// </summary>
        static T Handler<T>(GameObject go) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    {
                        return h;
                    }
                }
            }
            return null;
        }

        static PointerEventData Pointer(GameObject go)
        {
            // clickCount stays 0, and pressPosition, delta and eligibleForClick are left unset.
            // Unity's input module sets clickCount to 1 on a single click and fills in the press
            // position, so handlers that read these values see different ones here.
            PointerEventData e = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition,
                button = PointerEventData.InputButton.Left,
                pointerEnter = go,
                pointerCurrentRaycast = new RaycastResult { gameObject = go, screenPosition = Input.mousePosition }
            };
            e.pointerPressRaycast = e.pointerCurrentRaycast;
            return e;
        }

        // ---- commands ----

        static string Hover(string a)
        {
            GameObject target = null;
            string[] w = a.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float[] xyz = w.Length > 3 ? w.Skip(w.Length - 3).Select(v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray() : null;
            bool point = xyz != null && !xyz.Any(float.IsNaN);
            a = point ? string.Join(" ", w.Take(w.Length - 3)) : a;
            if (a.Length > 0 && !a.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                target = Find(a, out string why);
                if (target == null)
                {
                    return "cannot hover: " + why;
                }
            }
            MoveTo(target);
            HoveredPoint = point ? new Vector3(xyz[0], xyz[1], xyz[2]) : HoveredPoint;
            return target != null ? "mouse over " + PathOf(target) + (point ? " at " + HoveredPoint.Value : "") : "mouse over nothing";
        }

        static void MoveTo(GameObject target)
        {
            GameObject old = HoveredObject;
            if (old == target)
            {
                return;
            }
            if (target != null && target.transform is RectTransform rt)
            {
                Input.mousePosition = RectTransformUtility.ScreenRect(rt).center;
            }
            HashSet<Transform> newChain = new HashSet<Transform>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                newChain.Add(t);
            }
            HashSet<Transform> oldChain = new HashSet<Transform>();
            for (Transform t = old != null ? old.transform : null; t != null; t = t.parent)
            {
                oldChain.Add(t);
                if (!newChain.Contains(t))
                {
                    // Every component with the handler is called, enabled or not, here and for the
                    // enter handlers below. Unity's EventSystem sends enter and exit events only
                    // to behaviours that are active and enabled.
                    foreach (IPointerExitHandler h in t.GetComponents<IPointerExitHandler>())
                    {
                        // Exit handlers get event data whose pointerEnter is already the new
                        // target (null when moving onto nothing). Unity sends the exits while
                        // pointerEnter still holds the old object.
                        Safe(() => h.OnPointerExit(Pointer(target)));
                    }
                }
            }
            HoveredObject = target;
            HoveredPoint = null;
            EventSystem.PointerTarget = target;
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                if (!oldChain.Contains(t))
                {
                    foreach (IPointerEnterHandler h in t.GetComponents<IPointerEnterHandler>())
                    {
                        Safe(() => h.OnPointerEnter(Pointer(target)));
                    }
                }
            }
            Action<GameObject> hovered = Hovered;
            if (hovered != null)
            {
                Safe(() => hovered(target));
            }
        }

        static void Safe(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        static GameObject Target(string a, string verb, out string report)
        {
            report = null;
            GameObject go = Find(a, out string why);
            if (go == null)
            {
                report = "cannot " + verb + ": " + why;
                return null;
            }
            string hidden = HiddenBy(go, true);
            if (hidden != null)
            {
                report = "cannot " + verb + " " + PathOf(go) + ": " + hidden;
                return null;
            }
            return go;
        }

        static string Click(string a)
        {
            GameObject go = Target(a, "click", out string report);
            if (go == null)
            {
                return report;
            }
            Selectable sel = Handler<Selectable>(go);
            if (sel != null && !sel.IsInteractable())
            {
                return "cannot click " + PathOf(go) + ": '" + sel.name + "' is not interactable";
            }
            MoveTo(go);
            Input.QueueKey(KeyCode.Mouse0, true);
            Input.QueueKey(KeyCode.Mouse0, false);
            PointerEventData e = Pointer(go);
            IPointerDownHandler down = Handler<IPointerDownHandler>(go);
            IPointerUpHandler up = Handler<IPointerUpHandler>(go);
            IPointerClickHandler click = Handler<IPointerClickHandler>(go);
            if (down == null && click == null && up == null)
            {
                return "clicked " + PathOf(go) + " (nothing there reacts to clicks)";
            }
            // Down, up and click all run at once, inside this command. Unity's input module
            // dispatches them while it processes a frame's input, with the release at least a
            // frame after the press. It also sends potential-drag initialisation and clears the
            // selection when pressing elsewhere, and neither happens here.
            if (down != null)
            {
                e.pointerPress = ((Component)down).gameObject;
                Safe(() => down.OnPointerDown(e));
            }
            if (up != null)
            {
                Safe(() => up.OnPointerUp(e));
            }
            if (click != null)
            {
                e.pointerClick = ((Component)click).gameObject;
                Safe(() => click.OnPointerClick(e));
            }
            string what = click != null ? ((Component)click).GetType().Name + " '" + ((Component)click).name + "'" : "pointer down/up";
            return "clicked " + PathOf(go) + " (" + what + ")";
        }

        static bool SplitTarget(string a, out string target, out string text)
        {
            target = text = null;
            a = a.Trim();
            if (a.StartsWith("\""))
            {
                int end = a.IndexOf('"', 1);
                if (end < 0)
                {
                    return false;
                }
                target = a.Substring(1, end - 1);
                text = a.Substring(end + 1).TrimStart();
            }
            else
            {
                int sp = a.IndexOf(' ');
                target = sp < 0 ? a : a.Substring(0, sp);
                text = sp < 0 ? "" : a.Substring(sp + 1);
            }
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                text = text.Substring(1, text.Length - 2);
            }
            return target.Length > 0;
        }

        static string TypeText(string a)
        {
            if (!SplitTarget(a, out string name, out string text))
            {
                return "type: give a name and a text, e.g. type UserNameInput alice";
            }
            GameObject go = Target(name, "type into", out string report);
            if (go == null)
            {
                return report;
            }
            TMP_InputField field = go.GetComponentInParent<TMP_InputField>() ?? go.GetComponentInChildren<TMP_InputField>();
            if (field != null)
            {
                if (!field.IsInteractable() || field.readOnly)
                {
                    return "cannot type into " + PathOf(field.gameObject) + ": not interactable";
                }
                MoveTo(field.gameObject);
                EventSystem.current.SetSelectedGameObject(field.gameObject);
                field.ActivateInputField();
                field.text = text;
                field.caretPosition = field.text.Length;
                Input.QueueString(text);
                return "typed into " + PathOf(field.gameObject) + ": \"" + field.text + "\"";
            }
            TMP_Dropdown dd = go.GetComponentInParent<TMP_Dropdown>() ?? go.GetComponentInChildren<TMP_Dropdown>();
            if (dd != null)
            {
                if (!dd.IsInteractable())
                {
                    return "cannot choose in " + PathOf(dd.gameObject) + ": not interactable";
                }
                int i = dd.options.FindIndex(o => string.Equals(o.text, text, StringComparison.OrdinalIgnoreCase));
                if (i < 0)
                {
                    i = dd.options.FindIndex(o => o.text != null && o.text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                if (i < 0 && !int.TryParse(text, out i))
                {
                    return "no option '" + text + "' in " + PathOf(dd.gameObject) + " (options: " + string.Join(", ", dd.options.Select(o => o.text)) + ")";
                }
                dd.value = i;
                return "chose \"" + (dd.options.Count > dd.value ? dd.options[dd.value].text : "") + "\" in " + PathOf(dd.gameObject);
            }
            Slider slider = go.GetComponentInParent<Slider>() ?? go.GetComponentInChildren<Slider>();
            if (slider != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                if (!slider.IsInteractable())
                {
                    return "cannot set " + PathOf(slider.gameObject) + ": not interactable";
                }
                slider.value = v;
                return "set " + PathOf(slider.gameObject) + " to " + slider.value.ToString(CultureInfo.InvariantCulture);
            }
            // Elsewhere the keys reach the app itself (Input.inputString), e.g. a 3D browser screen that has focus.
            MoveTo(go);
            Input.QueueString(text);
            return "typed \"" + text + "\" with the mouse over " + PathOf(go);
        }

        static string Submit(string a)
        {
            GameObject go = Target(a, "submit", out string report);
            if (go == null)
            {
                return report;
            }
            TMP_InputField field = go.GetComponentInParent<TMP_InputField>() ?? go.GetComponentInChildren<TMP_InputField>();
            if (field == null)
            {
                return "cannot submit " + PathOf(go) + ": no input field there";
            }
            if (!field.IsInteractable())
            {
                return "cannot submit " + PathOf(field.gameObject) + ": not interactable";
            }
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            field.ActivateInputField();
            // Enter goes down next frame (Update sees GetKeyDown(Return) with the field focused); the field
            // then submits at the end of that frame.
            Input.QueueKey(KeyCode.Return, true);
            Input.QueueKey(KeyCode.Return, false);
            int frame = Time.frameCount + 1;
            Action after = null;
            after = () =>
            {
                if (Time.frameCount < frame)
                {
                    return;
                }
                Engine.AfterFrame -= after;
                if (field != null)
                {
                    field.OnSubmit(new BaseEventData(EventSystem.current));
                }
            };
            Engine.AfterFrame += after;
            return "submitted " + PathOf(field.gameObject) + ": \"" + field.text + "\"";
        }

        static readonly Dictionary<string, KeyCode> s_aliases = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            ["enter"] = KeyCode.Return, ["esc"] = KeyCode.Escape, ["ctrl"] = KeyCode.LeftControl, ["shift"] = KeyCode.LeftShift,
            ["alt"] = KeyCode.LeftAlt, ["del"] = KeyCode.Delete, ["up"] = KeyCode.UpArrow, ["down"] = KeyCode.DownArrow,
            ["left"] = KeyCode.LeftArrow, ["right"] = KeyCode.RightArrow
        };

        static string Key(string a, bool down, bool up)
        {
            KeyCode key;
            if (!s_aliases.TryGetValue(a, out key))
            {
                if (a.Length == 1 && char.IsDigit(a[0]))
                {
                    a = "Alpha" + a;
                }
                if (!Enum.TryParse(a, true, out key) || int.TryParse(a, out int _))
                {
                    return "unknown key '" + a + "' (a KeyCode name, e.g. Space, Return, Escape, V, Alpha1, LeftShift, Mouse0)";
                }
            }
            if (down)
            {
                Input.QueueKey(key, true);
            }
            if (up)
            {
                Input.QueueKey(key, false);
            }
            return down && up ? "pressed " + key : down ? "holding " + key : "released " + key;
        }

        // ---- show ----

        /// <summary>The active, visible UI as an indented tree.</summary>
        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            IEnumerable<Canvas> roots = UnityEngine.Object.FindObjectsOfType<Canvas>()
                .Where(c => c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null)
                .Where(c => c.renderMode != RenderMode.WorldSpace || Camera.main != null) // seen only through a camera
                .OrderBy(c => c.sortingOrder);
            foreach (Canvas c in roots)
            {
                if (HiddenBy(c.gameObject) == null)
                {
                    ShowNode(c.transform, 0, sb);
                }
            }
            Camera cam = Camera.main;
            if (cam != null)
            {
                // What the camera shows of the 3D scene: the objects with colliders, where they are.
                sb.AppendLine("3D view from " + cam.name + " at " + Position(cam.transform) + ":");
                foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c => c.gameObject).Distinct())
                {
                    // A skinned model below it (an avatar) is named by its mesh.
                    string[] models = go.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.sharedMesh != null ? r.sharedMesh.name : r.name).ToArray();
                    sb.AppendLine("  " + go.name + " at " + Position(go.transform) + (models.Length > 0 ? ", model " + string.Join(", ", models) : "")
                        + (go.GetComponent<Outline>() != null ? ", outlined" : "") + Shown(go) + Heard(go));
                }
            }
            return sb.Length == 0 ? "(no visible UI)" : sb.ToString().TrimEnd();
        }

        /// <summary>
        /// What is heard from the object (its playing AudioSources: 2D or 3D, and the level of what they just played)
        /// and, for another user's player, what that user's client has received so far, by message type.
        /// </summary>
        static string Heard(GameObject go)
        {
            StringBuilder sb = new StringBuilder();
            foreach (AudioSource source in go.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying))
            {
                float[] samples = new float[1024];
                source.GetOutputData(samples, 0);
                double level = Math.Sqrt(samples.Sum(x => x * x) / samples.Length);
                sb.Append(", sound " + (source.spatialBlend < 0.5f ? "2D" : "3D") + " level " + level.ToString("0.00", CultureInfo.InvariantCulture));
            }
            IReadOnlyList<object> got = MirrorPeers.Received(go.GetComponent<Mirror.NetworkIdentity>()?.connectionToClient);
            if (got.Count > 0)
            {
                sb.Append(", its client got " + string.Join(", ", got.GroupBy(m => m.GetType().Name).Select(g => g.Count() + " " + g.Key)));
            }
            return sb.ToString();
        }

        /// <summary>What is shown on the object's children without a collider of their own: meshes by name (with the colour of
        /// a material of their own), 3D texts by text (a linked file's billboard and label).</summary>
        static string Shown(GameObject go) => string.Concat(go.GetComponentsInChildren<Transform>()
            .Where(t => t != go.transform && t.GetComponent<Collider>() == null && (t.GetComponent<MeshRenderer>() != null || t.GetComponent<TextMeshPro>() != null))
            .Select(t => ", showing " + (t.GetComponent<TextMeshPro>() is TextMeshPro label ? Quote(label.text) : t.name + Colour(t.GetComponent<MeshRenderer>()))));

        /// <summary>" #RRGGBB", the colour of the renderer's own material; nothing without one.</summary>
        static string Colour(MeshRenderer r) => r == null || r.sharedMaterial == null ? "" : string.Format(" #{0:X2}{1:X2}{2:X2}",
            Mathf.RoundToInt(r.sharedMaterial.color.r * 255), Mathf.RoundToInt(r.sharedMaterial.color.g * 255), Mathf.RoundToInt(r.sharedMaterial.color.b * 255));

        static string Position(Transform t) => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", t.position.x, t.position.y, t.position.z);

        static bool ShowNode(Transform t, int depth, StringBuilder sb)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy || HiddenBy(go) != null)
            {
                return false;
            }
            StringBuilder children = new StringBuilder();
            bool any = false;
            foreach (Transform c in t)
            {
                any |= ShowNode(c, depth + 1, children);
            }
            string info = Describe(go);
            if (info == null && !any)
            {
                return false;
            }
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            if (info != null)
            {
                sb.Append(' ').Append(info);
            }
            sb.AppendLine();
            sb.Append(children);
            return true;
        }

        static string Quote(string s)
        {
            s = (s ?? "").Replace("\r", "").Replace("\n", "\\n");
            return "\"" + (s.Length > 120 ? s.Substring(0, 117) + "..." : s) + "\"";
        }

        static string Describe(GameObject go)
        {
            List<string> parts = new List<string>();
            TMP_InputField field = go.GetComponent<TMP_InputField>();
            if (field != null && field.enabled)
            {
                bool secret = field.contentType == TMP_InputField.ContentType.Password || field.contentType == TMP_InputField.ContentType.Pin;
                string ph = field.text.Length == 0 && field.placeholder is TMP_Text p && p.text.Length > 0 ? ", placeholder " + Quote(p.text) : "";
                parts.Add("[input " + (secret ? Quote(new string('*', field.text.Length)) : Quote(field.text)) + ph
                    + (field.isFocused ? ", focused" : "") + (field.IsInteractable() ? "" : ", not interactable") + "]");
            }
            TMP_Dropdown dd = go.GetComponent<TMP_Dropdown>();
            if (dd != null && dd.enabled)
            {
                string sel = dd.options.Count > dd.value ? dd.options[dd.value].text : "";
                parts.Add("[dropdown " + Quote(sel) + " " + (dd.options.Count == 0 ? 0 : dd.value + 1) + "/" + dd.options.Count
                    + (dd.IsInteractable() ? "" : ", not interactable") + "]");
            }
            Toggle tg = go.GetComponent<Toggle>();
            if (tg != null && tg.enabled)
            {
                parts.Add("[toggle " + (tg.isOn ? "on" : "off") + (tg.IsInteractable() ? "" : ", not interactable") + "]");
            }
            Slider sl = go.GetComponent<Slider>();
            if (sl != null && sl.enabled)
            {
                parts.Add("[slider " + sl.value.ToString("0.##", CultureInfo.InvariantCulture) + " of "
                    + sl.minValue.ToString("0.##", CultureInfo.InvariantCulture) + ".." + sl.maxValue.ToString("0.##", CultureInfo.InvariantCulture)
                    + (sl.IsInteractable() ? "" : ", not interactable") + "]");
            }
            RawImage raw = go.GetComponent<RawImage>();
            if (raw != null && raw.enabled && raw.texture != null)
            {
                parts.Add("[image " + raw.texture.width + "x" + raw.texture.height + "]");
            }
            Button b = go.GetComponent<Button>();
            if (b != null && b.enabled)
            {
                parts.Add(b.IsInteractable() ? "[button]" : "[button, not interactable]");
            }
            Vuplex.WebView.CanvasWebViewPrefab web = go.GetComponent<Vuplex.WebView.CanvasWebViewPrefab>();
            if (web != null && web.WebView != null && !web.WebView.IsDisposed)
            {
                string html = (web.WebView as Vuplex.WebView.StandInWebView)?.Html;
                parts.Add(html != null ? "[web page from HTML " + Quote(System.Text.RegularExpressions.Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value) + "]"
                    : "[web page " + Quote(web.WebView.Url) + "]");
            }
            Image image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null)
            {
                parts.Add("[image " + Quote(image.sprite.name) + (image.sprite.texture != null ? " " + image.sprite.texture.width + "x" + image.sprite.texture.height : "") + "]");
            }
            TMP_Text text = go.GetComponent<TMP_Text>();
            TMP_InputField owner = go.GetComponentInParent<TMP_InputField>();
            TMP_Dropdown ownerDd = go.GetComponentInParent<TMP_Dropdown>();
            bool inner = owner != null && (owner.textComponent == text || owner.placeholder == text)
                || ownerDd != null && (ownerDd.captionText == text || ownerDd.itemText == text);
            if (text != null && text.enabled && text.text.Length > 0 && !inner)
            {
                // Only the characters shown so far (a caption revealed in step).
                string shown = text.GetParsedText();
                parts.Add(Quote(shown.Substring(0, Math.Min(shown.Length, Math.Max(0, text.maxVisibleCharacters)))));
            }
            Text legacy = go.GetComponent<Text>();
            if (legacy != null && legacy.enabled && legacy.text.Length > 0)
            {
                parts.Add(Quote(legacy.text));
            }
            return parts.Count == 0 ? null : string.Join(" ", parts);
        }
    }
}
