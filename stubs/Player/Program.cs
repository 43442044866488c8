// Stand-in for the Unity player, the engine's executable: it does what the engine does to start
// the game and nothing more. It passes its command line on (EngineLoop.CommandLineArgs, read by
// Application and by the game through Environment.GetCommandLineArgs), registers each scene the
// game loads by name so that loading it instantiates the root objects of its JSON prefab
// Assets/Resources/Scenes/<name>.json (the prefab root's children, references between them kept),
// runs the game's [RuntimeInitializeOnLoadMethod] methods, loads the first scene (whose
// InitializeInstaller starts the game), and runs the player loop, paced to
// Application.targetFrameRate, until Application.Quit; it exits with the quit code.
// Input comes from standard input, one command a line, run between frames (see Run below); when
// the input ends the frames go on until the game quits. Debug lines go to standard output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityPlayer
{
    public static class PlayerProgram
    {
        // The scenes of the build, the first one opened at start.
        private static readonly string[] Scenes = { "InitializeScene", "LobbyScene", "CreateScene", "GameScene" };
        private const int DefaultUntilFrames = 3600;

        private static readonly BlockingCollection<string> _commands = new BlockingCollection<string>();
        private static readonly List<string> _log = new List<string>();
        private static int _waitFrames;
        private static string _waitText;
        private static Action _afterWait;
        private static GameObject _marker;
        private static (string name, GameObject go) _picked;

        public static int Main(string[] args)
        {
            EngineLoop.CommandLineArgs = Environment.GetCommandLineArgs();
            EngineLoop.UseRealTime = true;
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                lock (_log)
                {
                    _log.Add(condition);
                    if (_log.Count > 10000) _log.RemoveRange(0, 5000);
                }
            };
            foreach (var name in Scenes)
                SceneManager.RegisterScene(name, _ => BuildScene(name));
            new Thread(ReadInput) { IsBackground = true }.Start();

            // The game's scripts (Program.dll, as Unity's Assembly-CSharp): their start-up methods
            // around the first scene's load.
            var game = Assembly.Load(new AssemblyName("Program"));
            EngineLoop.RunInitializeOnLoadMethods(game, true, false);
            SceneManager.LoadScene(Scenes[0]);
            EngineLoop.RunInitializeOnLoadMethods(game, false, true);
            // Kept across scene loads, so its scene lists the DontDestroyOnLoad objects for `screen`.
            _marker = new GameObject("UnityPlayer");
            UnityEngine.Object.DontDestroyOnLoad(_marker);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double next = 0;
            while (!EngineLoop.QuitRequested)
            {
                while (_waitFrames <= 0 && _commands.TryTake(out var line))
                {
                    Console.WriteLine("> " + line);
                    try { Run(line.Trim()); }
                    catch (Exception e) { Console.WriteLine("! " + e.Message); }
                }
                EngineLoop.RunFrame();
                if (_waitFrames > 0) Waited();

                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                next += 1.0 / rate;
                double ahead = next - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
                else next = clock.Elapsed.TotalSeconds;
            }
            EngineLoop.RunFrame();
            Console.Out.Flush();
            return EngineLoop.ExitCode;
        }

        // The scene's root objects: a copy of its prefab whose children become roots.
        private static void BuildScene(string name)
        {
            var prefab = Resources.Load<GameObject>("Scenes/" + name);
            if (prefab == null)
            {
                Debug.LogError($"Scene '{name}': no Assets/Resources/Scenes/{name}.json.");
                return;
            }
            var copy = UnityEngine.Object.Instantiate(prefab);
            foreach (var child in copy.transform.Cast<Transform>().ToList())
                child.SetParent(null, false);
            UnityEngine.Object.DestroyImmediate(copy);
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                if (line.Trim().Length > 0) _commands.Add(line);
            _commands.CompleteAdding();
        }

        // One command from the input.
        private static void Run(string line)
        {
            var parts = Words(line, 3);
            switch (parts[0])
            {
                case "frames":
                    _waitFrames = int.Parse(parts[1]);
                    break;
                case "until":
                {
                    var rest = line.Substring(5).Trim();
                    int max = DefaultUntilFrames;
                    int space = rest.LastIndexOf(' ');
                    if (space > 0 && int.TryParse(rest.Substring(space + 1), out var n))
                    {
                        max = n;
                        rest = rest.Substring(0, space);
                    }
                    _waitText = rest;
                    _waitFrames = max;
                    SeenInLog();
                    break;
                }
                case "key":
                    Hold(ParseKey(parts[1]), 1);
                    break;
                case "hold":
                    Hold(ParseKey(parts[1]), int.Parse(parts[2]));
                    break;
                case "keydown":
                    Input.SetKey(ParseKey(parts[1]), true);
                    break;
                case "keyup":
                    Input.SetKey(ParseKey(parts[1]), false);
                    break;
                case "click":
                    Click(Words(line, 2)[1]);
                    break;
                case "type":
                    Type(parts[1], parts.Count > 2 ? parts[2] : string.Empty);
                    break;
                case "mouse":
                    Point(new Vector3(Number(parts[1]), Number(parts[2]), 0f), null);
                    break;
                case "press":
                    Press(parts.Count > 1 ? int.Parse(parts[1]) : 0);
                    break;
                case "pick":
                    Pick(Words(line, 2)[1]);
                    break;
                case "drag":
                    Drag(parts[1], parts[2]);
                    break;
                case "chars":
                    Input.SetInputString(line.Substring(5).Trim());
                    break;
                case "scroll":
                    Input.SetMouseScroll(Number(parts[1]));
                    break;
                case "slide":
                    Slide(parts[1], Number(parts[2]));
                    break;
                case "where":
                    Where(Words(line, 2)[1]);
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("! unknown command: " + parts[0]);
                    break;
            }
        }

        // The command's words, at most `count`, the last one the rest of the line: a name in double
        // quotes is one word (without its quotes).
        private static List<string> Words(string line, int count)
        {
            var words = new List<string>();
            int at = 0;
            while (words.Count < count)
            {
                while (at < line.Length && line[at] == ' ') at++;
                if (at >= line.Length) break;
                if (words.Count == count - 1)
                {
                    words.Add(Unquote(line.Substring(at).Trim()));
                    break;
                }
                int end = line[at] == '"' ? line.IndexOf('"', at + 1) : line.IndexOf(' ', at);
                if (end < 0) end = line.Length;
                words.Add(line[at] == '"' ? line.Substring(at + 1, end - at - 1) : line.Substring(at, end - at));
                at = end + 1;
            }
            return words;
        }

        private static string Unquote(string word)
            => word.Length >= 2 && word[0] == '"' && word[word.Length - 1] == '"' && word.IndexOf('"', 1) == word.Length - 1 ? word.Substring(1, word.Length - 2) : word;

        // The lines logged since the last `until` matched: when one holds the text, they are consumed
        // and the wait ends (true).
        private static bool SeenInLog()
        {
            lock (_log)
            {
                int at = _log.FindIndex(l => l.Contains(_waitText, StringComparison.Ordinal));
                if (at < 0) return false;
                _log.RemoveRange(0, at + 1);
            }
            _waitFrames = 0;
            _waitText = null;
            return true;
        }

        private static void Waited()
        {
            _waitFrames--;
            if (_waitText != null)
            {
                if (!SeenInLog() && _waitFrames == 0)
                {
                    Console.WriteLine($"! until: gave up waiting for \"{_waitText}\"");
                    _waitText = null;
                }
            }
            if (_waitFrames == 0 && _afterWait != null)
            {
                var after = _afterWait;
                _afterWait = null;
                after();
            }
        }

        private static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        private static KeyCode ParseKey(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        // Down for the given frames, up after them.
        private static void Hold(KeyCode key, int frames)
        {
            Input.SetKey(key, true);
            _waitFrames = Math.Max(1, frames);
            _afterWait = () => Input.SetKey(key, false);
        }

        // ---- the screen ------------------------------------------------------------------------

        private static IEnumerable<GameObject> Roots()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
                foreach (var go in SceneManager.GetSceneAt(i).GetRootGameObjects())
                    yield return go;
            foreach (var go in _marker.scene.GetRootGameObjects())
                yield return go;
        }

        // Every active object not under a switched-off canvas, with its depth, in hierarchy order;
        // `underCanvas` marks those below a canvas.
        private static IEnumerable<(GameObject go, int depth, bool underCanvas)> ActiveObjects()
        {
            var stack = new Stack<(Transform t, int depth, bool canvas)>();
            foreach (var root in Roots().Reverse())
                stack.Push((root.transform, 0, false));
            while (stack.Count > 0)
            {
                var (t, depth, canvas) = stack.Pop();
                if (t == null || !t.gameObject.activeInHierarchy) continue;
                // A window shows and hides by its canvas: what a switched-off canvas holds is not seen.
                var own = t.GetComponent<Canvas>();
                if (own != null && !own.enabled) continue;
                canvas |= own != null;
                yield return (t.gameObject, depth, canvas);
                for (int i = t.childCount - 1; i >= 0; i--)
                    stack.Push((t.GetChild(i), depth + 1, canvas));
            }
        }

        private static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

        private static bool Named(GameObject go, string name)
            => go.name == name || ("/" + Path(go.transform)).EndsWith("/" + name, StringComparison.Ordinal);

        private static string TextOf(GameObject go)
        {
            var input = go.GetComponent<TMP_InputField>();
            if (input != null) return input.text;
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null) return tmp.text;
            return go.GetComponent<Text>()?.text;
        }

        private static bool Clickable(GameObject go, out bool interactable)
        {
            var selectable = go.GetComponent<Selectable>();
            interactable = selectable == null || (selectable.enabled && selectable.IsInteractable());
            return go.GetComponents<Component>().Any(c => c is IPointerClickHandler || c is IPointerDownHandler || c is IPointerUpHandler);
        }

        // Canvases (a window's root has one) by name, the objects under them with their text,
        // and whether what can be clicked is interactable.
        private static void PrintScreen()
        {
            var lines = new List<(int depth, string text, bool header)>();
            foreach (var (go, depth, underCanvas) in ActiveObjects())
            {
                if (!underCanvas) continue;
                var text = TextOf(go);
                bool clickable = Clickable(go, out var interactable);
                if (text == null && !clickable && go.GetComponent<Canvas>() == null) continue;
                var line = new string(' ', depth * 2) + go.name;
                if (text != null) line += " \"" + text.Replace("\n", "\\n") + "\"";
                if (clickable || go.GetComponent<Selectable>() != null)
                    line += interactable ? " [interactable]" : " [not interactable]";
                lines.Add((depth, line, text == null && !clickable));
            }
            // A canvas is named only when something under it is shown.
            for (int i = 0; i < lines.Count; i++)
            {
                bool shown = !lines[i].header;
                for (int j = i + 1; !shown && j < lines.Count && lines[j].depth > lines[i].depth; j++)
                    shown = !lines[j].header;
                if (shown) Console.WriteLine(lines[i].text);
            }
        }

        private static void Click(string name)
        {
            var target = ActiveObjects().Where(x => Named(x.go, name) && Clickable(x.go, out var i) && i)
                .Select(x => x.go).LastOrDefault();
            if (target == null)
            {
                Console.WriteLine("! click: no active, interactable " + name);
                return;
            }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = ScreenPoint(target) };
            data.pointerCurrentRaycast = UnderPointer(data);
            foreach (var handler in target.GetComponents<Component>().OfType<IPointerDownHandler>().ToList())
                handler.OnPointerDown(data);
            foreach (var handler in target.GetComponents<Component>().OfType<IPointerUpHandler>().ToList())
                handler.OnPointerUp(data);
            foreach (var handler in target.GetComponents<Component>().OfType<IPointerClickHandler>().ToList())
                handler.OnPointerClick(data);
        }

        private static void Type(string name, string text)
        {
            var field = ActiveObjects().Select(x => x.go.GetComponent<TMP_InputField>())
                .LastOrDefault(f => f != null && Named(f.gameObject, name));
            if (field == null)
            {
                Console.WriteLine("! type: no active input field " + name);
                return;
            }
            field.text = text;
            field.onEndEdit.Invoke(field.text);
        }

        // ---- the mouse -------------------------------------------------------------------------

        // The pointer moved to a screen point, a frame for the move, then what follows.
        private static void Point(Vector3 position, Action then)
        {
            Input.SetMousePosition(position);
            _waitFrames = 1;
            _afterWait = then;
        }

        // The button down for a frame, up the next, at the pointer, off the UI.
        private static void Press(int button)
        {
            if (EventSystem.current != null) EventSystem.current.pointerOverUI = false;
            Input.SetMouseButton(button, true);
            _waitFrames = 1;
            _afterWait = () =>
            {
                Input.SetMouseButton(button, false);
                _waitFrames = 1;
            };
        }

        // Where an object shows on the screen: a UI object's rectangle centre (a screen-space
        // canvas's world x/y are pixels), a world object's collider centre, else its position,
        // through the main camera.
        private static Vector3 ScreenPoint(GameObject go)
        {
            if (go.transform is RectTransform rt && go.GetComponentInParent<Canvas>() != null)
            {
                var r = rt.rect;
                return rt.TransformPoint(new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f));
            }
            var collider = go.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled && !c.isTrigger);
            var camera = Camera.main;
            if (camera == null) return new Vector3(float.NaN, float.NaN, -1f);
            return camera.WorldToScreenPoint(collider != null ? collider.bounds.center : go.transform.position);
        }

        private static bool OnScreen(Vector3 p) => p.z > 0f && p.x >= 0f && p.x <= Screen.width && p.y >= 0f && p.y <= Screen.height;

        // The pointer on the active object of that name that is on the screen, where it shows (its
        // centre, else another point of its collider that no other collider covers), then a press:
        // the one picked last under that name while it is still there, as a player clicks the same
        // one again, else the nearest that shows, else the nearest.
        private static void Pick(string name)
        {
            var points = ActiveObjects().Where(x => Named(x.go, name)).Select(x => (x.go, v: VisiblePoint(x.go)))
                .Where(x => OnScreen(x.v.p)).OrderBy(x => _picked.name == name && x.go == _picked.go ? 0 : 1)
                .ThenBy(x => x.v.shows ? 0 : 1).ThenBy(x => x.v.p.z).ToList();
            if (points.Count == 0)
            {
                Console.WriteLine("! pick: no active " + name + " on the screen");
                return;
            }
            var go = points[0].go;
            _picked = (name, go);
            // Aimed again as the button goes down, at where it shows by then.
            Point(new Vector3(points[0].v.p.x, points[0].v.p.y, 0f), () =>
            {
                var v = go != null ? VisiblePoint(go) : default;
                if (v.shows) Input.SetMousePosition(new Vector3(v.p.x, v.p.y, 0f));
                Press(0);
            });
        }

        private static (Vector3 p, bool shows) VisiblePoint(GameObject go)
        {
            var centre = ScreenPoint(go);
            var collider = go.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled && !c.isTrigger);
            var camera = Camera.main;
            if (collider == null || camera == null || !OnScreen(centre)) return (centre, false);
            var b = collider.bounds;
            foreach (var (x, y) in new[] { (0f, 0f), (0f, 0.4f), (-0.4f, 0f), (0.4f, 0f), (0f, -0.4f), (-0.4f, 0.4f), (0.4f, 0.4f) })
            {
                var p = camera.WorldToScreenPoint(b.center + new Vector3(b.extents.x * x, b.extents.y * y, 0f));
                if (Physics.Raycast(camera.ScreenPointToRay(p), out var hit) && hit.collider != null
                    && hit.collider.transform.IsChildOf(go.transform))
                    return (p, true);
            }
            return (centre, false);
        }

        // The world position of each active object of that name, and its screen point.
        private static void Where(string name)
        {
            var found = ActiveObjects().Where(x => Named(x.go, name)).ToList();
            if (found.Count == 0) Console.WriteLine("! where: no active " + name);
            foreach (var (go, _, _) in found)
            {
                var p = go.transform.position;
                var s = ScreenPoint(go);
                Console.WriteLine(FormattableString.Invariant($"{Path(go.transform)} at ({p.x:0.##}, {p.y:0.##}, {p.z:0.##})")
                    + (OnScreen(s) ? FormattableString.Invariant($", on the screen at ({s.x:0}, {s.y:0})") : ", off the screen"));
            }
        }

        // The topmost UI graphic under the event's position.
        private static RaycastResult UnderPointer(PointerEventData data)
        {
            var hits = new List<RaycastResult>();
            EventSystem.current?.RaycastAll(data, hits);
            return hits.FirstOrDefault();
        }

        private static void Send<T>(GameObject go, Action<T> send)
        {
            foreach (var handler in go.GetComponents<Component>().OfType<T>().ToList())
                send(handler);
        }

        // Pointer down on NAME, held past a press-to-drag hold, then begin drag and drag over
        // TARGET, and there pointer up, drop and end drag.
        private static void Drag(string name, string targetName)
        {
            var source = ActiveObjects().Select(x => x.go)
                .LastOrDefault(go => Named(go, name) && go.GetComponents<Component>().Any(c => c is IDragHandler));
            var target = ActiveObjects().Select(x => x.go).LastOrDefault(go => Named(go, targetName));
            if (source == null || target == null)
            {
                Console.WriteLine("! drag: no active " + (source == null ? name + " that can be dragged" : targetName));
                return;
            }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = ScreenPoint(source) };
            data.pointerCurrentRaycast = UnderPointer(data);
            Send<IPointerDownHandler>(source, h => h.OnPointerDown(data));
            _waitFrames = Math.Max(1, (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60) / 2);
            _afterWait = () =>
            {
                var to = (Vector2)ScreenPoint(target);
                data.dragging = true;
                Send<IBeginDragHandler>(source, h => h.OnBeginDrag(data));
                data.delta = to - data.position;
                data.position = to;
                Send<IDragHandler>(source, h => h.OnDrag(data));
                _waitFrames = 1;
                _afterWait = () =>
                {
                    data.delta = Vector2.zero;
                    data.pointerCurrentRaycast = UnderPointer(data);
                    Send<IPointerUpHandler>(source, h => h.OnPointerUp(data));
                    Send<IEndDragHandler>(source, h => h.OnEndDrag(data));
                    data.dragging = false;
                };
            };
        }

        // A slider's handle dragged to where VALUE lies along it.
        private static void Slide(string name, float value)
        {
            var slider = ActiveObjects().Select(x => x.go.GetComponent<Slider>())
                .LastOrDefault(s => s != null && Named(s.gameObject, name) && s.IsInteractable());
            if (slider == null)
            {
                Console.WriteLine("! slide: no active, interactable slider " + name);
                return;
            }
            var rt = (RectTransform)slider.transform;
            var r = rt.rect;
            float at = Mathf.Approximately(slider.minValue, slider.maxValue) ? 0f : Mathf.InverseLerp(slider.minValue, slider.maxValue, value);
            // Pressed on the handle, where the value is now, then dragged.
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            data.position = rt.TransformPoint(new Vector3(r.x + r.width * slider.normalizedValue, r.y + r.height * 0.5f, 0f));
            slider.OnPointerDown(data);
            data.dragging = true;
            data.position = rt.TransformPoint(new Vector3(r.x + r.width * at, r.y + r.height * 0.5f, 0f));
            slider.OnDrag(data);
        }
    }
}
