using System.IO;
using FistVR;
using UnityEngine;
using Xunit;

// The rules GunshipMainGunFire's jobs rest on.
public class GunRuleTests
{
    // Frames of 0.2 s at the default rate fire exactly one shot each.
    static void Shoot(int shots) { for (int i = 0; i < shots; i++) Engine.Frame(0.2f); }

    [Fact]
    public void FireClockShootsOnTheTriggerFrameAndSkipsAfterASlowFrame()
    {
        Rig.Fire(g => g.RoundsPerSecond = 10f);
        Engine.Frame(0.01f);
        Assert.Single(Host.Hand.Buzzes);
        Engine.Frame(0.5f);
        Assert.Equal(2, Host.Hand.Buzzes.Count);
        Engine.Frame(0.05f);
        Assert.Equal(2, Host.Hand.Buzzes.Count);

        // LoopClipShots locks the rate to the clip: 20 shots in the 1 s loop.
        Assert.Equal(20f, Rig.Fire(g => { g.RoundsPerSecond = 3f; g.LoopClipShots = 20; }).RoundsPerSecond);
    }

    [Fact]
    public void RoundTypeNameAndMissingPartsAreHandled()
    {
        StringWriter log = new StringWriter();
        TextWriter console = System.Console.Out;
        System.Console.SetOut(log);
        GunshipMainGunFire gun;
        try { gun = Rig.Fire(g => g.RoundTypeName = "a99_Bogus"); }
        finally { System.Console.SetOut(console); }
        Assert.Contains("unknown round type a99_Bogus", log.ToString());
        Assert.Equal(FireArmRoundType.a556x45NATO_Link, gun.RoundType);
        Engine.Frame(0.01f);
        Assert.Single(Rig.Rounds());

        // A known name overrides RoundType; with no round prefab for it nothing fires.
        gun = Rig.Fire(g => g.RoundTypeName = "a762_51");
        Engine.Frame(0.01f);
        Assert.Equal(FireArmRoundType.a762_51, gun.RoundType);
        Assert.Empty(Rig.Rounds());

        // Without a muzzle point, shots leave from the gun's own origin.
        gun = Rig.Fire(g => g.MuzzlePos = null);
        Engine.Frame(0.01f);
        Assert.True(Vector3.Distance(gun.transform.position, Assert.Single(Rig.Rounds()).transform.position) < 1e-4f);
    }

    [Fact]
    public void SpreadMultipliersStack()
    {
        // A device without a Muzzle point counts as none: full spread, from MuzzlePos.
        GunshipMainGunFire gun = Rig.Fire(g => g.BarrelSpreadMultiplier = 0f);
        Parts.Device<MuzzleDevice>(false).AttachToMount(gun.AttachmentMounts[1]);
        Vector3 muzzle = gun.MuzzlePos.position;
        Engine.Frame(0.01f);
        Assert.True(Vector3.Distance(muzzle, Rig.Rounds()[0].transform.position) < 1e-4f);
        Assert.InRange(Rig.MaxSpread(gun), 1f, 2.6f);

        // A device with one and a shouldered stock: 2.6 x 0.5 x 0.5.
        gun = Rig.Fire(g => { g.BarrelSpreadMultiplier = 0.5f; g.StockSpreadMultiplier = 0.5f; g.transform.position = new Vector3(0.17f, 1.48f, 0.5f); });
        Parts.Device<MuzzleDevice>(true).AttachToMount(gun.AttachmentMounts[1]);
        Parts.Stock().Attachment.AttachToMount(gun.AttachmentMounts[0]);
        Assert.InRange(Rig.MaxSpread(gun), 0.3f, 0.65f);

        // The same stock off the shoulder gives only UnshoulderedStockEffect of its benefit.
        gun = Rig.Fire(g => { g.StockSpreadMultiplier = 0f; g.UnshoulderedStockEffect = 0.5f; });
        Parts.Stock().Attachment.AttachToMount(gun.AttachmentMounts[0]);
        Assert.InRange(Rig.MaxSpread(gun), 0.7f, 1.3f);

        gun = Rig.Fire(g => { g.OneHandSpreadMultiplier = 0.1f; g.OneHandFlings = false; }, false);
        Assert.InRange(Rig.MaxSpread(gun), 0.1f, 0.26f);
    }

    [Fact]
    public void OneHandedEjectCountsOnlyUnbrokenOneHandedShots()
    {
        GunshipMainGunFire gun = Rig.Fire(twoHanded: false);
        Shoot(5);
        Host.Hand.Input.TriggerPressed = false;
        Engine.Frame(0.2f);
        Host.Hand.Input.TriggerPressed = true;
        Shoot(5);
        Host.OtherHand.Grab(gun.FrontGrip);
        Shoot(1);
        Host.OtherHand.Release();
        Shoot(5);
        Assert.True(gun.IsHeld);
        Shoot(1);
        Assert.False(gun.IsHeld);
    }

    [Fact]
    public void RumbleBuzzesTheGripHandOnlyWhenItIsAnotherHand()
    {
        GunshipMainGunFire gun = Rig.Fire();
        Shoot(1);
        Assert.Equal(new[] { 1, 1 }, new[] { Host.Hand.Buzzes.Count, Host.OtherHand.Buzzes.Count });
        gun.FrontGrip.m_hand = Host.Hand;
        Shoot(1);
        Assert.Equal(new[] { 2, 1 }, new[] { Host.Hand.Buzzes.Count, Host.OtherHand.Buzzes.Count });
    }

    [Fact]
    public void GunPointingStraightUpIsThrownBehindTheCamera()
    {
        GunshipMainGunFire gun = Rig.Fire(g => g.transform.rotation = Quaternion.Euler(-90f, 0f, 0f), false);
        Camera.main.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Shoot(6);
        Vector3 v = gun.GetComponent<Rigidbody>().velocity;
        Assert.True(v.x < -4f && Mathf.Abs(v.z) < 0.01f);
    }

    // Per-shot mode waits for the last shot's interval before the tail; loop mode with
    // LoopClipShots lets the current shot finish; pressing again cancels a pending tail.
    [Fact]
    public void SoundTailsWaitForTheShotAndARepressCancelsThem()
    {
        GunshipMainGunFire gun = Rig.Fire(g => { g.LoopFireSound = false; g.RoundsPerSecond = 5f; });
        AudioSource[] s = gun.GetComponentsInChildren<AudioSource>(true);
        Host.Run(0.25f, 0.01f);
        Assert.InRange(s[1].time, 0f, 0.05f);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(0.1f, 0.01f);
        Assert.True(s[1].isPlaying);
        Assert.DoesNotContain(gun.StopClip, s[0].PlayedOneShots);
        Host.Run(0.1f, 0.01f);
        Assert.False(s[1].isPlaying);
        Assert.Contains(gun.StopClip, s[0].PlayedOneShots);

        gun = Rig.Fire(g => g.LoopClipShots = 10);
        s = gun.GetComponentsInChildren<AudioSource>(true);
        Host.Run(0.25f, 0.01f);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(0.03f, 0.01f);
        Assert.True(s[1].isPlaying);
        Host.Hand.Input.TriggerPressed = true;
        Host.Run(0.5f, 0.01f);
        Assert.True(s[1].isPlaying);
        Assert.DoesNotContain(gun.StopClip, s[0].PlayedOneShots);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(0.11f, 0.01f);
        Assert.False(s[1].isPlaying);
        Assert.Contains(gun.StopClip, s[0].PlayedOneShots);
    }
}
