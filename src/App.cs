/*
 * Drives the main window of a slicer front end. At start it sizes the window and loads the
 * language table. It then either applies the only machine and material or opens the machine panel
 * so the user can choose. STL files arrive by drag-and-drop or the open dialog, become StlModel
 * objects under modelRoot, and are registered with the slice panel. When slicing finishes,
 * OnSliceComplete hides the models and streams the G-code into the renderer through the LoadGCode
 * coroutine, and the layer slider and single-layer toggle choose which layers are drawn.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using tinyfd;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using Material = UnityEngine.Material;
using Screen = UnityEngine.Screen;

using IxMilia.Stl;

/// <summary>
/// Scene controller; Awake publishes it as Instance so other components can reach it without a
/// reference.
/// </summary>
public class App : MonoBehaviour {
    public static App Instance { get; private set; }

    public ModelViewer modelViewer;
	public RawImage machineImage;
	public GameObject printPanel;
	public GameObject sliceRoot;
	public MachinePanel machinePanel;
	public ModelPanel modelPanel;
	public SlicePanel slicePanel;
	public GCodeRenderer gcodeRenderer;
    public Slider layerSlider;
    public Transform modelRoot;
    public MeshFilter modelPrefab;
    public ModelController modelController;
    public Transform[] planes;
    public Text printInfo;
    public Text layerCountInfo;
    public Toggle singleToggle;
    public Toggle muliteToggle;
    public Language langTitle;
    public Language langContent;

    /// <summary>
    /// Handle of the running G-code load, null when none is running; LoadGCode clears it when it
    /// finishes and QuitSlice clears it when it stops the load.
    /// </summary>
    Coroutine loadGCode;
    /// <summary>
    /// The enumerator behind loadGCode, kept because StopCoroutine alone does not dispose it, and
    /// QuitSlice needs it to close the open file.
    /// </summary>
    IEnumerator loadGCodeRoutine;

    void Awake() {
        Instance = this;
    }

    // Use this for initialization
    void Start () {
        Application.targetFrameRate = 30;

        // Asks for 1200x700 at 96 DPI, scaled by the screen DPI, in a window; e.g. at 144 DPI it
        // requests 1800x1050.
        Screen.SetResolution((int)(1200 * Screen.dpi / 96), (int)(700 * Screen.dpi / 96), false);
        
        // The language table must be loaded before OnSelectLanguage(0) makes index 0 current.
        Language.SetLanguageConfig(JsonUtility.FromJson<Language.LanguageConfig>(Resources.Load<TextAsset>("languages").text));
        OnSelectLanguage(0);

		// With exactly one machine offering exactly one material there is nothing to choose, so
		// that pair is applied at once; otherwise the machine panel asks.
		if(ConfigureData.Instance.GetMachines().Count() == 1 && ConfigureData.Instance.GetMachines().First().materials.Length == 1 ) {
            var machine = ConfigureData.Instance.GetMachines().First();
            OnSelectMachine(machine, machine.materials[0]);
		}
		else {
			machinePanel.Show (false, OnSelectMachine);
		}
		slicePanel.Hide ();
		modelPanel.Hide ();
		sliceRoot.SetActive (false);

        layerSlider.onValueChanged.AddListener(OnLayerSliderChanged);

        modelViewer.OnClick += OnClickModel;

        // Dropped files from the platform layer are routed to OnDragFiles.
        Platform.SetAcceptFile(OnDragFiles);
    }

    /// <summary>
    /// Loads each dropped file whose name ends in .stl in any letter case, and ignores other files
    /// after logging them. A file that fails to open or parse is logged and skipped, so the rest of
    /// the batch still loads.
    /// </summary>
    void OnDragFiles(string[] files)
    {
        foreach (var file in files)
        {
            Debug.Log("DragFile " + file);
            if (file.EndsWith(".stl", StringComparison.OrdinalIgnoreCase))
            {
                StlFile stlFile = null;
                try
                {
                    using (var stream = File.OpenRead(file))
                    {
                        stlFile = StlFile.Load(stream);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }

                if (stlFile != null)
                {
                    LoadStl(stlFile);
                }
            }
        }
    }

    public void OnClickURL()
    {
        Application.OpenURL("http://www.printer-vendor.example");
    }

    /// <summary>
    /// Points the two tip labels at new text ids.
    /// </summary>
    public void SetTips(int title, int content)
    {
        langTitle.Id = title;
        langContent.Id = content;
    }

    /// <summary>
    /// A hit on any child of an StlModel selects that model and shows the model panel; a miss, or a
    /// hit on anything else, clears the selection and hides the panel.
    /// </summary>
    void OnClickModel(RaycastHit hit)
    {
        StlModel selected = null;
        if (hit.transform != null)
        {
            var model = hit.transform.GetComponentInParent<StlModel>();
            if (model != null)
            {
                selected = model;
            }
        }

        if (selected == null)
        {
            modelPanel.Hide();
        }
        else
        {
            modelPanel.Show();
            if (selected.MarkFloor)
            {
                // The hit normal is world-space, so it is moved into the parent's space before the
                // model is rotated so that face points along Vector3.back (-Z). Multiplying on the
                // left applies the turn in the parent's frame, after the existing rotation.
                var normal = selected.transform.parent.worldToLocalMatrix.MultiplyVector(hit.normal);

                selected.transform.localRotation = Quaternion.FromToRotation(normal, Vector3.back) * selected.transform.localRotation;
            }
        }

        // Set last, after the optional rotation; null on a miss.
        StlModel.Selected = selected;
    }

    /// <summary>
    /// Reopens the machine panel only when there is a choice: more than one machine, or one machine
    /// with several materials.
    /// </summary>
    public void OnClickSelect() {
		var machines = ConfigureData.Instance.GetMachines();
		if (machines.Count() > 1 || (machines.Count() == 1 && machines.First().materials.Length > 1)){
            this.SetTips(10107, 10108);
			machinePanel.Show (true, OnSelectMachine);
		}
	}

    private void OnSelectMachine(Machine machine, string material) {
		ConfigureData.Instance.SetMachineType (machine);
		ConfigureData.Instance.SetMaterialID (material);

		// SetMaterialID ignores an unknown id, so these temperatures then come from the material
		// that was current before.
		int bedTemperature = 0;
		int printTemperature = 0;
		ConfigureData.Instance.GetMaterialTemperature (ref printTemperature, ref bedTemperature);
		slicePanel.profile.SetPrintTemperature (printTemperature);
		slicePanel.profile.SetBedTemperature (bedTemperature);


		machineImage.texture = Resources.Load<Texture2D> ("Machines/" + machine.icon);

        // planes[0] is the floor just below zero. The other four are walls centred at half the
        // machine height and placed size/2 from the centre. The scene uses size.y across, size.x
        // in depth and size.z as height; e.g. a 200x200x180 machine puts the walls 100 from the
        // centre, at height 90.
        planes[0].localPosition = new Vector3(0, -0.01f, 0);
        planes[0].localScale = new Vector3(machine.size.y / 10, 1, machine.size.x / 10);

        planes[1].localPosition = new Vector3(0, machine.size.z / 2, machine.size.x / 2);
        planes[1].localScale = new Vector3(machine.size.y / 10, 1, machine.size.z / 10);

        planes[2].localPosition = new Vector3(- machine.size.y / 2, machine.size.z / 2, 0);
        planes[2].localScale = new Vector3(machine.size.z / 10, 1, machine.size.x / 10);

        planes[3].localPosition = new Vector3(machine.size.y / 2, machine.size.z / 2, 0);
        planes[3].localScale = new Vector3(machine.size.z / 10, 1, machine.size.x / 10);

        planes[4].localPosition = new Vector3(0, machine.size.z / 2, -machine.size.x / 2);
        planes[4].localScale = new Vector3(machine.size.y / 10, 1, machine.size.z / 10);

        // Scales the scene so the three machine dimensions add up to 360 units; e.g. 200+200+180 =
        // 580 gives a scale of about 0.62.
        var baseScale = 360f / (machine.size.x + machine.size.y + machine.size.z);
        modelRoot.parent.localScale = new Vector3(baseScale, baseScale, baseScale);
        modelController.SetCamera(0);

    }

	public void ShowPrintInfo(string str) {
        // A null or empty string hides the info box by deactivating the text's parent.
        printInfo.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(str));
        printInfo.text = str;
	}

	/// <summary>
	/// Stops any G-code load still in progress before the layers are cleared, so the coroutine
	/// cannot keep adding to a cleared list; disposing it closes its file.
	/// </summary>
	public void QuitSlice() {
        if(loadGCode != null)
        {
            StopCoroutine(loadGCode);
            ((IDisposable)loadGCodeRoutine).Dispose();
            loadGCode = null;
        }

		ShowPrintInfo(null);
		sliceRoot.SetActive (false);
        // Returns to the model view and empties the renderer's layers once any load has been
        // stopped.
        modelRoot.gameObject.SetActive(true);
        gcodeRenderer.layers.Clear();
	}

    public void OnClickOpen()
    {
        SetTips(10094, 10095);
		// OpenFile ignores a null or empty path, so a dialog that returns no file loads nothing.
		var file = tinyfd.TinyFileDialogs.OpenFileDialog("Open STL File", Application.dataPath + "/", new string[] { "*.stl" }, "STL Files", false);
		OpenFile(file);
	}

    /// <summary>
    /// Reads and parses the file synchronously, then hands it to LoadStl.
    /// </summary>
    void OpenFile(string file)
    {
        Debug.Log("OpenFile " + file);
        if (!string.IsNullOrEmpty(file))
        {
            StlFile stlFile = null;
            using (var stream = File.OpenRead(file))
            {
                stlFile = StlFile.Load(stream);
            }

            LoadStl(stlFile);
        }
    }

	/// <summary>
	/// Must run as a coroutine; it passes the response body bytes to callback once the request
	/// completes.
	/// </summary>
	IEnumerator WebLoadFile(string url, Action<byte[]> callback){
		UnityWebRequest www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();
		callback(www.downloadHandler.data);
	}

    /// <summary>
    /// Adds one STL as a new model after leaving slice view. It builds a GameObject with an
    /// StlModel and gives it one child per mesh from StlUtil.ToMesh. Any exception is logged and
    /// not rethrown.
    /// </summary>
    void LoadStl(StlFile stlFile)
    {
        try
        {
            QuitSlice();

            if (stlFile != null)
            {
                var bounds = StlUtil.GetBounds(stlFile);

                var go = new GameObject(stlFile.SolidName);
                go.transform.SetParent(modelRoot, false);

                var model = go.AddComponent<StlModel>();
                model.StlFile = stlFile;
                // Keeps the file's size but moves the bound so its centre is at (0, 0, size.z/2),
                // so it rests on z = 0. E.g. a file spanning z 10..30 gets a bound from z 0 to 20.
                // Offset is then (-cx, -cy, -10), the shift from the file's own centre onto the
                // bound's centre.
                model.Bound = new Bounds() { min = -bounds.size / 2 + new Vector3(0, 0, bounds.size.z / 2), max = bounds.size / 2 + new Vector3(0, 0, bounds.size.z / 2)};
                model.Offset = model.Bound.center - bounds.center;


                slicePanel.OpenFile(model);

                foreach (var mesh in StlUtil.ToMesh(stlFile, model.Offset))
                {
                    // Each mesh goes into a fresh copy of the prefab, and the collider gets the
                    // same mesh so OnClickModel can hit it.
                    var mf = Instantiate(modelPrefab, go.transform);
                    mf.mesh = mesh;
                    var mc = mf.GetComponent<MeshCollider>();
                    if (mc != null)
                    {
                        mc.sharedMesh = mesh;
                    }
                }
            }

        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }
	
	public void OnClickSlice(bool value) {
        SetTips(10105, 10106);
		printPanel.SetActive (value);
	}

	/// <summary>
	/// Both slice buttons open the slice panel with OnSliceComplete as the callback, differing only
	/// in mode and tip.
	/// </summary>
	public void OnClickSliceOneKey() {
        SetTips(10105, 10003);
		slicePanel.Show (PrintMode.OneKey, OnSliceComplete);
	}

	public void OnClickSliceCustom() {
        SetTips(10105, 10002);
        slicePanel.Show (PrintMode.Custom, OnSliceComplete);
	}

	/// <summary>
	/// Removes the selected model from the slice list and destroys it; with nothing selected, only
	/// a different tip is shown.
	/// </summary>
	public void OnClickDelete() {
        if (StlModel.Selected != null)
        {
            SetTips(10102, 10103);
            slicePanel.StlModels.Remove(StlModel.Selected);
            Destroy(StlModel.Selected.gameObject);
            StlModel.Selected = null;
        }
        else
        {
            SetTips(10102, 10104);
        }
	}

    /// <summary>
    /// Applies each model's transform and merges the results under the solid name "model". It
    /// writes them to one STL with Save(stream, false), adding .stl when the chosen path has no
    /// extension. Any exception while merging or writing shows the failure tip in place of the
    /// success tip. With no models, only the first tip is shown.
    /// </summary>
    public void OnClickSave()
    {
        SetTips(10098, 10099);
        if (slicePanel.StlModels != null && slicePanel.StlModels.Count > 0) {
            var file = tinyfd.TinyFileDialogs.SaveFileDialog("Save STL File", "", new string[] { "*.stl" }, "Stl File");
            if (string.IsNullOrEmpty(file))
                return;

            if (string.IsNullOrEmpty(Path.GetExtension(file)))
            {
                file += ".stl";
            }

            try
            {
                var model = StlUtil.Merge(slicePanel.StlModels.Select(s => s.ApplyTransform()), "model");
                using (var stream = File.Create(file))
                {
                    model.Save(stream, false);
                }

                SetTips(10098, 10100);
            }
            catch
            {
                SetTips(10098, 10101);
            }
        }
    }

	#region Language Class
	/// <summary>
	/// Index 0 sets zh-cn culture, any other index en-us. CurrentCulture also governs the
	/// float.Parse calls in ConfigureData and FloatUpDown that pass no culture.
	/// </summary>
	public void OnSelectLanguage(int index) {
		Language.Current = index;
		if (index == 0) {
			CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("zh-cn");
		} else {
			CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-us");
		}
	}
	#endregion

	/// <summary>
	/// A missing G-code file leaves the model view unchanged. Otherwise it switches to the layer
	/// view, clears the selection, sets the renderer offset and starts the load.
	/// </summary>
	void OnSliceComplete(string gcodefile) {
		if (File.Exists (gcodefile)) {
            modelPanel.Hide();
            sliceRoot.SetActive (true);
            modelRoot.gameObject.SetActive(false);
            StlModel.Selected = null;
            var offset = ConfigureData.Instance.GetLayerModelOffset();
            // GetLayerModelOffset gives (-x/2, -y/2); here x is negated back and y kept, e.g. a
            // 200x200 machine gives (100, -100, 0).
            gcodeRenderer.modelOffset = new Vector3(-offset.x, offset.y, 0);
            loadGCode = StartCoroutine(loadGCodeRoutine = LoadGCode(gcodefile));
        }
	}

    /// <summary>
    /// Gives up control every 3 layers to keep the UI responsive, and the slider follows the top
    /// layer as it grows, up to the last layer.
    /// </summary>
    IEnumerator LoadGCode(string gcodefile)
    {
        gcodeRenderer.layers.Clear();
        using (var sr = File.OpenText(gcodefile))
        {
            var count = 0;
            var layers = GCodeFile.Load(sr).GetEnumerator();
            for (var more = layers.MoveNext(); more;)
            {
                gcodeRenderer.layers.Add(layers.Current);
                more = layers.MoveNext();
                // With 7 layers the slider and count update after layers 3, 6 and 7.
                if (++count == 3 || !more)
                {
                    count = 0;
                    // The extra 0.5 keeps the top slider value flooring to the layer count, e.g.
                    // 7.5 floors to 7 in OnLayerSliderChanged.
                    layerSlider.maxValue = gcodeRenderer.layers.Count + 0.5f;
                    layerSlider.minValue = 0;
                    layerSlider.value = layerSlider.maxValue;
                    layerCountInfo.text = gcodeRenderer.layers.Count.ToString();
                    yield return null;
                }
            }
        }

        // Reached only when the whole file has been read; a stopped load is cleared by QuitSlice
        // instead.
        loadGCode = null;
    }

    /// <summary>
    /// Re-applies the current slider value so a change of the single/multi toggle takes effect at
    /// once.
    /// </summary>
    public void OnSingleMuilteChanged(bool value)
    {
        OnLayerSliderChanged(layerSlider.value);
    }

    /// <summary>
    /// In single mode, min and max are both the floored slider value, so one layer shows; otherwise
    /// every layer from 0 up to it shows.
    /// </summary>
    private void OnLayerSliderChanged(float value)
    {
        if (singleToggle.isOn)
        {
            gcodeRenderer.MinDisplayLayer = Mathf.FloorToInt(value);
        }
        else
        {
            gcodeRenderer.MinDisplayLayer = 0;
        }

        gcodeRenderer.MaxDisplayLayer = Mathf.FloorToInt(value);
    }

    // Update is called once per frame
    void Update () {
	}
}
