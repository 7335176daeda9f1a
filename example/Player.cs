// The Unity player's part and no more: builds the scene that Unity would load from the project, runs
// the frames, and turns typed commands from standard input into input (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Stands in for the Unity player: it builds the App scene in code, runs its first frames, then
/// reads standard input one line at a time and turns each line into input, a value set on a
/// control, a file drop, extra frames or a screen dump. Build creates each parentless object
/// inactive and records it in roots, wires every field and listener, and activates the roots at the
/// end. Only then do the components wake. Execute parses one command and always follows it with
/// frames, so each command's effects have happened before the next line is read. Input ends on end
/// of stream or on quit.
/// </summary>
public static class Player
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    static List<GameObject> roots;

    public static void Main()
    {
        Build();
        // The first frame starts the scene; the second shows the texts that starting set.
        Engine.Frame();
        Engine.Frame();
        string line;
        // Each command runs its own frames, so this loop has no body; it stops when standard input
        // ends or Execute reports quit.
        while ((line = Console.In.ReadLine()) != null && !Execute(line))
        {
        }
    }

    static GameObject Node(string name, Transform parent, bool ui, params Type[] types)
    {
        // Only UI objects get a RectTransform; the others keep the plain Transform that every
        // GameObject has.
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent == null)
        {
            // A root starts inactive so that its components, and those added later below it, don't
            // wake before Build has wired their fields. Build activates the roots in the order of
            // this list.
            go.SetActive(false);
            roots.Add(go);
        }
        else
        {
            // Passing false keeps the local position, rotation and scale as they are rather than
            // preserving world placement, so positions that Ui sets later are relative to the
            // parent.
            go.transform.SetParent(parent, false);
        }
        foreach (var t in types) go.AddComponent(t);
        return go;
    }

    static T Ui<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component
    {
        var go = Node(name, parent, true, typeof(T));
        // The values are relative to the parent; the defaults put the control at the parent's
        // origin.
        go.transform.localPosition = new Vector3(x, y, 0);
        return go.GetComponent<T>();
    }

    static Transform Panel(string name, Transform parent, bool active = true)
    {
        var t = Ui<RectTransform>(name, parent);
        t.gameObject.SetActive(active);
        return t;
    }

    static Button Button(string name, Transform parent, UnityAction click, bool hover = false)
    {
        var b = Ui<Button>(name, parent);
        // The RawImage gives the button a visible graphic. A null click leaves the button with no
        // listener, which is how the slice panel's buttons are built, since that panel adds their
        // listeners itself.
        b.gameObject.AddComponent<RawImage>();
        if (click != null) b.onClick.AddListener(click);
        if (hover) b.gameObject.AddComponent<Hover>().color = new Color(0.6f, 0.8f, 1f);
        return b;
    }

    static Toggle Toggle(string name, Transform parent, UnityAction<bool> changed, ToggleGroup group = null, bool on = false)
    {
        var t = Ui<Toggle>(name, parent);
        t.group = group;
        // The value and group are set before the listener is added, so setting the starting value
        // here never calls changed.
        t.isOn = on;
        if (changed != null) t.onValueChanged.AddListener(changed);
        return t;
    }

    static Language Label(string name, Transform parent, int id)
    {
        var l = Ui<Language>(name, parent);
        // The id is handed to the Language component as given: 0 for prefab texts, -1 for the
        // progress text and 10107 or 10108 for the tips.
        l.Id = id;
        return l;
    }

    static FloatUpDown Number(string name, Transform parent, float step)
    {
        var f = Ui<FloatUpDown>(name, parent);
        // The input field sits on the FloatUpDown's own object, while Up and Down are child
        // buttons wired to its handlers. The step is what the caller passes: 1 for positions and
        // sizes, 15 for rotations and 0.1 for scales.
        f.input = f.gameObject.AddComponent<InputField>();
        f.step = step;
        Button("Up", f.transform, f.OnUpCLick);
        Button("Down", f.transform, f.OnDownCLick);
        return f;
    }

    static T Widget<T>(string name, Transform parent) where T : PropertyWidget
    {
        var w = Ui<T>(name, parent);
        // Every setting widget gets the same four parts: a Language component on itself and a
        // Bool, Text and Enum editor as children. The subclasses below reuse one of these or add
        // their own value control.
        w.keyText = w.gameObject.AddComponent<Language>();
        w.boolEditor = Toggle("Bool", w.transform, null);
        w.textEditor = Ui<TMP_InputField>("Text", w.transform);
        w.enumEditor = Ui<TMP_Dropdown>("Enum", w.transform);
        return w;
    }

    /// <summary>
    /// Builds the scene with every public field wired and every control calling what its name
    /// says, then loads it: the objects wake up, and start on the first frame.
    /// </summary>
    public static void Build()
    {
        // Unloading first and replacing roots makes a second Build start from an empty scene
        // instead of adding a second copy.
        Engine.Unload();
        roots = new List<GameObject>();
        // Prefabs is the first root, and the activation loop at the end skips it, so everything
        // under it stays inactive.
        var prefabs = Node("Prefabs", null, false).transform;
        var app = Node("App", null, false, typeof(App)).GetComponent<App>();

        // Prefabs wait under the inactive holder.
        app.modelPrefab = Node("ModelPart", prefabs, false, typeof(MeshFilter), typeof(MeshCollider)).GetComponent<MeshFilter>();
        var item = Button("Item", prefabs, null).gameObject.AddComponent<ItemWidget>();
        item.GetComponent<Button>().onClick.AddListener(item.OnClick);
        item.icon = Ui<RawImage>("Icon", item.transform);
        item.text = Label("Name", item.transform, 0);
        var groupTitle = Label("GroupTitle", prefabs, 0);
        var propertyWidget = Widget<PropertyWidget>("PropertyWidget", prefabs);
        var boolSetting = Widget<BoolSettingItem>("BoolSetting", prefabs);
        // The bool setting reuses the Bool editor as its value control, while the double setting
        // gets a separate InputField named Value.
        boolSetting.valueText = boolSetting.boolEditor;
        var doubleSetting = Widget<DoubleSettingItem>("DoubleSetting", prefabs);
        doubleSetting.valueText = Ui<InputField>("Value", doubleSetting.transform);

        // The camera, and the stage with the bed, its walls, the models and the G-code.
        var camera = Node("ModelCamera", null, false, typeof(Camera), typeof(GCodeRenderer), typeof(MoveHandleRenderer), typeof(RotateHandleRenderer));
        // The camera stands 300 units back along -Z from the origin, where the stage sits.
        camera.transform.localPosition = new Vector3(0, 0, -300);
        var stage = Node("Stage", null, false).transform;
        app.planes = new[] { "Bed", "Wall1", "Wall2", "Wall3", "Wall4" }.Select(n => Node(n, stage, false).transform).ToArray();
        app.modelRoot = Node("Models", stage, false).transform;
        // The models root and the G-code root are turned differently, the first by -90 about X as
        // well as 90 about Y, and the second by 90 about Y only.
        app.modelRoot.localRotation = Quaternion.Euler(-90, 90, 0);
        var gcodeRoot = Node("GCodeRoot", stage, false).transform;
        gcodeRoot.localRotation = Quaternion.Euler(0, 90, 0);
        app.gcodeRenderer = camera.GetComponent<GCodeRenderer>();
        app.gcodeRenderer.modelRoot = gcodeRoot;

        var canvas = Node("Canvas", null, true, typeof(Canvas)).transform;
        var view = Ui<RawImage>("View", canvas, 600, 350);
        ((RectTransform)view.transform).sizeDelta = new Vector2(1200, 700);
        app.modelViewer = view.gameObject.AddComponent<ModelViewer>();
        app.modelViewer.modelCamera = camera.GetComponent<Camera>();
        app.modelViewer.target = view;
        app.modelController = view.gameObject.AddComponent<ModelController>();
        app.modelController.camera = camera.GetComponent<Camera>();
        app.modelController.target = stage;
        var move = camera.GetComponent<MoveHandleRenderer>();
        move.viewer = app.modelViewer;
        move.space = app.modelRoot;
        var rotate = camera.GetComponent<RotateHandleRenderer>();
        rotate.viewer = app.modelViewer;
        // The rotate handle starts disabled, matching the Move toggle, which starts on, and the
        // rotate and scale editors, which start inactive.
        rotate.enabled = false;

        // The tool bar.
        Button("Open", canvas, app.OnClickOpen, true);
        Button("Save", canvas, app.OnClickSave, true);
        Button("Delete", canvas, app.OnClickDelete, true);
        app.machineImage = Ui<RawImage>("Machine", canvas);
        // A new event is created here so that the listener has something to attach to.
        app.machineImage.gameObject.AddComponent<Clickable>().click = new UnityEvent();
        app.machineImage.GetComponent<Clickable>().click.AddListener(app.OnClickSelect);
        Button("Website", canvas, app.OnClickURL, true);
        var language = Ui<TMP_Dropdown>("Language", canvas);
        // OnSelectLanguage receives the option's index, so this order fixes the numbers: the first
        // option is 0 and the second is 1.
        language.options.Add(new TMP_Dropdown.OptionData("中文"));
        language.options.Add(new TMP_Dropdown.OptionData("English"));
        language.onValueChanged.AddListener(app.OnSelectLanguage);
        Toggle("Slice", canvas, app.OnClickSlice);
        var views = new[] { "ViewDefault", "ViewTop", "ViewFront", "ViewSide" };
        for (int i = 0; i < views.Length; i++)
        {
            // A copy is taken on each pass because the lambda would otherwise capture the shared
            // loop variable and pass 4 for every button. With the copy, ViewTop calls
            // SetCamera(1).
            int mode = i;
            Button(views[i], canvas, () => app.modelController.SetCamera(mode), true);
        }
        app.langTitle = Label("TipTitle", canvas, 10107);
        app.langContent = Label("TipContent", canvas, 10108);

        app.printPanel = Panel("PrintPanel", canvas, false).gameObject;
        Button("OneKey", app.printPanel.transform, app.OnClickSliceOneKey, true);
        Button("CustomSlice", app.printPanel.transform, app.OnClickSliceCustom, true);

        // The slice panel adds the listeners of its tabs and slice buttons itself.
        var slice = app.slicePanel = Ui<SlicePanel>("SlicePanel", canvas);
        var tabs = slice.gameObject.AddComponent<ToggleGroup>();
        slice.togOneKey = Toggle("OneKeyTab", slice.transform, null, tabs);
        slice.togCustom = Toggle("CustomTab", slice.transform, null, tabs);
        slice.oneKeyPrint = Panel("OneKeyPrint", slice.transform).gameObject;
        slice.btuStartSlice_Fast = Button("Fast", slice.oneKeyPrint.transform, null);
        slice.btuStartSlice_Standard = Button("Standard", slice.oneKeyPrint.transform, null);
        slice.btuStartSlice_Optimal = Button("Optimal", slice.oneKeyPrint.transform, null);
        slice.customPrint = Panel("CustomPrint", slice.transform).gameObject;
        slice.customPrintContent = Panel("Content", slice.customPrint.transform);
        slice.btuStartSlice_Custom = Button("StartCustom", slice.customPrint.transform, null);
        slice.btuSaveData = Button("SaveGCode", slice.transform, slice.SaveData);
        slice.btuSaveSD = Button("SaveSD", slice.transform, slice.SaveSDCard);
        slice.sliderProgress = Ui<Slider>("Progress", slice.transform);
        // Progress text takes the id -1, unlike the 0 of the prefab labels.
        slice.txtProgress = Label("ProgressText", slice.transform, -1);
        Button("Close", slice.transform, slice.Hide);
        slice.groupTitle = groupTitle;
        slice.propertyWidget = propertyWidget;

        // The model panel and its three editors.
        var model = app.modelPanel = Ui<ModelPanel>("ModelPanel", canvas);
        var modes = model.gameObject.AddComponent<ToggleGroup>();
        // Move, Rotate and Scale share one group and Move starts on, while Floor stands alone in
        // no group.
        model.toggleMove = Toggle("Move", model.transform, model.OnToggleMove, modes, true);
        Toggle("Rotate", model.transform, model.OnToggleRotate, modes);
        Toggle("Scale", model.transform, model.OnToggleScale, modes);
        Toggle("Floor", model.transform, model.OnToggleFloor);
        model.goMove = Ui<ModelPositionEditor>("MoveEditor", model.transform);
        model.goMove.handleRenderer = move;
        model.goMove.input_x = Number("X", model.goMove.transform, 1);
        model.goMove.input_y = Number("Y", model.goMove.transform, 1);
        model.goMove.input_z = Number("Z", model.goMove.transform, 1);
        Button("Reset", model.goMove.transform, model.goMove.Reset);
        model.goRotate = Ui<ModelRotateEditor>("RotateEditor", model.transform);
        model.goRotate.gameObject.SetActive(false);
        model.goRotate.handleRenderer = rotate;
        model.goRotate.input_x = Number("X", model.goRotate.transform, 15);
        model.goRotate.input_y = Number("Y", model.goRotate.transform, 15);
        model.goRotate.input_z = Number("Z", model.goRotate.transform, 15);
        Button("Reset", model.goRotate.transform, model.goRotate.Reset);
        var scale = model.goScale = Ui<ModelScaleEditor>("ScaleEditor", model.transform);
        scale.gameObject.SetActive(false);
        scale.input_x = Number("X", scale.transform, 0.1f);
        scale.input_y = Number("Y", scale.transform, 0.1f);
        scale.input_z = Number("Z", scale.transform, 0.1f);
        scale.input_size_x = Number("SizeX", scale.transform, 1);
        scale.input_size_y = Number("SizeY", scale.transform, 1);
        scale.input_size_z = Number("SizeZ", scale.transform, 1);
        scale.lock_scale = Toggle("LockScale", scale.transform, null);
        Button("Reset", scale.transform, scale.Reset);
        Button("Max", scale.transform, scale.Max);

        var machines = app.machinePanel = Ui<MachinePanel>("MachinePanel", canvas);
        machines.gameObject.SetActive(false);
        machines.machineRoot = Panel("Machines", machines.transform);
        machines.materialRoot = Panel("Materials", machines.transform);
        // The machine panel clones the Item button from the inactive prefab holder.
        machines.itemPrefab = item;
        Button("Close", machines.transform, machines.Hide);

        // The layer preview.
        app.sliceRoot = Panel("SliceRoot", canvas).gameObject;
        app.layerSlider = Ui<Slider>("Layer", app.sliceRoot.transform);
        app.layerCountInfo = Ui<Text>("LayerCount", app.sliceRoot.transform);
        var layers = app.sliceRoot.AddComponent<ToggleGroup>();
        app.singleToggle = Toggle("Single", app.sliceRoot.transform, app.OnSingleMuilteChanged, layers);
        // Single and Multi share a group and call the same handler, and Multi starts on.
        app.muliteToggle = Toggle("Multi", app.sliceRoot.transform, app.OnSingleMuilteChanged, layers, true);
        Button("Back", app.sliceRoot.transform, app.QuitSlice);
        // The print info text lives in an Info panel that starts inactive.
        app.printInfo = Ui<Text>("PrintInfo", Panel("Info", canvas, false));

        // Loading: every root wakes up, in the order of the scene.
        foreach (var root in roots.Skip(1))
        {
            // Skipping the first root leaves Prefabs inactive. The others become active in
            // creation order: App, ModelCamera, Stage, Canvas.
            root.SetActive(true);
        }
    }

    static void Set(GameObject go, string value)
    {
        // The first component found in this order takes the value: slider, toggle, TMP dropdown,
        // InputField, TMP_InputField. Any other object throws.
        var slider = go.GetComponent<Slider>();
        var toggle = go.GetComponent<Toggle>();
        var dropdown = go.GetComponent<TMP_Dropdown>();
        var field = go.GetComponent<InputField>();
        var tmpField = go.GetComponent<TMP_InputField>();
        // A slider value is parsed with the invariant culture, so "0.5" works whatever the
        // machine's locale. A toggle takes "true" or "false" in any case.
        if (slider != null) slider.value = float.Parse(value, Invariant);
        else if (toggle != null) toggle.isOn = bool.Parse(value);
        else if (dropdown != null) dropdown.value = int.TryParse(value, out var i) ? i : dropdown.options.FindIndex(o => o.text == value);
        else if (field != null) field.text = value;
        else if (tmpField != null) tmpField.text = value;
        else throw new ArgumentException(go.name + " holds no value");
    }

    /// <summary>
    /// Runs one command, then the frames of a fifth of a second, the least time a person takes
    /// between two actions; true on quit.
    /// </summary>
    public static bool Execute(string line)
    {
        // Splitting drops repeated spaces. A blank line returns at once, without running any
        // frames.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        // Rest joins the words again so object names may contain spaces; for example, "click Open"
        // finds Open.
        string Rest(int from) => string.Join(" ", words.Skip(from));
        // Middle takes the words between the command and the last word, so a name may contain
        // spaces but a value can't. For example, "type X Y 2.5" types "2.5" into the object named
        // "X Y".
        string Middle() => string.Join(" ", words.Skip(1).Take(words.Length - 2));
        // A name that Engine.Find doesn't resolve throws here. The catch below logs the error and
        // the frames still run.
        GameObject Named(string name) => Engine.Find(name) ?? throw new ArgumentException("No object " + name);
        try
        {
            switch (words[0])
            {
                case "click": Engine.Click(Named(Rest(1))); break;
                case "press": Engine.Press(int.Parse(words[1]), Named(Rest(2))); break;
                case "release": Engine.Release(int.Parse(words[1]), Named(Rest(2))); break;
                case "mouse": Engine.MoveMouse(float.Parse(words[1], Invariant), float.Parse(words[2], Invariant)); break;
                case "scroll": Engine.Scroll(float.Parse(words[1], Invariant)); break;
                case "hover": Engine.Hover(Named(Rest(1))); break;
                case "type": Engine.Type(Named(Middle()), words.Last()); break;
                case "set": Set(Named(Middle()), words.Last()); break;
                // Every word after "drop" is passed on as one path. If no handler has been set,
                // invoking the null delegate throws, and the catch logs it.
                case "drop": Platform.AcceptFile(words.Skip(1).ToArray()); break;
                case "frames": for (int i = 0; i < int.Parse(words[1]); i++) Engine.Frame(); break;
                // The loop runs frames until the engine reports it is no longer busy, capped at
                // 100000 frames so that a stuck task can't hang the loop.
                case "wait": for (int i = 0; Engine.Busy && i < 100000; i++) Engine.Frame(); break;
                case "screen": Engine.PrintScreen(Console.Out); break;
                // Quit returns before the trailing frames run.
                case "quit": return true;
                default: throw new ArgumentException("Unknown command " + words[0]);
            }
        }
        catch (Exception e)
        {
            // Any failure in a command is logged and reading goes on with the next line.
            Debug.LogError(e.Message);
        }
        // The frame count is the target frame rate divided by 5. A rate of 60 gives 12 frames,
        // while a rate below 10, including Unity's -1 for no target, still gives 1.
        for (int i = 0; i < Math.Max(1, Application.targetFrameRate / 5); i++) Engine.Frame();
        return false;
    }
}
