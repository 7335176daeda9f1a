/*
 * Collects the loaded STL models and the slicing settings, runs a slice through SliceWork and lets
 * the user save the resulting G-code. Awake points SliceWork at a temporary G-code path, builds
 * property editors for the custom profile and hooks the progress, completion and print-info
 * events. The slice buttons call StartSlice with a preset or custom mode, which passes model
 * transforms and profile command strings to SliceWork and starts its coroutine. On completion the
 * save buttons are enabled and the temporary path goes to the callback given to Show; SaveData and
 * SaveSDCard copy that same file elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using tinyfd;

public class SlicePanel : MonoBehaviour
{
    public GameObject oneKeyPrint;
    public GameObject customPrint;
    public Transform customPrintContent;

    public Toggle togOneKey;
    public Toggle togCustom;
    public Button btuStartSlice_Fast;
    public Button btuStartSlice_Standard;
    public Button btuStartSlice_Optimal;
    public Button btuStartSlice_Custom;
    public Button btuSaveData;
    public Button btuSaveSD;
    public Language txtProgress;
    public Slider sliderProgress;

    public Language groupTitle;
    public PropertyWidget propertyWidget;

    private Dictionary<string, string> m_mapParamDescription;
    private SliceWork m_pSliceWork = new SliceWork();
    private Thread m_SliceThread;
    /// <summary>
    /// One output path shared by SliceWork, the completion callback and both save methods, so each
    /// slice writes to the same file.
    /// </summary>
    private string m_strTmpGCodeFile;
    private string m_strPrintInfo;

    public SliceProfile profile = new SliceProfile();
    public List<StlModel> StlModels = new List<StlModel>();

    /// <summary>
    /// Set by Show and called with the temporary G-code path only when a slice returns 0.
    /// </summary>
    private Action<string> onSliceComplete;

    void Awake()
    {
        m_strTmpGCodeFile = ConfigureData.Instance.GetTmpGcodeFilePath();
        m_pSliceWork.SetGCodeFilePath(m_strTmpGCodeFile);
        InitCustomEditors();
        InitConnections();

        oneKeyPrint.SetActive(true);
        customPrint.SetActive(false);
        togOneKey.isOn = true;
        togCustom.isOn = false;
        // Saving stays disabled until OnSliceComplete reports success.
        btuSaveData.interactable = false;
        btuSaveSD.interactable = false;
        sliderProgress.value = 0;


        togOneKey.onValueChanged.AddListener(OnModeChanged);
        togCustom.onValueChanged.AddListener(OnModeChanged);
        btuStartSlice_Fast.onClick.AddListener(() => StartSlice(SliceMode.Fast));
        btuStartSlice_Standard.onClick.AddListener(() => StartSlice(SliceMode.Standard));
        btuStartSlice_Optimal.onClick.AddListener(() => StartSlice(SliceMode.Optimal));
        btuStartSlice_Custom.onClick.AddListener(() => StartSlice(SliceMode.Custom));
    }

    public void OpenFile(StlModel stl)
    {
        StlModels.Add(stl);
    }

    void OnModeChanged(bool arg0)
    {
        oneKeyPrint.SetActive(togOneKey.isOn);
        customPrint.SetActive(togCustom.isOn);
    }

    public void Show(int index, Action<string> onSliceComplete)
    {
        gameObject.SetActive(true);
        // Only PrintMode.OneKey and PrintMode.Custom change the toggles; any other index keeps the
        // current mode.
        switch (index)
        {
            case PrintMode.OneKey:
                togOneKey.isOn = true;
                togCustom.isOn = false;
                break;
            case PrintMode.Custom:
                togOneKey.isOn = false;
                togCustom.isOn = true;
                break;
        }
        this.onSliceComplete = onSliceComplete;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void OnSliceComplete(int ret)
    {
        Debug.Log("SliceComplete ret=" + ret);
        // 0 is success and 3 gets its own message; every other code shows the general failure
        // message.
        if (ret == 0)
        {
            App.Instance.SetTips(10105, 10111);

            btuSaveData.interactable = true;
            btuSaveSD.interactable = true;

            //切片完成后进度直接转到100%
            sliderProgress.value = 1;
            txtProgress.Id = 3;
            onSliceComplete(m_strTmpGCodeFile);
        }
        else if (ret == 3)
        {
            txtProgress.Id = 10132;
            App.Instance.SetTips(10105, 10132);
        }
        else
        {
            txtProgress.Id = 10070;
            App.Instance.SetTips(10105, 10070);
        }
    }

    void slot_ReceivePrintInfo(string str)
    {
        App.Instance.ShowPrintInfo(str);
    }

    void slot_Reset()
    {
        InitCustomEditors();
    }

    /// <summary>
    /// Maps the setting text to an index with a fallback: any text other than "Everywhere" or
    /// "None" gives 1.
    /// </summary>
    int GetSupportAreaIndex(string strSupportArea)
    {
        if (strSupportArea == "Everywhere")
            return 0;
        else if (strSupportArea == "None")
            return 2;
        else
            return 1;
    }

    /// <summary>
    /// Text that is neither "Brim" nor "Raft" falls through to 2.
    /// </summary>
    int GetAdhesionIndex(string strAdhesion)
    {
        if (strAdhesion == "Brim")
            return 0;
        else if (strAdhesion == "Raft")
            return 1;
        else
            return 2;
    }

    void InitConnections()
    {
        m_pSliceWork.UpdateProgressValue += UpdateProgressValue;
        m_pSliceWork.SliceOver += OnSliceComplete;
        m_pSliceWork.signal_SendPrintInfo += slot_ReceivePrintInfo;
    }

    void UpdateProgressValue(int stage, int cur, int total)
    {
        UnityEngine.Debug.Log(Time.frameCount + "    " + cur + "/" + total);

        // Progress as a fraction: 45 of 60 gives 0.75 on the slider and "75%"; the int cast
        // truncates, so 0.999 shows "99%".
        float value = (float)cur / total;
        sliderProgress.value = value;
        txtProgress.Text = ((int)(value * 100)).ToString() + "%";
    }

    void InitCustomEditors()
    {
        profile.LoadProfile(SliceMode.Custom);
        foreach (var v in profile.GetProfile())
        {
            // Groups with a negative key, and properties whose DisplayName is -1, get no editor.
            if (v.Key >= 0)
            {
                var title = Instantiate(groupTitle, customPrintContent);
                title.Id = v.Key;
                foreach (var p in v.Value)
                {
                    if (p.DisplayName != -1)
                    {
                        var widget = Instantiate(propertyWidget, customPrintContent);
                        // Binding the widget to the profile's own item means edits are stored into
                        // that item through SetValue.
                        widget.Property = p;
                    }
                }
            }
        }
    }

    void StartSlice(SliceMode sliceMode)
    {
        // The list is cleared first, so models removed since the last slice are not sent; a model
        // file listed twice keeps the last transform assigned.
        m_pSliceWork.StlFiles.Clear();
        foreach (var s in StlModels)
        {
            m_pSliceWork.StlFiles[s.StlFile] = StlUtil.CreateMatrix(s.transform.localPosition, s.transform.localEulerAngles, s.transform.localScale);
        }
        txtProgress.Id = 10069;
        // Preset modes reload the profile for that mode; Custom skips the reload and slices with
        // the profile's current values.
        if (sliceMode != SliceMode.Custom)
        {
            profile.LoadProfile(sliceMode);
        }
        { 
            double x = 0, y = 0;
            ConfigureData.Instance.GetPrintPos(ref x, ref y);
            profile.SetPrintPos(x, y);
        }
        var cmd = profile.GetCommandStrings();
        m_pSliceWork.SetParamString(cmd);

        // The coroutine runs on App.Instance rather than on this panel, so the slice keeps going
        // if Hide deactivates this object, which would stop coroutines the panel owns.
        App.Instance.StartCoroutine(m_pSliceWork.slot_StartSlice());
    }

    public void SaveData()
    {
        if (!File.Exists(m_strTmpGCodeFile))
        {
            return;
        }
        // A cancelled dialog returns null or empty, and the method then returns without copying.
        var output = TinyFileDialogs.SaveFileDialog("Save GCode", "", new string[] { "*.gcode" }, "GCode File");
        if (string.IsNullOrEmpty(output))
        {
            return;
        }
        File.Copy(m_strTmpGCodeFile, output, true);
        App.Instance.SetTips(10052, 10119);
    }

    public void SaveSDCard()
    {
        // The first model's file name names the output, so at least one model is required.
        if (!File.Exists(m_strTmpGCodeFile) || StlModels.Count == 0)
            return;
        var allDrives = DriveInfo.GetDrives();
        DriveInfo tgtDrive = null;
        foreach (var drive in allDrives)
        {
            if (drive.DriveType == DriveType.Removable)
            {
                tgtDrive = drive;
                break;
            }
        }
        if (tgtDrive != null)
        {
            try
            {
                // Writes to the root of the first removable drive found, naming the file after the
                // first model (part.stl becomes part.gcode) and replacing any existing file.
                File.Copy(m_strTmpGCodeFile, Path.Combine(tgtDrive.RootDirectory.FullName, Path.GetFileNameWithoutExtension(StlModels[0].StlFile.FileName) + ".gcode"), true);
                App.Instance.SetTips(10116, 10119);
            }
            catch(Exception)
            {
                App.Instance.SetTips(10116, 10118);
            }

        }
        else
        {
            App.Instance.SetTips(10116, 10117);
        }
    }

    string GetPrintInfo()
    {
        return m_strPrintInfo;
    }

    void ReTranslateUI()
    {
    }
}
