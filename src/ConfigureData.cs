/*
 * Holds the app-wide printer configuration in one static instance. Its constructor reads the
 * machine list and material temperatures from the Configure/basic resource. It also keeps the
 * current machine and material, a saved copy of each, and the model centre. Callers set a machine
 * and material, then read derived values such as bed positions, printable bounds and a scale
 * factor; these read the current machine, which starts null, so one must be set first. The Save
 * and Revoke methods copy current to saved and back, letting a choice be rolled back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

internal class ConfigureData {
	public string GetTmpSTLFilePath() {
		return Path.Combine (Path.GetTempPath (), "tmpSTL.stl");
	}

	public string GetTmpGcodeFilePath() {
		return Path.Combine (Path.GetTempPath (), "tmpGCode.gcode");
	}

	public static readonly ConfigureData Instance = new ConfigureData ();

	#region Save & Machine Data
	public void SaveMachine() {
		m_LastMachine = m_CurrentMachine;
	}

	public void RevokeMachine() {
		m_CurrentMachine = m_LastMachine;
	}

	public void SetMachineType(Machine printer) {
        m_CurrentMachine = printer;
	}

    public void SetModelPos(double fPosX, double fPosY)
    {
        m_ModelCenter = new Vector2((float)fPosX, (float)fPosY);
    }

    /// <summary>
    /// Half the bed size, negated, e.g. a 200x200 machine gives (-100, -100).
    /// </summary>
    public Vector2 GetLayerModelOffset()
    {
        return new Vector2(-m_CurrentMachine.size.x / 2, -m_CurrentMachine.size.y / 2);
    }

    /// <summary>
    /// Moves the centred model position to coordinates with the origin at a bed corner, e.g. centre
    /// (10, -5) on a 200x200 bed gives (110, 95).
    /// </summary>
    public void GetPrintPos(ref double fPosX, ref double fPosY){
        fPosX = m_ModelCenter.x + m_CurrentMachine.size.x / 2d;
        fPosY = m_ModelCenter.y + m_CurrentMachine.size.y / 2d;
	}

    /// <summary>
    /// Printable volume centred in x and y, from z 0 up to the machine height.
    /// </summary>
    public Bounds GetPrintBound()
    {
        return new Bounds() { max = new Vector3(m_CurrentMachine.size.x / 2, m_CurrentMachine.size.y / 2, m_CurrentMachine.size.z), min = new Vector3(-m_CurrentMachine.size.x / 2,  -m_CurrentMachine.size.y / 2, 0) };
    }

	public Machine GetLastMachineType() {
		return m_LastMachine;
	}

	/// <summary>
	/// Scale that maps the machine's largest dimension to 50, e.g. 250 gives 1 / (250 / 50) = 0.2.
	/// </summary>
	public double GetReviseFactor(){
        return 1.0 / ((new [] { (double)m_CurrentMachine.size.x, (double)m_CurrentMachine.size.y, (double)m_CurrentMachine.size.z }).Max() / 50);
	}
	#endregion

	#region MaterialTemperature Class
	public class sMaterialTemperature {
		public string m_ID;
        public int m_Name;
        public string m_Icon;
        public int m_nPrintTemperature;	// 打印温度
		public int m_nBedTemperature;	// 打印台温度
	}

	public void SaveMaterial() {
		m_LastMaterial = m_CurrentMaterial;
	}

	public void RevokeMaterial() {
		m_CurrentMaterial = m_LastMaterial;
	}

	/// <summary>
	/// An unknown id is ignored and the current material stays.
	/// </summary>
	public void SetMaterialID(string materialID) {
		if(m_mapMaterialTemperature.ContainsKey(materialID)){
			m_CurrentMaterial = m_mapMaterialTemperature[materialID];
		}
	}

	public void GetMaterialTemperature(ref int printTemperature, ref int bedTemperature) {
		printTemperature = m_CurrentMaterial.m_nPrintTemperature;
		bedTemperature = m_CurrentMaterial.m_nBedTemperature;
	}

	/// <summary>
	/// Returns null for an unknown id.
	/// </summary>
	public sMaterialTemperature GetMaterialTemperature(string materialID) {
		if (m_mapMaterialTemperature.ContainsKey (materialID)) {
			return m_mapMaterialTemperature [materialID];
		}
		return null;
	}

	#endregion
    public IEnumerable<Machine> GetMachines() { return m_Machines; }

	List<Machine> m_Machines = new List<Machine>();
	Dictionary<string, sMaterialTemperature> m_mapMaterialTemperature = new Dictionary<string, sMaterialTemperature>();

	Machine m_CurrentMachine;
    Machine m_LastMachine;
	sMaterialTemperature m_CurrentMaterial;
	sMaterialTemperature m_LastMaterial;

    Vector2 m_ModelCenter;

	/// <summary>
	/// Private, so Instance is the only object. It starts with no machine and a default PLA entry
	/// of 190 print and 0 bed temperature.
	/// </summary>
	ConfigureData() {
		m_CurrentMachine = null;
		m_CurrentMaterial = new sMaterialTemperature() { m_ID = "PLA", m_nPrintTemperature = 190, m_nBedTemperature = 0 };
        m_ModelCenter = new Vector2(0, 0);

        m_LastMachine = m_CurrentMachine;
		m_LastMaterial = m_CurrentMaterial;

		LoadBasicMap ();
	}

	/// <summary>
	/// Rebuilds both tables from the XML. Each Machine element needs Name, Icon, a comma-separated
	/// Size of three numbers and a comma-separated Materials list. Each Material needs ID, Name and
	/// Icon attributes and two temperature elements. A missing element or bad number throws out of
	/// the constructor, and a repeated material ID replaces the earlier one.
	/// </summary>
	bool LoadBasicMap() {
		m_Machines.Clear ();
		m_mapMaterialTemperature.Clear ();

		var basicmap = XDocument.Parse (Resources.Load<TextAsset> ("Configure/basic").text);
        foreach (var p in basicmap.Root.Element("Machines").Elements("Machine"))
        {
            // Size values are parsed with the current culture.
            var xyz = p.Element("Size").Value.Split(',').Select((i) => { return float.Parse(i); }).ToArray();
            m_Machines.Add(new Machine()
            {
                nameid = Int32.Parse(p.Element("Name").Value),
                icon = p.Element("Icon").Value,
                size = new Vector3(xyz[0], xyz[1], xyz[2]),
                materials = p.Element("Materials").Value.Split(',').ToArray()
            });
        }

		foreach (var node in basicmap.Root.Element ("MaterialTemperature").Elements("Material")) {
            var id = node.Attribute ("ID").Value;
            m_mapMaterialTemperature [id] = new sMaterialTemperature () {
				m_ID = id,
                m_Name = int.Parse(node.Attribute("Name").Value),
                m_Icon = node.Attribute("Icon").Value,
                m_nPrintTemperature = Int32.Parse(node.Element("PrintTemperature").Value),
				m_nBedTemperature = Int32.Parse(node.Element("BedTemperature").Value),

			};
		}

		return true;
    }

}
