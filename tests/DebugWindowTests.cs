/*
 * Checks a bolt look object and the debug window that edits it. Two tests work on PulseBoltLook
 * directly: per-section reset and export as code. The other two build guns through Host and step
 * Engine.Frame. They enter text and click buttons through GUI, then read GUI.Drawn and the copy
 * buffer. Parallel runs are turned off for the assembly, since the tests share static engine state
 * and the thread culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DebugWindowTests
{
    // Job 12, without the engine loop: a reset puts one tab back, ToCode writes the look.
    [Fact]
    public void LookResetsOneSectionAndCopiesAsCode()
    {
        PulseBoltLook look = new PulseBoltLook();
        look.BoltLengthScale = 2.5f;
        look.TrailOpacity = 0.25f;
        look.ResetSection(0);
        Assert.Equal(1f, look.BoltLengthScale);
        Assert.Equal(0.25f, look.TrailOpacity);

        CultureInfo was = Thread.CurrentThread.CurrentCulture;
        // A German culture writes 0.25 as 0,25, so this checks that ToCode writes a decimal point
        // whatever the culture. The finally block restores the culture for later tests.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            string code = look.ToCode();
            Assert.Contains("    public float TrailOpacity = 0.25f;", code);
            Assert.Contains("    public Color BoltColor = new Color(0.68f, 0.95f, 0.45f, 1f);", code);
            Assert.Equal(26, code.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        }
        finally { Thread.CurrentThread.CurrentCulture = was; }
    }

    // Job 12: registered guns share one look, edited live through the window.
    [Fact]
    public void WindowEditsTheSharedLookOfRegisteredGuns()
    {
        Host.Setup();
        GunshipMainGunFire gun = Host.BuildGun(), other = Host.BuildGun();
        HMGDebugWindow.Register(gun);
        HMGDebugWindow.Register(other);
        Assert.Same(gun.Look, other.Look);
        Engine.Frame(0.01f);
        GUI.Enter("Head glow (outer)", "#FF0000");
        GUI.Enter("Length x", 2f);
        Engine.Frame(0.01f);
        // #FF0000 must give red 1, green 0, blue 0. It is read through the other gun because both
        // hold one look object.
        Assert.Equal(new[] { 1f, 0f, 0f }, new[] { other.Look.BoltColor.r, other.Look.BoltColor.g, other.Look.BoltColor.b });
        Assert.Equal(2f, other.Look.BoltLengthScale);

        GUI.Click("Copy values");
        Engine.Frame(0.01f);
        Assert.Contains("    public float BoltLengthScale = 2f;", GUIUtility.systemCopyBuffer);
        // The copied text must hold exactly one header line giving the gun's bolt length and
        // width.
        Assert.Single(GUIUtility.systemCopyBuffer.Split('\n'), l => l.StartsWith("// GunshipMainGun: BoltLength 16.26, BoltWidth 0.15"));

        GUI.Click("Reset this tab");
        Engine.Frame(0.01f);
        Assert.Equal(1f, gun.Look.BoltLengthScale);
        Assert.Equal(new PulseBoltLook().BoltColor, gun.Look.BoltColor);

        // F8 must hide the window, so nothing is drawn after the next frame.
        Input.PressKey(KeyCode.F8);
        Engine.Frame(0.01f);
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void SectionResetTouchesOnlyItsSection()
    {
        string[] sections = { "Bolt|Lens", "Trail", "Glow", "Spark" };
        PulseBoltLook defaults = new PulseBoltLook();
        for (int section = 0; section < 4; section++)
        {
            PulseBoltLook look = new PulseBoltLook();
            foreach (FieldInfo f in typeof(PulseBoltLook).GetFields())
                f.SetValue(look, f.FieldType == typeof(float) ? 9f : f.FieldType == typeof(bool) ? !(bool)f.GetValue(look) : new Color(0f, 0f, 0f, 0f));
            look.ResetSection(section);
            foreach (FieldInfo f in typeof(PulseBoltLook).GetFields())
                Assert.True(Regex.IsMatch(f.Name, "^(" + sections[section] + ")") == f.GetValue(look).Equals(f.GetValue(defaults)), f.Name);
        }
    }

    [Fact]
    public void WindowIgnoresPartialHexAndHidesWhenItsGunsAreGone()
    {
        Host.Setup();
        GunshipMainGunFire gun = Host.BuildGun();
        HMGDebugWindow.Register(gun);
        Engine.Frame(0.01f);
        Color before = gun.Look.BoltColor;
        // One string is too short and one has non-hex digits; neither may change the colour.
        foreach (string typed in new[] { "#FF00", "#GG0000" })
        {
            GUI.Enter("Head glow (outer)", typed);
            Engine.Frame(0.01f);
            Assert.Equal(before, gun.Look.BoltColor);
        }
        Assert.NotEmpty(GUI.Drawn);
        UnityEngine.Object.Destroy(gun.gameObject);
        // Two frames pass after the destroy before the window must draw nothing.
        Engine.Frame(0.01f);
        Engine.Frame(0.01f);
        Assert.Empty(GUI.Drawn);
    }
}
