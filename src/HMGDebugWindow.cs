/*
 * Holds the pulse bolt tuning values and the window that edits them. PulseBoltLook groups its
 * fields into four sections, which match the four tabs and the indices used by ResetSection.
 * HMGDebugWindow is created once, on the first Register call, and keeps every registered gun
 * pointed at one cloned look. Update handles the F8 and F9 keys and drops guns that have been
 * destroyed. OnGUI opens a GUILayout window whose Draw callback writes slider and hex edits
 * straight into that look's fields, and the buttons call ResetSection or ToCode.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// In-game window for tuning the look of the pulse bolts. All registered guns share one
// PulseBoltLook, so changes apply live; "Copy values" puts the current values on the
// clipboard as field declarations to paste back in as the new defaults.

[System.Serializable]
public class PulseBoltLook
{
    /// <summary>
    /// Section 0, the Streak tab. Colour alpha is not editable anywhere, and C always exports it as
    /// 1f.
    /// </summary>
    public Color BoltColor = new Color(0.68f, 0.95f, 0.45f, 1f);
    public Color BoltCoreColor = new Color(0.55f, 1f, 0.85f, 1f);
    public Color BoltTailColor = new Color(0.6f, 0.85f, 0.8f, 1f);
    public float BoltLengthScale = 1f;
    public float BoltWidthScale = 1f;
    public bool BoltLens = true;
    public float LensSize = 2.2f;
    public float LensStrength = 0.32f;

    /// <summary>
    /// Section 1, the Trail tab.
    /// </summary>
    public Color TrailColorA = new Color(1f, 1f, 0.442f, 1f);
    public Color TrailColorB = new Color(0.309f, 1f, 0.817f, 1f);
    public Color TrailFadeColor = new Color(0.314f, 0.314f, 0.314f, 1f);
    public float TrailFadePoint = 0.333f;
    public float TrailOpacity = 1f;
    public float TrailLifetime = 0.9f;
    public float TrailWidthScale = 1f;
    public bool TrailAdditive = false;

    /// <summary>
    /// Section 2, the Glow tab.
    /// </summary>
    public Color GlowColorA = new Color(0.518f, 0.517f, 1f, 1f);
    public Color GlowColorB = new Color(1f, 1f, 0.539f, 1f);
    public float GlowStrength = 1f;
    public float GlowSize = 1f;

    /// <summary>
    /// Section 3, the Sparks tab. ResetSection's default branch also resets these fields for any
    /// index other than 0 to 2.
    /// </summary>
    public Color SparkColorA = new Color(1f, 0.92f, 0.55f, 1f);
    public Color SparkColorB = new Color(1f, 1f, 0.4f, 1f);
    public Color SparkColorC = new Color(0.473f, 0.797f, 0.8f, 1f);
    public Color SparkColorD = new Color(0.8f, 0.8f, 0.78f, 1f);
    public float SparkDensity = 0.6f;
    public float SparkSize = 1f;

    /// <summary>
    /// MemberwiseClone is shallow, but every field is a value type (Color, float or bool), so the
    /// copy shares nothing with the original.
    /// </summary>
    public PulseBoltLook Clone()
    {
        return (PulseBoltLook)MemberwiseClone();
    }

    // Resetting a section just takes the baked-in defaults for those members.
    public void ResetSection(int section)
    {
        // A fresh instance carries the field initializers, so the declarations above are the
        // single source of the defaults.
        PulseBoltLook defaults = new PulseBoltLook();
        switch (section)
        {
            case 0:
                BoltColor = defaults.BoltColor;
                BoltCoreColor = defaults.BoltCoreColor;
                BoltTailColor = defaults.BoltTailColor;
                BoltLengthScale = defaults.BoltLengthScale;
                BoltWidthScale = defaults.BoltWidthScale;
                BoltLens = defaults.BoltLens;
                LensSize = defaults.LensSize;
                LensStrength = defaults.LensStrength;
                break;
            case 1:
                TrailColorA = defaults.TrailColorA;
                TrailColorB = defaults.TrailColorB;
                TrailFadeColor = defaults.TrailFadeColor;
                TrailFadePoint = defaults.TrailFadePoint;
                TrailOpacity = defaults.TrailOpacity;
                TrailLifetime = defaults.TrailLifetime;
                TrailWidthScale = defaults.TrailWidthScale;
                TrailAdditive = defaults.TrailAdditive;
                break;
            case 2:
                GlowColorA = defaults.GlowColorA;
                GlowColorB = defaults.GlowColorB;
                GlowStrength = defaults.GlowStrength;
                GlowSize = defaults.GlowSize;
                break;
            // This branch resets the sparks for section 3 and also for any out-of-range index,
            // such as -1 or 4.
            default:
                SparkColorA = defaults.SparkColorA;
                SparkColorB = defaults.SparkColorB;
                SparkColorC = defaults.SparkColorC;
                SparkColorD = defaults.SparkColorD;
                SparkDensity = defaults.SparkDensity;
                SparkSize = defaults.SparkSize;
                break;
        }
    }

    // The current values as field declarations, ready to paste over the fields above.
    public string ToCode()
    {
        // The lines follow the same names and order as the declarations, so the output can replace
        // them one for one.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("    public Color BoltColor = " + C(BoltColor) + ";");
        sb.AppendLine("    public Color BoltCoreColor = " + C(BoltCoreColor) + ";");
        sb.AppendLine("    public Color BoltTailColor = " + C(BoltTailColor) + ";");
        sb.AppendLine("    public float BoltLengthScale = " + F(BoltLengthScale) + ";");
        sb.AppendLine("    public float BoltWidthScale = " + F(BoltWidthScale) + ";");
        sb.AppendLine("    public bool BoltLens = " + (BoltLens ? "true" : "false") + ";");
        sb.AppendLine("    public float LensSize = " + F(LensSize) + ";");
        sb.AppendLine("    public float LensStrength = " + F(LensStrength) + ";");
        sb.AppendLine("    public Color TrailColorA = " + C(TrailColorA) + ";");
        sb.AppendLine("    public Color TrailColorB = " + C(TrailColorB) + ";");
        sb.AppendLine("    public Color TrailFadeColor = " + C(TrailFadeColor) + ";");
        sb.AppendLine("    public float TrailFadePoint = " + F(TrailFadePoint) + ";");
        sb.AppendLine("    public float TrailOpacity = " + F(TrailOpacity) + ";");
        sb.AppendLine("    public float TrailLifetime = " + F(TrailLifetime) + ";");
        sb.AppendLine("    public float TrailWidthScale = " + F(TrailWidthScale) + ";");
        sb.AppendLine("    public bool TrailAdditive = " + (TrailAdditive ? "true" : "false") + ";");
        sb.AppendLine("    public Color GlowColorA = " + C(GlowColorA) + ";");
        sb.AppendLine("    public Color GlowColorB = " + C(GlowColorB) + ";");
        sb.AppendLine("    public float GlowStrength = " + F(GlowStrength) + ";");
        sb.AppendLine("    public float GlowSize = " + F(GlowSize) + ";");
        sb.AppendLine("    public Color SparkColorA = " + C(SparkColorA) + ";");
        sb.AppendLine("    public Color SparkColorB = " + C(SparkColorB) + ";");
        sb.AppendLine("    public Color SparkColorC = " + C(SparkColorC) + ";");
        sb.AppendLine("    public Color SparkColorD = " + C(SparkColorD) + ";");
        sb.AppendLine("    public float SparkDensity = " + F(SparkDensity) + ";");
        sb.AppendLine("    public float SparkSize = " + F(SparkSize) + ";");
        return sb.ToString();
    }

    private static string F(float v)
    {
        // The invariant culture keeps the decimal point as '.' in every locale. The format rounds
        // to three decimals and drops trailing zeros, so 0.3333 becomes "0.333f" and 1 becomes
        // "1f"; exported values can therefore differ slightly from the live ones.
        return v.ToString("0.###", CultureInfo.InvariantCulture) + "f";
    }

    private static string C(Color c)
    {
        // Alpha is always written as 1f, whatever the colour holds.
        return "new Color(" + F(c.r) + ", " + F(c.g) + ", " + F(c.b) + ", 1f)";
    }
}

public class HMGDebugWindow : MonoBehaviour
{
    /// <summary>
    /// This instance is created lazily by Register, and DontDestroyOnLoad keeps it alive across
    /// scene loads.
    /// </summary>
    private static HMGDebugWindow s_inst;

    /// <summary>
    /// This list can hold destroyed guns until the next Update prunes them, which is why CopyValues
    /// still null-checks each entry.
    /// </summary>
    private readonly List<GunshipMainGunFire> m_guns = new List<GunshipMainGunFire>();
    private PulseBoltLook m_look;
    /// <summary>
    /// Keyed by ColorBlock label, it holds hex text the user has typed but that has not been
    /// re-synced from the colour. It is cleared on a tab switch and on a reset, so labels only need
    /// to be unique within a tab.
    /// </summary>
    private readonly Dictionary<string, string> m_hex = new Dictionary<string, string>();

    private bool m_show = true;
    private bool m_mouse;
    /// <summary>
    /// The height is set back to 10 before every GUILayout.Window call, so the window shrinks or
    /// grows to fit the current tab.
    /// </summary>
    private Rect m_rect = new Rect(20f, 20f, 430f, 10f);
    private int m_tab;
    private Vector2 m_scroll;
    private string m_status = "";

    private static readonly string[] s_tabs = new string[] { "Streak", "Trail", "Glow", "Sparks" };
    /// <summary>
    /// Estimated row counts per tab, indexed like s_tabs. The count times RowH gives the scroll
    /// view's content height, for example Glow: 13 × 24 = 312 pixels.
    /// </summary>
    private static readonly int[] s_tabRows = new int[] { 20, 20, 13, 20 };
    private const float RowH = 24f;

    public static void Register(GunshipMainGunFire gun)
    {
        if (s_inst == null)
        {
            GameObject go = new GameObject("HMG_DebugWindow");
            Object.DontDestroyOnLoad(go);
            s_inst = go.AddComponent<HMGDebugWindow>();
        }
        if (s_inst.m_look == null)
        {
            // Only the first registration takes a look: that gun's own look, or the defaults,
            // cloned. Any Look that later guns bring is replaced by the shared one.
            s_inst.m_look = (gun.Look == null ? new PulseBoltLook() : gun.Look).Clone();
        }
        gun.Look = s_inst.m_look; // every gun edits the same look
        s_inst.m_guns.Add(gun);
        // Registering a gun reopens the window even if F8 had hidden it.
        s_inst.m_show = true;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F8))
        {
            m_show = !m_show;
        }
        if (Input.GetKeyDown(KeyCode.F9))
        {
            m_mouse = !m_mouse;
        }
        if (m_show && m_mouse)
        {
            // The game sets its own lock states; counteract them only while showing
            // with the toggle on, so the window is usable and nothing is stuck after.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        // Unity's overloaded null check catches destroyed guns. With none left the window hides,
        // and only a new Register shows it again.
        m_guns.RemoveAll(g => g == null);
        if (m_guns.Count == 0)
        {
            m_show = false;
        }
    }

    private void OnGUI()
    {
        // m_look stays null until the first Register call.
        if (!m_show || m_guns.Count == 0 || m_look == null)
        {
            return;
        }
        m_rect.height = 10f;
        // 84201 is the fixed window id, and Draw is the callback that lays out the contents.
        m_rect = GUILayout.Window(84201, m_rect, Draw, "Pulse bolt look  [F8 hide/show, F9 free mouse: " + (m_mouse ? "ON" : "OFF") + "]");
    }

    private void Draw(int id)
    {
        PulseBoltLook l = m_look;

        // Changing tabs resets the scroll position and discards any half-typed hex text.
        int t = GUILayout.Toolbar(m_tab, s_tabs);
        if (t != m_tab)
        {
            m_tab = t;
            m_scroll = Vector2.zero;
            m_hex.Clear();
        }

        float contentH = s_tabRows[m_tab] * RowH;
        // The scroll view shows the content height, capped by the screen space left and never less
        // than 160. For example, Streak content is 480, and a 1080 screen with the window at y 20
        // gives a cap of 1080 − 20 − 190 = 870, so all 480 pixels are shown.
        float maxH = Mathf.Max(160f, Screen.height - m_rect.y - 190f);
        m_scroll = GUILayout.BeginScrollView(m_scroll, GUILayout.Height(Mathf.Min(contentH, maxH)));
        switch (m_tab)
        {
            case 0:
                ColorBlock("Head glow (outer)", ref l.BoltColor);
                ColorBlock("Head core", ref l.BoltCoreColor);
                ColorBlock("Tail (what the streak fades into)", ref l.BoltTailColor);
                l.BoltLengthScale = Slider("Length x", l.BoltLengthScale, 0.1f, 3f, "0.00");
                l.BoltWidthScale = Slider("Width x", l.BoltWidthScale, 0.1f, 3f, "0.00");
                l.BoltLens = GUILayout.Toggle(l.BoltLens, " Light-bending lens around the head");
                l.LensSize = Slider("Lens size x", l.LensSize, 0.2f, 6f, "0.00");
                l.LensStrength = Slider("Lens bend", l.LensStrength, 0f, 0.6f, "0.00");
                GUILayout.Label("Length/width multiply each gun's own size (HMG and LMG differ).");
                break;
            case 1:
                ColorBlock("Trail colour A (random mix of A/B per bolt)", ref l.TrailColorA);
                ColorBlock("Trail colour B", ref l.TrailColorB);
                ColorBlock("Trail fades to (this is the grey)", ref l.TrailFadeColor);
                l.TrailFadePoint = Slider("Fade point", l.TrailFadePoint, 0.01f, 1f, "0.00");
                l.TrailOpacity = Slider("Opacity x", l.TrailOpacity, 0f, 1.5f, "0.00");
                l.TrailLifetime = Slider("Lifetime (s)", l.TrailLifetime, 0.05f, 3f, "0.00");
                l.TrailWidthScale = Slider("Width x", l.TrailWidthScale, 0f, 8f, "0.0");
                l.TrailAdditive = GUILayout.Toggle(l.TrailAdditive, " Additive (glows in its colour instead of smoke)");
                GUILayout.Label("Fade point: 0 = greys out at once, 1 = only at the very end.");
                break;
            case 2:
                ColorBlock("Glow colour A (random mix of A/B)", ref l.GlowColorA);
                ColorBlock("Glow colour B", ref l.GlowColorB);
                l.GlowStrength = Slider("Strength x", l.GlowStrength, 0f, 20f, "0.0");
                l.GlowSize = Slider("Size x", l.GlowSize, 0.05f, 2f, "0.00");
                GUILayout.Label("At strength 1 the halo is barely visible (as in GMod): raise it to see colour changes.");
                break;
            default:
                ColorBlock("Spark colour A", ref l.SparkColorA);
                ColorBlock("Spark colour B", ref l.SparkColorB);
                ColorBlock("Spark colour C", ref l.SparkColorC);
                ColorBlock("Spark colour D", ref l.SparkColorD);
                l.SparkDensity = Slider("Density", l.SparkDensity, 0f, 3f, "0.00");
                l.SparkSize = Slider("Size x", l.SparkSize, 0.1f, 4f, "0.00");
                break;
        }
        GUILayout.EndScrollView();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Copy values"))
        {
            CopyValues();
        }
        if (GUILayout.Button("Reset this tab"))
        {
            // m_tab doubles as the section index, so this resets only the visible tab's fields.
            l.ResetSection(m_tab);
            m_hex.Clear();
            m_status = s_tabs[m_tab] + " reset to the baked-in values.";
        }
        if (GUILayout.Button("Reset all"))
        {
            // Indices 0 to 3 cover all four sections.
            for (int i = 0; i < s_tabs.Length; i++)
            {
                l.ResetSection(i);
            }
            m_hex.Clear();
            m_status = "Everything reset to the baked-in values.";
        }
        GUILayout.EndHorizontal();
        // The status message stays until the next button press replaces it.
        GUILayout.Label(m_status.Length > 0 ? m_status : "Updates live, even bolts in flight. F9 if the mouse will not click.");

        // Called last, so the controls above get their events first; with no rectangle passed, the
        // whole window can be dragged.
        GUI.DragWindow();
    }

    // A header row (name + #hex entry) and an R/G/B slider row per channel.
    private void ColorBlock(string label, ref Color c)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label);
        GUILayout.FlexibleSpace();
        // The hex text is rebuilt from the colour every frame, but cached text in m_hex takes
        // priority while it is present.
        string hex = "#" + ColorUtility.ToHtmlStringRGB(c);
        string cur;
        if (!m_hex.TryGetValue(label, out cur))
        {
            cur = hex;
        }
        // A limit of 7 characters fits "#RRGGBB".
        string next = GUILayout.TextField(cur, 7, GUILayout.Width(72f));
        GUILayout.EndHorizontal();

        if (next != cur)
        {
            m_hex[label] = next;
            // A missing '#' is added, so typing "ff8800" applies the colour. An incomplete entry
            // such as "#ff88" stays cached and leaves the colour unchanged. Alpha is never
            // touched.
            string h = next.StartsWith("#") ? next : "#" + next;
            Color parsed;
            if (h.Length == 7 && ColorUtility.TryParseHtmlString(h, out parsed))
            {
                c.r = parsed.r;
                c.g = parsed.g;
                c.b = parsed.b;
            }
        }

        float r = Row("R", c.r);
        float g = Row("G", c.g);
        float b = Row("B", c.b);
        // These are exact float comparisons, so sliders that did not move keep the typed text. Any
        // slider change clears the cache so the box shows the new value.
        if (r != c.r || g != c.g || b != c.b)
        {
            c.r = r;
            c.g = g;
            c.b = b;
            m_hex.Remove(label); // re-sync the box once when the sliders move
        }
    }

    /// <summary>
    /// One 0 to 1 channel slider with a two-decimal readout.
    /// </summary>
    private float Row(string name, float v)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(name, GUILayout.Width(16f));
        float nv = GUILayout.HorizontalSlider(v, 0f, 1f);
        GUILayout.Label(nv.ToString("0.00"), GUILayout.Width(36f));
        GUILayout.EndHorizontal();
        return nv;
    }

    /// <summary>
    /// A labelled slider over min to max, with the value shown in the given format.
    /// </summary>
    private float Slider(string name, float v, float min, float max, string fmt)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(name, GUILayout.Width(90f));
        float nv = GUILayout.HorizontalSlider(v, min, max);
        GUILayout.Label(nv.ToString(fmt), GUILayout.Width(36f));
        GUILayout.EndHorizontal();
        return nv;
    }

    // The look's field lines plus the resulting bolt size of each gun prefab.
    private void CopyValues()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("// PulseBoltLook (GunshipMainGunFire.cs)");
        sb.Append(m_look.ToCode());
        sb.AppendLine("// Resulting bolt size per gun");
        // Names are compared after "(Clone)" is stripped and whitespace trimmed, so "Gun(Clone)"
        // and "Gun" produce one line.
        List<string> done = new List<string>();
        for (int i = 0; i < m_guns.Count; i++)
        {
            GunshipMainGunFire gun = m_guns[i];
            if (gun == null)
            {
                continue;
            }
            string name = gun.gameObject.name.Replace("(Clone)", "").Trim();
            if (done.Contains(name))
            {
                continue; // each prefab shows once
            }
            done.Add(name);
            // Each size is the gun's own value times the shared scale. For example, BoltLength 2
            // with BoltLengthScale 1.5 prints "3".
            sb.AppendLine("// " + name + ": BoltLength " + (gun.BoltLength * m_look.BoltLengthScale).ToString("0.###", CultureInfo.InvariantCulture) + ", BoltWidth " + (gun.BoltWidth * m_look.BoltWidthScale).ToString("0.###", CultureInfo.InvariantCulture));
        }
        string text = sb.ToString();
        // systemCopyBuffer writes the text to the OS clipboard.
        GUIUtility.systemCopyBuffer = text;
        Debug.Log("[HMG debug]\n" + text);
        m_status = "Copied to the clipboard (also written to the log).";
    }
}
