/*
 * Shows table-driven text on a TextMeshPro label and keeps it in the chosen language. A static
 * table holds one id-to-string map per language. SetLanguageConfig fills the table and Current
 * selects a map, and both raise LanguageChanged. Each enabled label resets its cached id on that
 * event, so its next Update looks up Id again. An Id of -1 leaves free text untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class Language : MonoBehaviour
{
    private static List<Dictionary<int, string>> config;
    private static int current;
    public static event Action LanguageChanged;

    [Serializable]
    public struct LanguageText
    {
        public int id;
        public string[] strings;
    }

    [Serializable]
    public struct LanguageConfig
    {
        public string[] languages;
        public LanguageText[] text;
    }

    /// <summary>
    /// Id 0 of each language holds its name. The strings of each text entry are indexed by
    /// language, so with languages A and B and an entry {5, [x, y]}, config[1][5] is y. Each entry
    /// needs one string per language, and a repeated id makes Dictionary.Add throw.
    /// </summary>
    public static void SetLanguageConfig(LanguageConfig lang)
    {
        if (config == null)
        {
            config = new List<Dictionary<int, string>>();
        }
        else
        {
            config.Clear();
        }
        foreach (var l in lang.languages)
        {
            var t = new Dictionary<int, string>();
            t.Add(0, l);
            config.Add(t);
        }
        foreach (var t in lang.text)
        {
            for (int i = 0; i < config.Count; i++)
            {
                config[i].Add(t.id, t.strings[i]);
            }
        }
        if (LanguageChanged != null)
        {
            LanguageChanged();
        }
    }

    public static int Current
    {
        get => current;
        set
        {
            current = value;
            if (LanguageChanged != null)
            {
                LanguageChanged();
            }
        }
    }

    TextMeshProUGUI text;
    public int Id;

    public string Text
    {
        get => text.text;
        set
        {
            Id = -1;//不是表中显示的字符
            text.text = value;
        }
    }

    private int old_id = int.MinValue;

    private void OnLanguageChanged()
    {
        old_id = int.MinValue;
    }

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void OnEnable()
    {
        OnLanguageChanged();
        LanguageChanged += OnLanguageChanged;
    }

    void OnDisable()
    {
        LanguageChanged -= OnLanguageChanged;
    }

    // Update is called once per frame
    void Update()
    {
        if (old_id != Id)
        {
            if (Id >= 0)
            {
                text.text = config[Current][Id];
            }
            old_id = Id;
        }
    }
}
