// Stand-in for the Unity player's loop and event system (UnityEngine): calls the life-cycle messages
// with Unity's order and activation rules, runs coroutines and destroys objects at the end of a frame,
// and dispatches pointer and keyboard input as the EventSystem does. The methods here are the entry
// points the example player drives; Unity has no such class.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static GameObject pressed, hovered;

        /// <summary>True while a coroutine still runs.</summary>
        public static bool Busy => coroutines.Count > 0;

        /// <summary>Calls a message by name: private ones and ones declared in base classes count.
        /// An exception is logged and the caller goes on.</summary>
        static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m != null) Guard(() => m.Invoke(c, null));
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError((e is TargetInvocationException t ? t.InnerException : e).ToString()); }
        }

        /// <summary>Awake on first activation, then OnEnable or OnDisable as the component's
        /// activity changed, for the object and everything under it.</summary>
        internal static void Sync(GameObject go)
        {
            foreach (var c in go.components.ToList()) SyncComponent(c);
            foreach (var child in go.transform.children.ToList()) Sync(child.gameObject);
        }

        internal static void SyncComponent(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            bool want = active && b.enabled && b.awoken;
            if (want == b.live) return;
            b.live = want;
            Send(b, want ? "OnEnable" : "OnDisable");
        }

        static IEnumerable<GameObject> All(IEnumerable<GameObject> from) =>
            from.SelectMany(g => new[] { g }.Concat(All(g.transform.children.Select(t => t.gameObject))));

        static List<GameObject> Everything() => All(roots.ToList()).ToList();

        internal static IEnumerable<T> Active<T>() => Everything().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>();

        /// <summary>One frame, paced by Application.targetFrameRate: Start, Update, coroutines,
        /// OnPostRender on the cameras' objects, then the destroys.</summary>
        public static void Frame()
        {
            if (Application.targetFrameRate > 0)
            {
                var wait = Time.lastFrame + 1000.0 / Application.targetFrameRate - clock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            }
            Time.lastFrame = clock.Elapsed.TotalMilliseconds;
            Time.frameCount++;
            GL.Reset();
            var all = Everything().SelectMany(g => g.components).ToList();
            var live = all.OfType<MonoBehaviour>().ToList();
            foreach (var b in live.Where(b => b.live && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in live.Where(b => b.live && b.started)) Send(b, "Update");
            foreach (var co in coroutines.ToList())
            {
                if (!coroutines.Contains(co)) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
                bool more = false;
                Guard(() => more = co.routine.MoveNext());
                if (!more) coroutines.Remove(co);
            }
            foreach (var cam in all.OfType<Camera>().Where(c => c.live))
                foreach (var b in cam.gameObject.components.OfType<MonoBehaviour>().Where(b => b.live).ToList())
                    Send(b, "OnPostRender");
            Input.scrollDelta = Vector2.zero;
            foreach (var o in destroyQueue.ToList()) Kill(o);
            destroyQueue.Clear();
        }

        static void Kill(Object o)
        {
            if (o is GameObject go)
            {
                go.m_Active = false;
                Sync(go);
                foreach (var g in All(new[] { go })) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform); else roots.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b) b.enabled = false;
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        /// <summary>Unloads the scene: every object is disabled and destroyed; input is reset.</summary>
        public static void Unload()
        {
            foreach (var go in roots.ToList()) Kill(go);
            roots.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pressed = hovered = null;
            Input.buttons = new bool[3];
        }

        /// <summary>An object by name, by the text it shows, or by a path A/B whose parts are names
        /// or shown texts of an object and its parents (a part may hold a /); active objects come
        /// first.</summary>
        public static GameObject Find(string name)
        {
            bool PathMatches(Transform t, string path) => t != null && new[] { t.name, ShownText(t.gameObject) }.Any(part => part != null &&
                (path == part || path.EndsWith("/" + part) && PathMatches(t.parent, path.Substring(0, path.Length - part.Length - 1))));
            var found = Everything().Where(g => PathMatches(g.transform, name)).ToList();
            return found.FirstOrDefault(g => g.activeInHierarchy) ?? found.FirstOrDefault();
        }

        static string ShownText(GameObject g) => g.GetComponent<Text>()?.text ?? g.GetComponent<TextMeshProUGUI>()?.text;

        static void Dispatch<T>(GameObject go, Action<T> call) where T : class
        {
            for (var t = go?.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.components.OfType<T>().Where(h => ((Behaviour)(object)h).live).ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) Guard(() => call(h));
                return;
            }
        }

        static PointerEventData Pointer(int button) =>
            new PointerEventData { position = Input.mousePosition, button = (PointerEventData.InputButton)button };

        public static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);
        public static void Scroll(float delta) => Input.scrollDelta = new Vector2(0, delta);

        /// <summary>Presses on the object; the pointer first moves onto it.</summary>
        public static void Press(int button, GameObject go)
        {
            if (go != hovered) Hover(go);
            Input.buttons[button] = true;
            pressed = go;
            Dispatch<IPointerDownHandler>(go, h => h.OnPointerDown(Pointer(button)));
        }

        /// <summary>A release on the pressed object is a click on the first Button or Toggle up
        /// the hierarchy; the pointer first moves onto the object.</summary>
        public static void Release(int button, GameObject go)
        {
            if (go != hovered) Hover(go);
            Input.buttons[button] = false;
            Dispatch<IPointerUpHandler>(go, h => h.OnPointerUp(Pointer(button)));
            if (go != pressed || button != 0) return;
            pressed = null;
            var selectable = go.GetComponentInParent<Selectable>();
            if (selectable == null || !selectable.interactable || !selectable.live) return;
            if (selectable is Button b) Guard(() => b.onClick.Invoke());
            if (selectable is Toggle t) Guard(() => t.isOn = !t.isOn);
        }

        public static void Click(GameObject go)
        {
            Press(0, go);
            Release(0, go);
        }

        public static void Hover(GameObject go)
        {
            Dispatch<IPointerExitHandler>(hovered, h => h.OnPointerExit(Pointer(0)));
            hovered = go;
            Dispatch<IPointerEnterHandler>(go, h => h.OnPointerEnter(Pointer(0)));
        }

        /// <summary>Focuses the object's input field and types the text a key at a time: the first
        /// key replaces the whole text, as when a field is entered. Typing ends with onEndEdit.</summary>
        public static void Type(GameObject go, string text)
        {
            var field = go.GetComponent<InputField>();
            var tmp = go.GetComponent<TMP_InputField>();
            if (field == null && tmp == null) throw new ArgumentException(go.name + " is no input field");
            if (!(field?.interactable ?? tmp.interactable) || (field?.readOnly ?? tmp.readOnly)) return;
            InputField.focused = (Object)field ?? tmp;
            if (text.Length == 0) Guard(() => { if (field != null) field.text = ""; else tmp.text = ""; });
            for (int i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                bool first = i == 0;
                if (field != null) Guard(() => field.Append(ch, first));
                else Guard(() => tmp.text = (first ? "" : tmp.text) + ch);
            }
            InputField.focused = null;
            if (field != null) Guard(() => field.onEndEdit.Invoke(field.text));
            else Guard(() => tmp.onEndEdit.Invoke(tmp.text));
        }

        /// <summary>Prints each visible text, field, toggle, slider, dropdown, image and model part,
        /// then what GL drew in the last frame.</summary>
        public static void PrintScreen(TextWriter w)
        {
            foreach (var g in Everything().Where(g => g.activeInHierarchy))
            {
                var parts = new List<string>();
                foreach (var c in g.components)
                {
                    if (c is Behaviour b && !b.enabled) continue;
                    switch (c)
                    {
                        case Text t: parts.Add("\"" + t.text + "\""); break;
                        case TextMeshProUGUI t: parts.Add("\"" + t.text + "\""); break;
                        case InputField f: parts.Add("[field " + f.text + "]"); break;
                        case TMP_InputField f: parts.Add("[field " + f.text + "]"); break;
                        case Toggle t: parts.Add(t.isOn ? "[on]" : "[off]"); break;
                        case Slider s: parts.Add("[slider " + s.value + " of " + s.minValue + ".." + s.maxValue + "]"); break;
                        case TMP_Dropdown d: parts.Add("[dropdown " + (d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "") + "]"); break;
                        case RawImage r when r.texture is Texture2D: parts.Add("[image " + r.texture.name + "]"); break;
                        case MeshFilter m when m.mesh != null: parts.Add("[part " + m.mesh.vertices.Length + " vertices at " + m.transform.position + "]"); break;
                        case Button _: parts.Add("[button]"); break;
                    }
                    if (c is Selectable sel && !sel.interactable) parts.Add("[disabled]");
                    if (c is Graphic gr && gr.color != Color.white) parts.Add(gr.color.ToString());
                }
                if (parts.Count > 0) w.WriteLine(g.name + " " + string.Join(" ", parts));
            }
            w.WriteLine("GL: " + GL.strips + " strips, " + GL.lines + " lines, " + GL.vertices + " vertices");
        }
    }
}
