using System.Reflection;
using FistVR;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The jobs that rest on the plugin's patches, on a game started as the example starts it.
public class PatchTests
{
    static FVRFireArm FireArm()
    {
        GameObject go = new GameObject("Rifle");
        FVRFireArm rifle = go.AddComponent<FVRFireArm>();
        FVRFireArmAttachmentMount mount = Host.Child(go.transform, "Mount", Vector3.zero).AddComponent<FVRFireArmAttachmentMount>();
        mount.Parent = rifle;
        rifle.AttachmentMounts.Add(mount);
        return rifle;
    }

    // Job 1: the plugin's Awake has patched the mount check and the stock's attach/detach,
    // and filled the base interface reverse patch.
    [Fact]
    public void PluginAppliesEveryPatch()
    {
        Host.Setup();
        Assert.Contains(Harmony.GetPatchInfo(typeof(FVRFireArmAttachmentMount).GetMethod("isMountableOn")).Postfixes, p => p.owner == "hmg.gunshipmaingun");
        foreach (string name in new[] { "OnAttach", "OnDetach" })
            Assert.Single(Harmony.GetPatchInfo(typeof(AttachableStock).GetMethod(name)).Prefixes);

        FVRFireArm rifle = FireArm();
        AttachableStock stock = Parts.Stock();
        stock.Attachment.curMount = rifle.AttachmentMounts[0];
        typeof(HMGPlugin).Assembly.GetType("HMGAttachmentInterfaceBase").GetMethod("OnAttach").Invoke(null, new object[] { stock });
        Assert.Equal(new[] { stock.Attachment }, rifle.Attachments);
    }

    // Job 8: a stock on the gun's stock mount tightens spread, fully only when shouldered,
    // and gives the virtual-stock anchor at its rear.
    [Fact]
    public void ShoulderedStockTightensSpreadAndAnchorsAtItsRear()
    {
        float[] spread = new float[2];
        for (int shouldered = 0; shouldered < 2; shouldered++)
        {
            GunshipMainGunFire gun = Rig.Fire(g => g.transform.position = new Vector3(0.17f, 1.48f, shouldered == 1 ? 0.5f : 1f));
            Assert.False(gun.HasStockPos());
            AttachableStock stock = Parts.Stock();
            stock.Attachment.AttachToMount(gun.AttachmentMounts[0]);
            Assert.True(gun.HasStockPos());
            Transform anchor = gun.GetStockPos();
            Assert.Equal("HMG_StockAnchor", anchor.name);
            Assert.True(Vector3.Distance(stock.transform.position + Vector3.back * 0.3f, anchor.position) < 1e-4f);
            Assert.Equal(shouldered == 1, gun.IsShouldered());
            spread[shouldered] = Rig.MaxSpread(gun);
        }
        Assert.InRange(spread[1], 0f, 2.6f * 0.05f);
        Assert.InRange(spread[0], 0.5f, 2.6f * Mathf.Lerp(1f, 0.05f, 0.35f));
    }

    // Job 10: the gun's mounts refuse suppressors and nothing else; other guns take them.
    [Fact]
    public void GunshipGunRefusesSuppressorsOnly()
    {
        Host.Setup();
        GunshipMainGunFire gun = Host.BuildGun();
        FVRFireArmAttachmentMount barrel = gun.AttachmentMounts[1];
        Suppressor suppressor = Parts.Device<Suppressor>(true);
        suppressor.AttachToMount(barrel);
        Assert.Empty(barrel.AttachmentsList);
        MuzzleDevice brake = Parts.Device<MuzzleDevice>(true);
        brake.AttachToMount(barrel);
        Assert.Equal(new[] { brake }, barrel.AttachmentsList);

        FVRFireArm rifle = FireArm();
        suppressor.AttachToMount(rifle.AttachmentMounts[0]);
        Assert.Equal(rifle.AttachmentMounts[0], suppressor.curMount);
    }

    // Job 11: on a firearm the stock's own OnAttach/OnDetach run; on the gun only the base
    // interface's, so attaching and detaching raise no error.
    [Fact]
    public void StockRunsItsOwnAttachOnlyOnFirearms()
    {
        Host.Setup();
        FVRFireArm rifle = FireArm();
        AttachableStock stock = Parts.Stock();
        stock.Attachment.AttachToMount(rifle.AttachmentMounts[0]);
        Assert.True(rifle.HasActiveShoulderStock);

        GunshipMainGunFire gun = Host.BuildGun();
        AttachableStock other = Parts.Stock();
        other.Attachment.AttachToMount(gun.AttachmentMounts[0]);
        Assert.Equal(new[] { other.Attachment }, gun.Attachments);
        other.Attachment.DetachFromMount();
        Assert.Empty(gun.Attachments);
        Assert.Null(other.Attachment.curMount);
    }

    // The postfix never turns the game's refusal into a yes, and reaches mounts on an
    // attachment through their root mount; an unmounted stock runs its own OnAttach.
    [Fact]
    public void PostfixOnlyRefusesAndUnmountedStocksRunTheirOwnAttach()
    {
        Host.Setup();
        GunshipMainGunFire gun = Host.BuildGun();
        MuzzleDevice brake = Parts.Device<MuzzleDevice>(true);
        brake.AttachToMount(gun.AttachmentMounts[1]);
        FVRFireArmAttachmentMount rail = Host.Child(brake.transform, "Rail", Vector3.zero).AddComponent<FVRFireArmAttachmentMount>();
        rail.Parent = brake;
        Assert.False(rail.isMountableOn(Parts.Device<Suppressor>(true)));
        Assert.True(rail.isMountableOn(Parts.Device<MuzzleDevice>(true)));
        Assert.False(gun.AttachmentMounts[1].isMountableOn(Parts.Device<MuzzleDevice>(true)));

        FVRFireArm rifle = FireArm();
        Parts.Device<MuzzleDevice>(true).AttachToMount(rifle.AttachmentMounts[0]);
        Assert.False(rifle.AttachmentMounts[0].isMountableOn(Parts.Device<Suppressor>(true)));

        MethodInfo prefix = typeof(HMGPlugin).Assembly.GetType("HMGAttachableStockPatch").GetMethod("OnAttachPrefix", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.True((bool)prefix.Invoke(null, new object[] { Parts.Stock() }));
    }
}
