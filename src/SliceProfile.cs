/*
 * Keeps a set of named, typed slicer settings and turns them into a command-line option string for
 * a slicing engine, with G-code start and end scripts. The constructor calls InitProfile, which
 * indexes every entry of the grouped table by name into m_mapProfile and sets working defaults.
 * LoadProfile can then overwrite values from an XML resource, and the temperature and position
 * setters change single entries. GetCommandStrings calls GenSettingMap, which rebuilds
 * m_mapSettings from m_mapProfile as integers, most lengths scaled by 1000, and formats each pair
 * as an option. Each stored Value must be boxed as its entry's declared Type, because the casts in
 * GenSettingMap and GetCommandStrings unbox it directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Button= UnityEngine.UI.Button;

public class SliceProfile
{
    /// <summary>
    /// Name-to-property index built by InitProfile from the entries of profiles; every method that
    /// reads or writes a setting goes through it, and a name not present throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<string, IPropertyItem> m_mapProfile;
    /// <summary>
    /// Integer options passed to the engine. GenSettingMap clears and refills it on each call, so
    /// keys set only in some branches, such as the raft keys or supportType, are absent when their
    /// branch is not taken.
    /// </summary>
    private Dictionary<string, int> m_mapSettings = new Dictionary<string, int>();

    /// <summary>
    /// Nozzle diameter, 0.4 after construction; CalProfileEdgeWidth returns it, so it drives
    /// extrusion width, inset count and both line-distance formulas.
    /// </summary>
    private double m_fNozzle_Size;

    /// <summary>
    /// Print position, stored as whole numbers and scaled by 1000 into posx and posy.
    /// </summary>
    private int m_nPrintPosX;
    private int m_nPrintPosY;

    /// <summary>
    /// Settings grouped under integer keys. Each entry carries a Name, a display key, a Type, an
    /// initial Value and optional bounds, with null meaning no bound. InitProfile overwrites most
    /// initial values, so these are not the effective defaults: for example, platform_adhesion
    /// starts as Brim here but becomes Raft, and fan_full_height goes from 0.2 to 0.5.
    /// </summary>
    IDictionary<int, PropertyItem[]> profiles = new Dictionary<int, PropertyItem[]>
        {
            {
                10004, new []{ //层
                    new PropertyItem {Name="layer_height",DisplayName=10005,Type=typeof(double),Value=0.0,Minimum=double.NegativeInfinity,Maximum=10.0},
                    new PropertyItem {Name="wall_thickness",DisplayName=10006,Type=typeof(double),Value=0.0,Minimum=double.NegativeInfinity,Maximum=10.0},
                    new PropertyItem {Name="bottom_thickness",DisplayName=10007,Type=typeof(double),Value=0.0,Minimum=double.NegativeInfinity,Maximum=10.0},
                    
                }
            },
            {
                10008, new []{ //速度
                    new PropertyItem {Name="print_speed",DisplayName=10009,Type=typeof(int),Value=0,Minimum=1,Maximum=200},
                    new PropertyItem {Name="travel_speed",DisplayName=10010,Type=typeof(int),Value=0,Minimum=1,Maximum=200},
                    new PropertyItem {Name="bottom_layer_speed",DisplayName=10011,Type=typeof(int),Value=0,Minimum=1,Maximum=200},
                    new PropertyItem {Name="infill_speed",DisplayName=10012,Type=typeof(int),Value=0,Minimum=0,Maximum=200},
                    new PropertyItem {Name="solidarea_speed",DisplayName=10013,Type=typeof(int),Value=0,Minimum=0,Maximum=200},
                    new PropertyItem {Name="inset0_speed",DisplayName=10014,Type=typeof(int),Value=0,Minimum=0,Maximum=200},
                    new PropertyItem {Name="insetx_speed",DisplayName=10015,Type=typeof(int),Value=0,Minimum=0,Maximum=200}
                }
            },
            {
                10016, new []{ //装饰,accessories
                    new PropertyItem {Name="upSkin_Count",DisplayName=10017,Type=typeof(int),Value=0,Minimum=null,Maximum=null},
                    new PropertyItem {Name="downSkin_Count",DisplayName=10018,Type=typeof(int),Value=0,Minimum=null,Maximum=null},
                    new PropertyItem {Name="fill_density",DisplayName=10019,Type=typeof(int),Value=0,Minimum=null,Maximum=null},
                }
            },
            {
                10020, new []{ //支撑，support
                    new PropertyItem {Name="support",DisplayName=10021,Type=typeof(SupportMode),Value=SupportMode.Everywhere,Minimum=null,Maximum=null},
                    new PropertyItem {Name="platform_adhesion",DisplayName=10025,Type=typeof(PlatformAdhesion),Value=PlatformAdhesion.Brim,Minimum=null,Maximum=null},
                    new PropertyItem {Name="support_angle",DisplayName=10029,Type=typeof(int),Value=0,Minimum=int.MinValue,Maximum=90},
                    new PropertyItem {Name="support_fill_rate",DisplayName=10030,Type=typeof(int),Value=0,Minimum=0,Maximum=100},
                    new PropertyItem {Name="support_xy_distance",DisplayName=10031,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="support_z_distance",DisplayName=10032,Type=typeof(double),Value=0.0,Minimum=double.NegativeInfinity,Maximum=100.0}
                }
            },
            {
                10033, new []{ //温度,temperature
                    new PropertyItem {Name="print_temperature",DisplayName=10034,Type=typeof(int),Value=0,Minimum=int.MinValue,Maximum=300},
                    new PropertyItem {Name="print_bed_temperature",DisplayName=10035,Type=typeof(int),Value=0,Minimum=int.MinValue,Maximum=300}
                }
            },
            {
                10026, new []{ //平台附着，platform_adhesion
                    new PropertyItem {Name="brim_line_count",DisplayName=10036,Type=typeof(int),Value=0,Minimum=int.MinValue,Maximum=100}
                }
            },
            {
                10027, new []{ //缔造器,raft
                    new PropertyItem {Name="raft_margin",DisplayName=10037,Type=typeof(double),Value=0.0,Minimum=double.NegativeInfinity,Maximum=100.0},
                    new PropertyItem {Name="raft_line_spacing",DisplayName=10038,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_base_thickness",DisplayName=10039,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_base_linewidth",DisplayName=10040,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_interface_thickness",DisplayName=10041,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_interface_linewidth",DisplayName=10042,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_airgap_all",DisplayName=10043,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_airgap",DisplayName=10044,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_surface_layers",DisplayName=10045,Type=typeof(int),Value=0,Minimum=0,Maximum=100},
                    new PropertyItem {Name="raft_surface_thickness",DisplayName=10046,Type=typeof(double),Value=0.0,Minimum=0.0,Maximum=100.0},
                    new PropertyItem {Name="raft_surface_linewidth",DisplayName=10047,Type=typeof(double),Value=0.0,Minimum=double.NegativeInfinity,Maximum=100.0}
                }
            },
            {
                10125, new []{  //回抽，热头,retraction
                    new PropertyItem {Name="retraction_enable",DisplayName=10126,Type=typeof(bool),Value=true,Minimum=null,Maximum=null},
                    new PropertyItem {Name="filament_diameter",DisplayName=-1,Type=typeof(double),Value=1.75,Minimum=null,Maximum=null},
                    new PropertyItem {Name="retraction_speed",DisplayName=10128,Type=typeof(int),Value=40,Minimum=null,Maximum=null},
                    new PropertyItem {Name="retraction_amount",DisplayName=10129,Type=typeof(double),Value=4.50,Minimum=null,Maximum=null},
                    new PropertyItem {Name="filament_flow",DisplayName=10127,Type=typeof(int),Value=100,Minimum=null,Maximum=null},
                    new PropertyItem {Name="retraction_dual_amount",DisplayName=-1,Type=typeof(double),Value=16.5,Minimum=null,Maximum=null},
                    new PropertyItem {Name="retraction_min_travel",DisplayName=-1,Type=typeof(double),Value=1.5,Minimum=null,Maximum=null},
                    new PropertyItem {Name="retraction_combing",DisplayName=-1,Type=typeof(string),Value="All", IsReadOnly=true,Minimum=null,Maximum=null},
                    new PropertyItem {Name="retraction_minimal_extrusion",DisplayName=-1,Type=typeof(double),Value=0.02,Minimum=null,Maximum=null},
                    new PropertyItem {Name="retraction_hop",DisplayName=-1,Type=typeof(double),Value=0.0,Minimum=null,Maximum=null},
                    new PropertyItem {Name="layer0_width_factor",DisplayName=-1,Type=typeof(double),Value=0.0,Minimum=null,Maximum=null},
                    new PropertyItem {Name="cool_min_layer_time",DisplayName=-1,Type=typeof(int),Value=0,Minimum=null,Maximum=null},
                    new PropertyItem {Name="fan_enabled",DisplayName=-1,Type=typeof(bool),Value=true,Minimum=null,Maximum=null},
                    new PropertyItem {Name="skirt_line_count",DisplayName=-1,Type=typeof(int),Value=1,Minimum=null,Maximum=null},
                    new PropertyItem {Name="skirt_gap",DisplayName=-1,Type=typeof(double),Value=3.0,Minimum=null,Maximum=null},
                    new PropertyItem {Name="skirt_minimal_length",DisplayName=-1,Type=typeof(double),Value=150.0,Minimum=null,Maximum=null},
                    new PropertyItem {Name="fan_full_height",DisplayName=-1,Type=typeof(double),Value=0.2,Minimum=null,Maximum=null},
                    new PropertyItem {Name="fan_speed",DisplayName=-1,Type=typeof(int),Value=100,Minimum=null,Maximum=null},
                    new PropertyItem {Name="fan_speed_max",DisplayName=-1,Type=typeof(int),Value=100,Minimum=null,Maximum=null},
                    new PropertyItem {Name="cool_min_feedrate",DisplayName=-1,Type=typeof(int),Value=10,Minimum=null,Maximum=null},
                    new PropertyItem {Name="cool_head_lift",DisplayName=-1,Type=typeof(bool),Value=false,Minimum=null,Maximum=null},
                    new PropertyItem {Name="fill_overlap",DisplayName=-1,Type=typeof(int),Value=15,Minimum=null,Maximum=null},
                    new PropertyItem {Name="perimeter_before_infill",DisplayName=10131,Type=typeof(bool),Value=false,Minimum=null,Maximum=null},
                    new PropertyItem {Name="support_type",DisplayName=-1,Type=typeof(string),Value="Lines", IsReadOnly=true,Minimum=null,Maximum=null}
                }
            }
        };

    /// <summary>
    /// InitProfile runs first so that m_mapProfile exists before any other member uses it.
    /// </summary>
    public SliceProfile()
    {
        InitProfile();
        m_fNozzle_Size = 0.4;
        m_nPrintPosX = 50;
        m_nPrintPosY = 50;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so a caller that changes a Value changes what the
    /// next GetCommandStrings emits; such a value must keep the entry's declared Type or the later
    /// unboxing casts throw InvalidCastException.
    /// </summary>
    public Dictionary<string, IPropertyItem> GetProfileMap() { return m_mapProfile; }

    /// <summary>
    /// Builds the full option string: one " -s \"key=value\"" for each entry of m_mapSettings, then
    /// startCode, then endCode. With the defaults, layer_height 0.1 gives the fragment -s
    /// "layerThickness=100".
    /// </summary>
    public string GetCommandStrings()
    {
        // Must run first: the loop below reads m_mapSettings, which only GenSettingMap fills.
        GenSettingMap();
        // Starting from null is harmless, because string concatenation treats null as empty, so
        // the first += yields just the first option.
        string strCommandStrings = null;

        foreach (var item in m_mapSettings)
        {
            string strItem = string.Format(" -s \"{0}={1}\"", item.Key, item.Value);
            strCommandStrings += strItem;
        }

        // Unboxes as int, so the bed temperature must be stored as an int, as SetBedTemperature
        // and LoadProfile do. With the default of 0 the first script is used; a value such as 60
        // selects the second.
        if ((int)m_mapProfile["print_bed_temperature"].Value < 30)
        {
            // The doubled braces produce a literal {print_time} for the engine to fill in. {0} is
            // the nozzle temperature. Below 30 the bed is not heated: the nozzle is heated and
            // waited on (M104/M109), then the printer homes, resets Z, lifts, primes 10 units of
            // filament and resets E.
            strCommandStrings += string.Format(" -s \"{0}={1}\"", "startCode",
                string.Format(";Print time: {{print_time}}\n"
                + "M104 S{0}\r\n"
                + "M109 S{0}\r\n"
                + "G21\r\n"
                + "G90\r\n"
                + "M82\r\n"
                + "M106 S0\r\n"
                    + "G28 X0 Y0\r\n"
                    + "G28 Z0\r\n"
                    + "G92 Z0\r\n"
                    + "G1 Z15.0 F900\r\n"
                    + "G92 E0\r\n"
                    + "G1 F200 E10\r\n"
                    + "G92 E0\r\n"
                + "M117 Printing",
                m_mapProfile["print_temperature"].Value.ToString(),
                m_mapProfile["print_bed_temperature"].Value.ToString())
            );
        }
        else
        {
            // {1} is the bed temperature: the bed is heated and waited on (M140/M190) before the
            // nozzle.
            strCommandStrings += string.Format(" -s \"{0}={1}\"", "startCode",
                string.Format(";Print time: {{print_time}}\n"
                + "M140 S{1}\r\n"
                + "M190 S{1}\r\n"
                + "M104 S{0}\r\n"
                + "M109 S{0}\r\n"
                + "G21\r\n"
                + "G90\r\n"
                + "M82\r\n"
                + "M106 S0\r\n"
                    + "G28 X0 Y0\r\n"
                    + "G28 Z0\r\n"
                    + "G92 Z0\r\n"
                    + "G1 Z15.0 F900\r\n"
                    + "G92 E0\r\n"
                    + "G1 F200 E10\r\n"
                    + "G92 E0\r\n"
                + "M117 Printing",
                m_mapProfile["print_temperature"].Value.ToString(),
                m_mapProfile["print_bed_temperature"].Value.ToString())
            );
        }

        // The end script turns the bed and nozzle heaters off (S0), switches to relative moves
        // (G91), retracts 1 unit of filament at F300, homes X and Y, disables the motors (M84) and
        // returns to absolute mode (G90).
        strCommandStrings += string.Format(" -s \"{0}={1}\"", "endCode",
                "M140 S0\r\n"
                + "M104 S0\r\n"
                + "G91\r\n"
                + "G1 E-1 F300\r\n"
                + "G28 X0 Y0\r\n"
                + "M84\r\n"
                + "G90\r\n");
        return strCommandStrings;
    }

    /// <summary>
    /// Fractions are truncated toward zero, so 12.7 becomes 12 and emits posx 12000.
    /// </summary>
    public void SetPrintPos(double x, double y) { m_nPrintPosX = (int)x; m_nPrintPosY = (int)y; }

    /// <summary>
    /// Returns the grouped table itself, not a copy.
    /// </summary>
    public IDictionary<int, PropertyItem[]> GetProfile()
    {
        return profiles;
    }

    /// <summary>
    /// Stores a boxed int, matching the entry's declared Type, so the unboxing casts in
    /// GetCommandStrings stay valid.
    /// </summary>
    public void SetPrintTemperature(int nTemperature) { m_mapProfile["print_temperature"].Value = nTemperature; }
    public void SetBedTemperature(int nTemperature) { m_mapProfile["print_bed_temperature"].Value = nTemperature; }


    /// <summary>
    /// Sets both skin counts to the number of layers needed to cover fValue, rounded up. With
    /// layer_height 0.2, a value of 0.8 gives 4 and 0.9 gives 5. A non-positive layer height would
    /// make the division meaningless, so 1 is used instead. layer_height must be stored as a
    /// double, or the cast throws.
    /// </summary>
    void SetSolidLayerThickness(double fValue)
    {
        double fLayerThickness = (double)m_mapProfile["layer_height"].Value;
        if (fLayerThickness <= 0.0f)
        {
            m_mapProfile["upSkin_Count"].Value = m_mapProfile["downSkin_Count"].Value = 1;
        }
        else
        {
            m_mapProfile["upSkin_Count"].Value = m_mapProfile["downSkin_Count"].Value = (int)Math.Ceiling(fValue / fLayerThickness);
        }
    }


    /// <summary>
    /// Builds the name index from every group and then applies working defaults over the table
    /// values. A name repeated across groups would keep only the last entry, because the indexer
    /// overwrites. Each default is boxed as the entry's declared Type, such as 0.1 for a double and
    /// 20 for an int, which the later unboxing casts depend on.
    /// </summary>
    void InitProfile()
    {
        m_mapProfile = new Dictionary<string, IPropertyItem>();
        foreach (var group in profiles)
        {
            foreach (var property in group.Value)
            {
                m_mapProfile[property.Name] = property;
            }
        }
        m_mapProfile["layer_height"].Value = 0.1;
        m_mapProfile["wall_thickness"].Value = 0.8;
        m_mapProfile["retraction_enable"].Value = true;
        m_mapProfile["fill_density"].Value = 20;
        m_mapProfile["print_speed"].Value = 50;
        m_mapProfile["print_temperature"].Value = 180;
        m_mapProfile["print_bed_temperature"].Value = 0;
        m_mapProfile["support"].Value = SupportMode.Everywhere;
        m_mapProfile["platform_adhesion"].Value = PlatformAdhesion.Raft;


        m_mapProfile["filament_diameter"].Value = 1.75;
        m_mapProfile["filament_flow"].Value = 100;
        m_mapProfile["retraction_speed"].Value = 40;
        m_mapProfile["retraction_amount"].Value = 4.5;
        m_mapProfile["retraction_dual_amount"].Value = 16.5;
        m_mapProfile["retraction_min_travel"].Value = 1.5;
        m_mapProfile["retraction_combing"].Value = "All";
        m_mapProfile["retraction_minimal_extrusion"].Value = 0.02;
        m_mapProfile["retraction_hop"].Value = 0.0;
        m_mapProfile["bottom_thickness"].Value = 0.3;
        // Percentage applied to the edge width for the first layer; 100.0 keeps the first-layer
        // width equal to the normal width, 400 with a 0.4 nozzle.
        m_mapProfile["layer0_width_factor"].Value = 100.0;
        m_mapProfile["travel_speed"].Value = 150;
        m_mapProfile["bottom_layer_speed"].Value = 20;
        m_mapProfile["infill_speed"].Value = 0;
        m_mapProfile["solidarea_speed"].Value = 0;
        m_mapProfile["inset0_speed"].Value = 0;
        m_mapProfile["insetx_speed"].Value = 0;
        m_mapProfile["cool_min_layer_time"].Value = 5;
        m_mapProfile["fan_enabled"].Value = true;
        m_mapProfile["skirt_line_count"].Value = 1;
        m_mapProfile["skirt_gap"].Value = 3.0;
        m_mapProfile["skirt_minimal_length"].Value = 150.0;

        m_mapProfile["fan_full_height"].Value = 0.5;
        m_mapProfile["fan_speed"].Value = 100;
        m_mapProfile["fan_speed_max"].Value = 100;
        m_mapProfile["cool_min_feedrate"].Value = 10;
        m_mapProfile["cool_head_lift"].Value = false;
        m_mapProfile["upSkin_Count"].Value = 6;
        m_mapProfile["downSkin_Count"].Value = 6;
        m_mapProfile["fill_overlap"].Value = 15;
        m_mapProfile["perimeter_before_infill"].Value = false;
        m_mapProfile["support_type"].Value = "Lines";
        m_mapProfile["support_angle"].Value = 60;
        m_mapProfile["support_fill_rate"].Value = 15;
        m_mapProfile["support_xy_distance"].Value = 0.7;
        m_mapProfile["support_z_distance"].Value = 0.15;
        m_mapProfile["brim_line_count"].Value = 20;
        m_mapProfile["raft_margin"].Value = 5.0;
        m_mapProfile["raft_line_spacing"].Value = 3.0;
        m_mapProfile["raft_base_thickness"].Value = 0.3;
        m_mapProfile["raft_base_linewidth"].Value = 1.0;
        m_mapProfile["raft_interface_thickness"].Value = 0.27;
        m_mapProfile["raft_interface_linewidth"].Value = 0.4;
        m_mapProfile["raft_airgap_all"].Value = 0.1;
        m_mapProfile["raft_airgap"].Value = 0.22;
        m_mapProfile["raft_surface_layers"].Value = 2;
        m_mapProfile["raft_surface_thickness"].Value = 0.27;
        m_mapProfile["raft_surface_linewidth"].Value = 0.4;
    }

    /// <summary>
    /// Overwrites settings with the values for one mode from the XML text asset at Resources path
    /// Configure/slice. Each SliceParam element names a setting in its Name attribute and holds one
    /// child element per mode, named like the SliceMode value. An unknown name throws
    /// KeyNotFoundException, and a missing Name attribute or mode child throws
    /// NullReferenceException. It returns true whenever it completes without throwing.
    /// </summary>
    public bool LoadProfile(SliceMode modeID)
    {

        XDocument document = XDocument.Parse(Resources.Load<TextAsset>("Configure/slice").text);
        var sliceMode = modeID.ToString();
        foreach (XElement el in document.Root.Elements("SliceParam"))
        {
            string param = el.Attribute("Name").Value;
            // Trimmed so that whitespace and line breaks around the element text do not reach the
            // parsers below.
            string value = el.Element(sliceMode).Value.Trim();
            IPropertyItem obj = m_mapProfile[param];
            if (obj.Type.IsEnum)
            {
                // Enum.Parse matches member names case-sensitively and also accepts numeric
                // strings.
                obj.Value = Enum.Parse(obj.Type, value);
            }
            else
            {
                // Invariant culture makes decimals parse with a dot on any machine locale, so
                // "0.2" becomes the double 0.2. The result is boxed as the declared Type, keeping
                // later unboxing casts valid, and bool entries accept True or False.
                obj.Value = Convert.ChangeType(value, obj.Type, CultureInfo.InvariantCulture);
            }

            Debug.Log("PROP: " + param + "=" + value + ", " + obj.Value + " (" + obj.Type.Name + ")");
        }

        return true;
    }

    /// <summary>
    /// Converts the named settings into the engine's integer options. Lengths are multiplied by
    /// 1000 and truncated, so 0.3 becomes 300. Speeds, counts and percentages pass through, and
    /// flags become 1 or 0. The order matters where later keys read earlier ones: printSpeed feeds
    /// the fallback speeds, layerThickness and initialLayerThickness feed fanFullOnLayerNr, and
    /// extrusionWidth feeds the full-density case.
    /// </summary>
    private void GenSettingMap()
    {
        m_mapSettings.Clear();
        m_mapSettings["layerThickness"] = (int)((double)m_mapProfile["layer_height"].Value * 1000.0);
        // A non-positive layer thickness is replaced by 1000 in the emitted options, before
        // fanFullOnLayerNr below divides by it.
        if (m_mapSettings["layerThickness"] <= 0) m_mapSettings["layerThickness"] = 1000;
        // Falls back to the raw layer height, not the substituted 1000. With bottom_thickness 0
        // and layer_height 0.1 this gives 100; with the default 0.3 it gives 300.
        m_mapSettings["initialLayerThickness"] = (double)m_mapProfile["bottom_thickness"].Value > 0.0 ? (int)((double)m_mapProfile["bottom_thickness"].Value * 1000.0) : (int)((double)m_mapProfile["layer_height"].Value * 1000.0);
        m_mapSettings["filamentDiameter"] = (int)((double)m_mapProfile["filament_diameter"].Value * 1000.0);
        m_mapSettings["filamentFlow"] = (int)m_mapProfile["filament_flow"].Value;
        m_mapSettings["extrusionWidth"] = (int)(CalProfileEdgeWidth() * 1000.0);

        m_mapSettings["layer0extrusionWidth"] = (int)(CalProfileEdgeWidth() * (double)m_mapProfile["layer0_width_factor"].Value / 100.0 * 1000.0);  //默认第一层线宽，控制默认涂胶机涂胶宽度
        // Number of wall lines from CalProfileLineCount; the default wall thickness of 0.8 gives
        // 2.
        m_mapSettings["insetCount"] = CalProfileLineCount();
        m_mapSettings["downSkinCount"] = (int)m_mapProfile["downSkin_Count"].Value;
        m_mapSettings["upSkinCount"] = (int)m_mapProfile["upSkin_Count"].Value;
        m_mapSettings["infillOverlap"] = (int)m_mapProfile["fill_overlap"].Value; //内填充重叠
        m_mapSettings["perimeterBeforeInfill"] = ((bool)m_mapProfile["perimeter_before_infill"].Value) ? 1 : 0;
        m_mapSettings["initialSpeedupLayers"] = 4; //前N层加速度
        m_mapSettings["initialLayerSpeed"] = (int)m_mapProfile["bottom_layer_speed"].Value;
        m_mapSettings["printSpeed"] = (int)m_mapProfile["print_speed"].Value;
        m_mapSettings["infillSpeed"] = (int)m_mapProfile["infill_speed"].Value > 0 ? (int)m_mapProfile["infill_speed"].Value : m_mapSettings["printSpeed"];//0时默认是打印速度
        // The same zero fallback applies to the inset and skin speeds, so the default zeros make
        // all four speeds equal printSpeed, 50.
        m_mapSettings["inset0Speed"] = (int)m_mapProfile["inset0_speed"].Value > 0 ? (int)m_mapProfile["inset0_speed"].Value : m_mapSettings["printSpeed"];
        m_mapSettings["insetXSpeed"] = (int)m_mapProfile["insetx_speed"].Value > 0 ? (int)m_mapProfile["insetx_speed"].Value : m_mapSettings["printSpeed"];
        m_mapSettings["skinSpeed"] = (int)m_mapProfile["solidarea_speed"].Value > 0 ? (int)m_mapProfile["solidarea_speed"].Value : m_mapSettings["printSpeed"];
        m_mapSettings["moveSpeed"] = (int)m_mapProfile["travel_speed"].Value;
        // A disabled fan forces both fan limits to 0, whatever fan_speed and fan_speed_max hold.
        m_mapSettings["fanSpeedMin"] = (bool)m_mapProfile["fan_enabled"].Value ? (int)m_mapProfile["fan_speed"].Value : 0;
        m_mapSettings["fanSpeedMax"] = (bool)m_mapProfile["fan_enabled"].Value ? (int)m_mapProfile["fan_speed_max"].Value : 0;

        // Support mode None gives -1 regardless of support_angle; any other mode passes the angle,
        // 60 by default.
        m_mapSettings["supportAngle"] = (SupportMode)m_mapProfile["support"].Value == SupportMode.None ? -1 : (int)m_mapProfile["support_angle"].Value; //生成悬挂点的极限角度
        m_mapSettings["supportEverywhere"] = (SupportMode)m_mapProfile["support"].Value == SupportMode.Everywhere ? 1 : 0; //支撑区域打开true 关闭 false
        // Line spacing grows as the fill rate falls. With a 0.4 edge width and the default rate
        // 15, 100 × 0.4 × 1000 / 15 = 2666.67 truncates to 2666. A rate of 0 or less gives -1 and
        // avoids dividing by zero.
        m_mapSettings["supportLineDistance"] = (int)m_mapProfile["support_fill_rate"].Value > 0 ? (int)(100.0 * CalProfileEdgeWidth() * 1000.0 / (int)m_mapProfile["support_fill_rate"].Value) : -1;
        m_mapSettings["supportXYDistance"] = (int)((double)m_mapProfile["support_xy_distance"].Value * 1000.0);
        m_mapSettings["supportZDistance"] = (int)((double)m_mapProfile["support_z_distance"].Value * 1000.0);
        m_mapSettings["supportExtruder"] = -1; //打印支柱的热头，-1表示可以打印，0位选择第一个头，1位选择第二个头

        // Disabling retraction sends -1 instead of the amount; enabled with 4.5 it sends 4500.
        m_mapSettings["retractionAmount"] = (bool)m_mapProfile["retraction_enable"].Value ? (int)((double)m_mapProfile["retraction_amount"].Value * 1000.0) : -1;

        m_mapSettings["retractionSpeed"] = (int)m_mapProfile["retraction_speed"].Value;
        m_mapSettings["retractionMinimalDistance"] = (int)((double)m_mapProfile["retraction_min_travel"].Value * 1000.0); //回抽最小移动距离
        m_mapSettings["retractionAmountExtruderSwitch"] = (int)((double)m_mapProfile["retraction_dual_amount"].Value * 1000.0);
        m_mapSettings["retractionZHop"] = (int)((double)m_mapProfile["retraction_hop"].Value * 1000.0); //回抽层高跳跃
        m_mapSettings["minimalExtrusionBeforeRetraction"] = (int)((double)m_mapProfile["retraction_minimal_extrusion"].Value * 1000.0);

        m_mapSettings["minimalLayerTime"] = (int)m_mapProfile["cool_min_layer_time"].Value;//冷却时特别关照的每层最小打印时间
        m_mapSettings["minimalFeedrate"] = (int)m_mapProfile["cool_min_feedrate"].Value;//冷却时特别关照的打印速度每层最小打印时间
        m_mapSettings["coolHeadLift"] = (bool)m_mapProfile["cool_head_lift"].Value ? 1 : 0;//冷却时是否抬起
        int fullOnHeight = (int)((double)m_mapProfile["fan_full_height"].Value * 1000.0);
        // Converts the full-fan height into a layer number after the first layer, rounding up.
        // With the defaults (fan_full_height 0.5, initial 300, layer 100), (500 - 300 - 1) / 100 +
        // 1 = 1 + 1 = 2. For a height of 0, integer division truncates toward zero, giving -3 + 1
        // = -2, which Math.Max raises to 0.
        m_mapSettings["fanFullOnLayerNr"] = Math.Max((fullOnHeight - m_mapSettings["initialLayerThickness"] - 1) / m_mapSettings["layerThickness"] + 1, 0);
        string combing = m_mapProfile["retraction_combing"].Value.ToString();
        // The comparisons are exact and case-sensitive: "All" gives 1, "No Skin" gives 2, and any
        // other text gives 0.
        m_mapSettings["enableCombing"] = combing == "All" ? 1 : (combing == "No Skin" ? 2 : 0); ///拖拽移动是否避开打印物体

        // Sets the key only for "Lines"; any other support_type leaves supportType out of the
        // options entirely, because the map was cleared at the start.
        if (m_mapProfile["support_type"].Value.ToString() == "Lines") { m_mapSettings["supportType"] = 1; }

        // fill_density is a percentage. 0 gives -1, 100 sets spacing to the extrusion width and
        // raises both skin counts to 10000, overriding the values set above. Any other value uses
        // the same inverse formula as supports: the default 20 gives 40000 / 20 = 2000.
        int nFill = (int)m_mapProfile["fill_density"].Value;
        if (nFill == 0)
        {
            m_mapSettings["sparseInfillLineDistance"] = -1;
        }
        else if (nFill == 100)
        {
            m_mapSettings["sparseInfillLineDistance"] = m_mapSettings["extrusionWidth"];
            m_mapSettings["downSkinCount"] = 10000;
            m_mapSettings["upSkinCount"] = 10000;
        }
        else
        {
            m_mapSettings["sparseInfillLineDistance"] = (int)(100.0 * CalProfileEdgeWidth() * 1000.0 / nFill);
        }
        // Brim reuses the skirt options with no gap and brim_line_count lines, 20 by default. Raft
        // turns the skirt off and adds the raft keys. Any other mode emits a normal skirt from the
        // skirt settings.
        PlatformAdhesion platformAdhesion = (PlatformAdhesion)m_mapProfile["platform_adhesion"].Value;
        if (platformAdhesion == PlatformAdhesion.Brim)
        {
            m_mapSettings["skirtDistance"] = 0;
            m_mapSettings["skirtLineCount"] = (int)m_mapProfile["brim_line_count"].Value;
        }
        else if (platformAdhesion == PlatformAdhesion.Raft)
        {
            m_mapSettings["skirtDistance"] = 0;
            m_mapSettings["skirtLineCount"] = 0;
            m_mapSettings["raftMargin"] = (int)((double)m_mapProfile["raft_margin"].Value * 1000.0);
            m_mapSettings["raftLineSpacing"] = (int)((double)m_mapProfile["raft_line_spacing"].Value * 1000.0);
            m_mapSettings["raftBaseThickness"] = (int)((double)m_mapProfile["raft_base_thickness"].Value * 1000.0);
            m_mapSettings["raftBaseLinewidth"] = (int)((double)m_mapProfile["raft_base_linewidth"].Value * 1000.0);
            m_mapSettings["raftInterfaceThickness"] = (int)((double)m_mapProfile["raft_interface_thickness"].Value * 1000.0);
            m_mapSettings["raftInterfaceLinewidth"] = (int)((double)m_mapProfile["raft_interface_linewidth"].Value * 1000.0);
            // Interface spacing is twice the interface line width: 0.4 gives 800. Surface spacing,
            // two lines below, equals the surface width instead.
            m_mapSettings["raftInterfaceLineSpacing"] = (int)((double)m_mapProfile["raft_interface_linewidth"].Value * 1000.0 * 2.0);
            // The first-layer air gap adds both gaps: the defaults 0.22 and 0.1 give 220 + 100 =
            // 320.
            m_mapSettings["raftAirGapLayer0"] = (int)((double)m_mapProfile["raft_airgap"].Value * 1000.0 + (double)m_mapProfile["raft_airgap_all"].Value * 1000.0);
            m_mapSettings["raftAirGap"] = (int)((double)m_mapProfile["raft_airgap_all"].Value * 1000.0);
            m_mapSettings["raftBaseSpeed"] = (int)m_mapProfile["bottom_layer_speed"].Value;
            m_mapSettings["raftFanSpeed"] = 0;
            m_mapSettings["raftSurfaceThickness"] = (int)((double)m_mapProfile["raft_surface_thickness"].Value * 1000.0);
            m_mapSettings["raftSurfaceLinewidth"] = (int)((double)m_mapProfile["raft_surface_linewidth"].Value * 1000.0);
            m_mapSettings["raftSurfaceLineSpacing"] = (int)((double)m_mapProfile["raft_surface_linewidth"].Value * 1000.0);
            m_mapSettings["raftSurfaceLayers"] = (int)m_mapProfile["raft_surface_layers"].Value;
            m_mapSettings["raftSurfaceSpeed"] = (int)m_mapProfile["bottom_layer_speed"].Value;
        }
        else
        {
            m_mapSettings["skirtDistance"] = (int)((double)m_mapProfile["skirt_gap"].Value * 1000.0);
            m_mapSettings["skirtLineCount"] = (int)m_mapProfile["skirt_line_count"].Value;
            m_mapSettings["skirtMinLength"] = (int)((double)m_mapProfile["skirt_minimal_length"].Value * 1000.0);
        }

        // Multiplied as int, so the default position of 50 emits 50000.
        m_mapSettings["posx"] = m_nPrintPosX * 1000;
        m_mapSettings["posy"] = m_nPrintPosY * 1000;

        m_mapSettings["fixHorrible"] = 1;
    }

    /// <summary>
    /// Currently just the nozzle size, so every width-derived value scales with m_fNozzle_Size.
    /// </summary>
    private double CalProfileEdgeWidth()
    {
        return m_fNozzle_Size;
    }

    /// <summary>
    /// Counts whole nozzle widths in the wall thickness, truncated. Below 0.01 it returns 0, and
    /// from 0.01 up to one nozzle width it returns 1, so a thin wall still gets a line. With a 0.4
    /// nozzle, 0.3 gives 1, 0.8 gives 2 and 1.0 gives 2.
    /// </summary>
    private int CalProfileLineCount()
    {
        double fWidth = (double)m_mapProfile["wall_thickness"].Value;
        if (fWidth < 0.01) return 0;
        if (fWidth < m_fNozzle_Size) return 1;
        return (int)(fWidth / m_fNozzle_Size);
    }
}
