using System;
using System.Globalization;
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
}
