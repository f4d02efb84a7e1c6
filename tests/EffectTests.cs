/*
 * Checks the gunship main gun's tracer, muzzle flash, recoil pose holder and player effects by
 * driving the simulated engine frame by frame. Each test resets the host, either directly or
 * through Tracer or Rig.Fire, and builds a gun. It then advances time with Engine.Frame, Fly or
 * Host.Run and checks the resulting state. Tracer and Fly share a round transform that the test
 * moves by hand, so the tracer sees a chosen speed on each step.
 */
using FistVR;
using UnityEngine;
using Xunit;

// The rules under the tracer, the muzzle flash, the recoil pose and the player effects.
public class EffectTests
{
    /// <summary>
    /// Resets the host and builds a gun, then creates a new round bound to a tracer heading
    /// forward. With projectile true, the round also carries a BallisticProjectile.
    /// </summary>
    static CombineTracerFX Tracer(out Transform round, bool projectile = false)
    {
        Host.Setup();
        GunshipMainGunFire gun = Host.BuildGun();
        round = new GameObject("Round").transform;
        if (projectile) round.gameObject.AddComponent<BallisticProjectile>();
        return CombineTracerFX.Create(round, Vector3.forward, gun);
    }

    // Frames of one physics step each, the round moving at speed.
    static void Fly(Transform round, float speed, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            // The round moves before the frame runs, so each frame sees a displacement of speed
            // times one fixed step.
            round.position += Vector3.forward * (speed * Engine.FixedStep);
            Engine.Frame(Engine.FixedStep);
        }
    }

    /// <summary>
    /// A disabled outer line renderer is the only sign of release these tests read.
    /// </summary>
    static bool Released(CombineTracerFX tracer) { return !tracer.transform.Find("TracerOuter").GetComponent<LineRenderer>().enabled; }

    [Fact]
    public void TracerIsReleasedOnlyWhenItsRoundStopsSlowsOrAges()
    {
        CombineTracerFX tracer = Tracer(out Transform round);
        Fly(round, 100f, 3);
        // One slow step between fast ones does not release the tracer, but two slow steps in a row
        // do.
        Fly(round, 10f, 1);
        Fly(round, 100f, 3);
        Assert.False(Released(tracer));
        Fly(round, 10f, 2);
        Assert.True(Released(tracer));

        tracer = Tracer(out round);
        // The age limit falls between 199 and 201 fixed steps of flight.
        Fly(round, 100f, 199);
        Assert.False(Released(tracer));
        Fly(round, 100f, 2);
        Assert.True(Released(tracer));

        // A projectile that is not moving releases it once the round has had its frame.
        tracer = Tracer(out round, true);
        // The first frame never releases, even though this projectile round never moves.
        Engine.Frame(0.01f);
        Assert.False(Released(tracer));
        Engine.Frame(0.01f);
        Assert.True(Released(tracer));
    }

    [Fact]
    public void TracerLineIsCappedByTheDistanceTravelledAndItsSmokeFades()
    {
        CombineTracerFX tracer = Tracer(out Transform round);
        Fly(round, 50f, 1);
        LineRenderer outer = tracer.transform.Find("TracerOuter").GetComponent<LineRenderer>();
        // After one step at 50, the outer line spans 1 unit, matching the distance the round
        // covered in that step.
        Assert.Equal(1f, Vector3.Distance(outer.GetPosition(0), outer.GetPosition(1)), 4);

        TrailRenderer smoke = tracer.GetComponentsInChildren<TrailRenderer>()[0];
        // Destroying the round starts the smoke fade. The two frames let the tracer notice it is
        // gone before the starting alpha is read.
        Object.Destroy(round.gameObject);
        Engine.Frame(0.01f);
        Engine.Frame(0.01f);
        float alpha = smoke.colorGradient.alphaKeys[0].alpha;
        Host.Run(0.2f, 0.01f);
        // Alpha is halved 0.2 s into the fade. The trail is off by 0.41 s, and the tracer object
        // is gone 0.25 s after that.
        Assert.Equal(alpha * 0.5f, smoke.colorGradient.alphaKeys[0].alpha, 2);
        Host.Run(0.21f, 0.01f);
        Assert.False(smoke.enabled);
        Assert.True(tracer != null);
        Host.Run(0.25f, 0.01f);
        Assert.True(tracer == null);
    }

    [Fact]
    public void FlashSkipsEntriesItCannotBuildAndUsesLowLightPrefabs()
    {
        Host.Setup();
        // A low-light scene makes the flash read the Prefabs_Lowlight and NumParticles_Lowlight
        // lists.
        GM.CurrentSceneSettings.IsSceneLowLight = true;
        MuzzleEffectConfig smoke = new MuzzleEffectConfig();
        for (int i = 0; i < 5; i++)
        {
            smoke.Prefabs_Lowlight.Add(Host.Child(Host.Prefabs, "Smoke", Vector3.zero));
            smoke.NumParticles_Lowlight.Add(5);
        }
        FXM.MuzzleDic[MuzzleEffectEntry.Smoke_Large] = smoke;
        // Of the four entries, only F_LargeFlashLineThrown leaves anything under the flash. It
        // yields one FlashLow_Huge clone with 23 particles, and the registered smoke never
        // appears.
        GunshipMainGunFire gun = Host.BuildGun(g => g.FlashEffects = new[] { MuzzleEffectEntry.None, MuzzleEffectEntry.F_SmallFlash, MuzzleEffectEntry.Smoke_Large, MuzzleEffectEntry.F_LargeFlashLineThrown });
        Host.Hold(gun, true);
        Host.Hand.Input.TriggerPressed = true;
        Engine.Frame(0.01f);
        Transform fx = gun.MuzzlePos.Find("HMG_MuzzleFlash");
        Assert.Null(fx.Find("Smoke(Clone)"));
        ParticleSystem flash = Assert.Single(fx.GetComponentsInChildren<ParticleSystem>());
        Assert.Equal("FlashLow_Huge(Clone)", flash.name);
        Assert.Equal(23, flash.particleCount);
    }

    [Fact]
    public void PoseHolderTakesThePartsWhereTheyStand()
    {
        Host.Setup();
        Vector3 muzzle = Vector3.zero;
        GunshipMainGunFire gun = Host.BuildGun(g =>
        {
            // The muzzle position is captured before the gun finishes building, so the check below
            // compares against the pre-holder pose.
            muzzle = g.MuzzlePos.position;
            // The added top mount becomes AttachmentMounts[2].
            FVRFireArmAttachmentMount top = Host.Child(g.transform.Find("Model"), "Mount_Top", Vector3.up).AddComponent<FVRFireArmAttachmentMount>();
            g.AttachmentMounts.Add(top);
        });
        Transform holder = gun.transform.Find("RecoilingPoseHolder");
        // The muzzle and the mount each end up two levels under the holder, and the muzzle keeps
        // its world position within 1e-5.
        Assert.Equal(holder, gun.MuzzlePos.parent.parent);
        Assert.Equal(holder, gun.AttachmentMounts[2].transform.parent.parent);
        Assert.True(Vector3.Distance(muzzle, gun.MuzzlePos.position) < 1e-5f);
        Assert.All(gun.AttachmentMounts, m => Assert.True(m.ParentToThis));
    }

    // A non-flinging gun one-handed climbs per shot up to its cap, then eases back down.
    [Fact]
    public void OneHandedClimbIsCappedAndEasesBack()
    {
        // KickStrength 0 leaves only the climb: 5 degrees per shot, capped at 12, with 12.5
        // allowed as tolerance.
        GunshipMainGunFire gun = Rig.Fire(g => { g.OneHandFlings = false; g.OneHandClimbPerShot = 5f; g.OneHandClimbMax = 12f; g.KickStrength = 0f; }, false);
        Transform holder = gun.transform.Find("RecoilingPoseHolder");
        Host.Run(1f);
        Assert.InRange(Vector3.Angle(Vector3.forward, holder.forward), 5f, 12.5f);
        Assert.True(holder.forward.y > 0f);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(3f);
        Assert.InRange(Vector3.Angle(Vector3.forward, holder.forward), 0f, 0.1f);
    }

    [Fact]
    public void PlayerIsGroundedOnlyOnSolidGround()
    {
        Host.Setup();
        Assert.True(HMGPlayerEffects.IsPlayerGrounded());
        GM.CurrentPlayerRoot.position = new Vector3(0f, 3f, 0f);
        Assert.False(HMGPlayerEffects.IsPlayerGrounded());
        GameObject crate = new GameObject("Crate");
        crate.AddComponent<BoxCollider>();
        crate.transform.position = new Vector3(0f, 2.5f, 0f);
        Rigidbody body = crate.AddComponent<Rigidbody>();
        // A crate with a non-kinematic rigidbody under the player does not count as ground. The
        // same crate made kinematic does.
        Assert.False(HMGPlayerEffects.IsPlayerGrounded());
        body.isKinematic = true;
        Assert.True(HMGPlayerEffects.IsPlayerGrounded());
    }

    // While firing on the ground, steps are cut by GroundMoveMultiplier, but not steps of 1 m or more.
    [Fact]
    public void FiringCutsGroundStepsButNotTeleports()
    {
        // Screen shake is off so that only the ground-step cut moves the root.
        Rig.Fire(g => g.ScreenShakeAmount = 0f);
        Transform root = GM.CurrentPlayerRoot;
        Engine.Frame(0.01f);
        root.position += new Vector3(0.2f, 0f, 0f);
        Engine.Frame(0.01f);
        // A 0.2 step leaves 0.1, so the step is halved here.
        Assert.Equal(0.1f, root.position.x, 4);
        root.position += new Vector3(1.5f, 0f, 0f);
        Engine.Frame(0.01f);
        // A 1.5 step passes whole: 0.1 + 1.5 = 1.6.
        Assert.Equal(1.6f, root.position.x, 4);
    }
}
