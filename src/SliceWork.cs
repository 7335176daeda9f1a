using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using IxMilia.Stl;
using Debug = UnityEngine.Debug;

/// <summary>
/// Slices the models with the outside slicing engine: bakes and merges them into the temporary STL
/// file, runs the engine into the G-code file, and reports its progress, the print info and its exit
/// code.
/// </summary>
public class SliceWork
{
    private string m_strGCodeFile;
    private string m_strParam;

    /// <summary>
    /// Each model's file with its transform matrix under the models root.
    /// </summary>
    public Dictionary<StlFile, Matrix4x4> StlFiles = new Dictionary<StlFile, Matrix4x4>();

    public event Action<int, int, int> UpdateProgressValue;
    public event Action<int> SliceOver;
    public event Action<string> signal_SendPrintInfo;

    public void SetGCodeFilePath(string path)
    {
        m_strGCodeFile = path;
    }

    public void SetParamString(string param)
    {
        m_strParam = param;
    }

    /// <summary>
    /// With no model it reports 3 without running the engine. The engine's output is read on its own
    /// thread and handed on once a frame.
    /// </summary>
    public IEnumerator slot_StartSlice()
    {
        if (StlFiles.Count == 0)
        {
            SliceOver(3);
            yield break;
        }

        // Each model is baked as LoadStl placed it: the offset moves its bounds onto the bed's centre.
        var stlFile = ConfigureData.Instance.GetTmpSTLFilePath();
        var model = StlUtil.Merge(StlFiles.Select(s =>
        {
            var bounds = StlUtil.GetBounds(s.Key);
            return StlUtil.Bake(s.Key, new Vector3(0, 0, bounds.size.z / 2) - bounds.center, s.Value);
        }), "model");
        using (var stream = File.Create(stlFile))
        {
            model.Save(stream, false);
        }

        var lines = new ConcurrentQueue<string>();
        var engine = new Process();
        engine.StartInfo = new ProcessStartInfo(Path.Combine(Application.streamingAssetsPath, "SliceEngine"),
            m_strParam + " -o \"" + m_strGCodeFile + "\" \"" + stlFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
        engine.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
        Debug.Log("SliceEngine " + engine.StartInfo.Arguments);
        engine.Start();
        engine.BeginOutputReadLine();

        int seconds = 0;
        double filament = 0;
        while (true)
        {
            bool exited = engine.HasExited;
            if (exited)
            {
                // Waits for the rest of the output once the engine has ended.
                engine.WaitForExit();
            }
            while (lines.TryDequeue(out var line))
            {
                var parts = line.Split(':');
                if (parts[0] == "Progress" && parts.Length == 4)
                {
                    UpdateProgressValue(int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
                }
                else if (parts[0] == "Print time")
                {
                    seconds = int.Parse(parts[1].Trim());
                }
                else if (parts[0] == "Filament")
                {
                    filament = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                }
            }
            if (exited)
            {
                break;
            }
            yield return null;
        }

        if (engine.ExitCode == 0)
        {
            var time = TimeSpan.FromSeconds(seconds);
            signal_SendPrintInfo(string.Format("{0}:{1:00}:{2:00}  {3:F2} m", (int)time.TotalHours, time.Minutes, time.Seconds, filament / 1000));
        }
        SliceOver(engine.ExitCode);
    }
}
