using FistVR;
using UnityEngine;
using Xunit;

// The jobs of a held gun, each through GunshipMainGunFire as the game drives it.
public class GunTests
{
    // Job 2: one round on the trigger frame, then one per 1/RoundsPerSecond, from the muzzle,
    // inside the spread cone, at the muzzle velocity; none after release.
    [Fact]
    public void HeldTriggerFiresRoundsAtTheRate()
    {
        GunshipMainGunFire gun = Rig.Fire(g => { g.RoundsPerSecond = 10f; g.SpreadDegrees = 2f; g.MuzzleVelocityMultiplier = 0.5f; g.transform.rotation = Quaternion.Euler(-20f, 0f, 0f); });
        Vector3 muzzle = gun.MuzzlePos.position, aim = gun.MuzzlePos.forward;
        Engine.Frame(0.01f);
        BallisticProjectile round = Assert.Single(Rig.Rounds());
        Assert.True(Vector3.Distance(muzzle, round.transform.position) < 1e-4f);
        Assert.InRange(Vector3.Angle(aim, round.transform.forward), 0f, 2.001f);
        Vector3 p = round.transform.position;
        Engine.Frame(0.01f);
        Assert.InRange(Vector3.Distance(p, round.transform.position) / 0.01f, 449f, 451f);

        Host.Run(0.98f, 0.01f);
        Assert.Equal(10, Rig.Rounds().Length);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(0.5f, 0.01f);
        Assert.Equal(10, Rig.Rounds().Length);
    }

    // Job 3 (loop mode): StartClip once, LoopClip looping while held, StopClip on release.
    [Fact]
    public void LoopModePlaysStartLoopAndStop()
    {
        GunshipMainGunFire gun = Rig.Fire();
        AudioSource[] sources = gun.GetComponentsInChildren<AudioSource>(true);
        AudioSource oneShot = sources[0], loop = sources[1];
        Host.Run(1.5f);
        Assert.Equal(new[] { gun.StartClip }, oneShot.PlayedOneShots);
        Assert.True(loop.isPlaying && loop.loop && loop.clip == gun.LoopClip);
        Host.Hand.Input.TriggerPressed = false;
        Engine.Frame(0.01f);
        Assert.False(loop.isPlaying);
        Assert.Equal(new[] { gun.StartClip, gun.StopClip }, oneShot.PlayedOneShots);
    }

    // Job 4: each shot lights FXM's flash and emits the copy of the flash prefab of
    // FlashEffectSize that HMGMuzzleFlashFX keeps at the muzzle.
    [Fact]
    public void EveryShotFlashes()
    {
        GunshipMainGunFire gun = Rig.Fire(g => g.FlashEffectSize = MuzzleEffectSize.Huge);
        Engine.Frame(0.01f);
        Light light = Assert.Single(Object.FindObjectsOfType<Light>());
        Assert.Equal(gun.FlashColor, light.color);
        ParticleSystem flash = gun.MuzzlePos.Find("HMG_MuzzleFlash/Flash_Huge(Clone)").GetComponent<ParticleSystem>();
        Assert.Equal(13, flash.particleCount);
    }

    // Job 5: the round is hidden and a tracer follows it, BoltLength long once it has flown
    // that far, with its lens and light; when the round goes the lines go at once and the
    // tracer is destroyed after its smoke fades.
    [Fact]
    public void TracerFollowsEachRoundUntilItIsGone()
    {
        GunshipMainGunFire gun = Rig.Fire(g => { g.SpreadDegrees = 0f; g.BoltLightRange = 5f; });
        Engine.Frame(0.01f);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(0.05f);
        BallisticProjectile round = Assert.Single(Rig.Rounds());
        CombineTracerFX tracer = Assert.Single(Object.FindObjectsOfType<CombineTracerFX>());
        Assert.All(round.GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));
        Assert.Equal(5f, round.GetComponent<Light>().range);
        LineRenderer outer = tracer.transform.Find("TracerOuter").GetComponent<LineRenderer>();
        Assert.True(Vector3.Distance(outer.GetPosition(0), round.transform.position) < 1e-3f);
        Assert.Equal(gun.BoltLength, Vector3.Distance(outer.GetPosition(0), outer.GetPosition(1)), 3);
        Material lens = tracer.transform.Find("TracerLens").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(gun.Look.LensStrength, lens.GetFloat("_Ring"));

        Object.Destroy(round.gameObject);
        Engine.Frame(0.01f);
        Engine.Frame(0.01f);
        Assert.False(outer.enabled);
        Assert.True(tracer != null);
        Host.Run(0.7f);
        Assert.True(tracer == null);
    }

    // Job 6: two-handed, each shot kicks the pose back, then it settles, and both hands
    // buzz; one-handed, the gun is thrown after OneHandEjectShots shots.
    [Fact]
    public void ShotsKickThePoseAndOneHandedThrowsTheGun()
    {
        GunshipMainGunFire gun = Rig.Fire();
        Transform holder = gun.transform.Find("RecoilingPoseHolder");
        foreach (string part in new[] { "Model", "Barrel", "Mount_Stock" }) Assert.NotNull(holder.Find(part));
        Host.Run(0.05f);
        Assert.True(gun.GetRecoilZ() > 0.01f);
        Assert.Single(Host.Hand.Buzzes);
        Assert.Single(Host.OtherHand.Buzzes);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(1f);
        Assert.Equal(0f, gun.GetRecoilZ());

        gun = Rig.Fire(twoHanded: false);
        Host.Run(0.49f);
        Assert.True(gun.IsHeld);
        Host.Run(0.1f);
        Assert.False(gun.IsHeld);
        Rigidbody rb = gun.GetComponent<Rigidbody>();
        Assert.False(rb.isKinematic);
        Assert.True(rb.velocity.z < -4f && rb.velocity.y > 1f);
    }

    // Job 7: airborne, each shot blasts the player back against it; on the ground, shooting
    // level, the shake is taken back out and the player ends where they stood; one-handed,
    // the shots shove the player back.
    [Fact]
    public void ShotsBlastAnAirbornePlayerAndShakeAGroundedOne()
    {
        Rig.Fire();
        Transform root = GM.CurrentPlayerRoot;
        Host.Run(0.3f);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(0.5f);
        Assert.True(Vector3.Distance(root.position, Vector3.zero) < 1e-4f);

        Rig.Fire();
        root = GM.CurrentPlayerRoot;
        root.position = new Vector3(0f, 5f, 0f);
        Host.Run(0.3f);
        Assert.True(root.position.z < -0.1f);

        Rig.Fire(g => g.OneHandPushback = 0f, false);
        Host.Run(0.3f);
        Assert.True(GM.CurrentPlayerRoot.position.z < -0.2f);
    }

    // Job 9: a muzzle device moves the shot's origin to its Muzzle plus the clearance, and
    // scales the gun's kick by BarrelRecoilMultiplier.
    [Fact]
    public void MuzzleDeviceMovesTheOriginAndSoftensTheKick()
    {
        GunshipMainGunFire gun = Rig.Fire(g => { g.ShakePosition = 0f; g.SpreadDegrees = 0f; });
        Engine.Frame(0.01f);
        float bareKick = gun.GetRecoilZ();

        gun = Rig.Fire(g => g.ShakePosition = 0f);
        MuzzleDevice brake = Parts.Device<MuzzleDevice>(true);
        brake.AttachToMount(gun.AttachmentMounts[1]);
        Vector3 origin = brake.Muzzle.position + brake.Muzzle.forward * gun.BarrelMuzzleClearance;
        Engine.Frame(0.01f);
        Assert.True(Vector3.Distance(origin, Assert.Single(Rig.Rounds()).transform.position) < 1e-4f);
        Assert.Equal(bareKick * gun.BarrelRecoilMultiplier, gun.GetRecoilZ(), 5);
    }
}
