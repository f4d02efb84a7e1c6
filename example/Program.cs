/*
 * Builds a small scene, then drives the gunship main gun through it frame by frame. Main calls
 * Host.Setup to build the scene, Host.BuildGun to lay out the gun, and Host.Hold to grip it with
 * both hands. It then switches the right hand's trigger input on and off between Host.Run calls,
 * and Report prints the state after each. Host keeps the hands and the prefab root in static
 * fields, so Setup must run before BuildGun, Hold or Report use them.
 */
using System;
using System.Linq;
using FistVR;
using UnityEngine;

// The start: does the game's part around the mod. BepInEx creates the plugin; the game sets
// up the player, a main camera, ground, two hands, a round prefab registered with AM and a
// flash config in FXM, and builds the gun as its prefab would be. Then a hand grabs the gun,
// holds the trigger for a second and lets go, and what happened is printed.
public static class Program
{
    public static void Main()
    {
        Host.Setup();
        GunshipMainGunFire gun = Host.BuildGun();
        Host.Hold(gun, true);
        // Collected once, inactive children included, in depth-first component order. BuildGun
        // adds no AudioSource, so both come from the gun itself, and Report needs at least two:
        // index 0 for one-shots and index 1 for the loop.
        AudioSource[] sources = gun.GetComponentsInChildren<AudioSource>(true);
        Host.Hand.Input.TriggerPressed = true;
        // At the default step of 1/90 s this is 90 frames and about 50 fixed steps of 0.02 s.
        Host.Run(1f);
        Console.WriteLine("After holding the trigger for 1 s:");
        Report(gun, sources);
        Host.Hand.Input.TriggerPressed = false;
        Host.Run(0.3f);
        Console.WriteLine("0.3 s after letting go:");
        Report(gun, sources);
    }

    static void Report(GunshipMainGunFire gun, AudioSource[] sources)
    {
        // Each entry in the hand's Buzzes list is counted as one shot.
        Console.WriteLine("  shots fired: " + Host.Hand.Buzzes.Count);
        // FindObjectsOfType skips inactive objects, so only tracers that are active now are
        // listed.
        foreach (CombineTracerFX tracer in UnityEngine.Object.FindObjectsOfType<CombineTracerFX>())
        {
            LineRenderer line = tracer.transform.Find("TracerOuter").GetComponent<LineRenderer>();
            // An enabled line prints its length from point 0 to point 1; a disabled one is
            // reported as released.
            Console.WriteLine("  tracer at " + line.GetPosition(0) + (line.enabled ? ", line " + Vector3.Distance(line.GetPosition(0), line.GetPosition(1)).ToString("0.00") + " m" : ", released, smoke fading"));
        }
        // BuildGun adds no child of this name, so it is found only if the gun made it.
        Transform pose = gun.transform.Find("RecoilingPoseHolder");
        // Quaternion.Angle against identity gives the pose's whole turn in degrees, about whatever
        // axis.
        Console.WriteLine("  recoil pose: offset " + pose.localPosition + ", turned " + Quaternion.Angle(pose.localRotation, Quaternion.identity).ToString("0.00") + " deg, GetRecoilZ " + gun.GetRecoilZ().ToString("0.000"));
        Console.WriteLine("  player at " + GM.CurrentPlayerRoot.position);
        Console.WriteLine("  sounds: one-shots [" + string.Join(", ", sources[0].PlayedOneShots.Select(c => c.name)) + "], loop " + (sources[1].isPlaying ? "playing" : "stopped"));
    }
}

public static class Host
{
    public static FVRViveHand Hand, OtherHand;
    public static Transform Prefabs;
    static bool s_started;

    public static void Setup()
    {
        // Reset destroys every object and zeroes the clocks, the random seed, input and GUI, so
        // each Setup starts from the same state.
        Engine.Reset();
        // BepInEx creates the plugin once, when the game starts; its patches stay for the run.
        if (!s_started)
        {
            // On later Setup calls the Reset above has already destroyed this manager object, and
            // it is not made again.
            s_started = true;
            new GameObject("BepInEx_Manager").AddComponent<HMGPlugin>();
        }
        // Prefabs sit under an inactive object, out of the running scene, as assets do.
        Prefabs = new GameObject("Prefabs").transform;
        // Children of this inactive root get no Awake and are missed by FindObjectsOfType. A clone
        // of one keeps that child's own active flag and has no parent, so it comes out active and
        // is awakened.
        Prefabs.gameObject.SetActive(false);

        GameObject root = new GameObject("PlayerRoot");
        GM.CurrentPlayerRoot = root.transform;
        GameObject head = Child(root.transform, "Head", new Vector3(0f, 1.7f, 0f));
        head.tag = "MainCamera";
        head.AddComponent<Camera>();
        GM.CurrentPlayerBody = root.AddComponent<FVRPlayerBody>();
        GM.CurrentPlayerBody.Head = head.transform;
        GM.CurrentMovementManager = root.AddComponent<FVRMovementManager>();
        GM.CurrentSceneSettings = root.AddComponent<FVRSceneSettings>();
        // The root sits at the origin, so local equals world: the right hand is at (0.2, 1.2, 0.3)
        // and the left hand 0.5 m further along z, where BuildGun puts the front grip.
        Hand = Child(root.transform, "RightHand", new Vector3(0.2f, 1.2f, 0.3f)).AddComponent<FVRViveHand>();
        OtherHand = Child(root.transform, "LeftHand", new Vector3(0.2f, 1.2f, 0.8f)).AddComponent<FVRViveHand>();

        GameObject ground = new GameObject("Ground");
        // A box 1 m thick centred at y = -0.5 puts the ground's top face at y = 0.
        ground.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);

        GameObject projectile = Child(Prefabs, "Projectile_556", Vector3.zero);
        projectile.AddComponent<BallisticProjectile>();
        Child(projectile.transform, "Mesh", Vector3.zero).AddComponent<MeshRenderer>();
        FVRFireArmRound round = Child(Prefabs, "Round_556", Vector3.zero).AddComponent<FVRFireArmRound>();
        round.BallisticProjectilePrefab = projectile;
        AM.RegisterRound(FireArmRoundType.a556x45NATO_Link, FireArmRoundClass.FMJBulk, new FVRObject { Prefab = round.gameObject });

        MuzzleEffectConfig flash = new MuzzleEffectConfig();
        for (int i = 0; i < 5; i++)
        {
            // Each flash is named by its MuzzleEffectSize value for i from 0 to 4. Highlight
            // counts run from 10 to 14 and lowlight counts from 20 to 24.
            flash.Prefabs_Highlight.Add(Child(Prefabs, "Flash_" + (MuzzleEffectSize)i, Vector3.zero));
            // Indexing by i works because each list gains exactly one entry per pass.
            flash.Prefabs_Highlight[i].AddComponent<ParticleSystem>();
            flash.NumParticles_Highlight.Add(10 + i);
            flash.Prefabs_Lowlight.Add(Child(Prefabs, "FlashLow_" + (MuzzleEffectSize)i, Vector3.zero));
            flash.Prefabs_Lowlight[i].AddComponent<ParticleSystem>();
            flash.NumParticles_Lowlight.Add(20 + i);
        }
        // Cleared first, so after each Setup this config is the only entry.
        FXM.MuzzleDic.Clear();
        FXM.MuzzleDic[MuzzleEffectEntry.F_LargeFlashLineThrown] = flash;
    }

    public static GameObject Child(Transform parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    // The gun as its prefab is laid out; configure sets inspector values before Awake.
    public static GunshipMainGunFire BuildGun(Action<GunshipMainGunFire> configure = null)
    {
        GameObject go = new GameObject("GunshipMainGun");
        // While the gun is inactive, components are added and configure runs. SetActive(true) then
        // sends Awake after every field is set, in the order the components were added, parent
        // before children: Rigidbody, then the gun, then Model, Barrel and the rest.
        go.SetActive(false);
        go.transform.position = Hand.transform.position;
        go.AddComponent<Rigidbody>();
        GunshipMainGunFire gun = go.AddComponent<GunshipMainGunFire>();
        Child(go.transform, "Model", new Vector3(0f, 0f, 0.3f)).AddComponent<MeshRenderer>();
        GameObject barrel = Child(go.transform, "Barrel", new Vector3(0f, 0.05f, 0.7f));
        // Barrel z 0.7 plus 0.3 puts the muzzle at (0, 0.05, 1.0) in the gun's space. While the
        // gun sits unrotated at the right hand, that is (0.2, 1.25, 1.3) in the world.
        gun.MuzzlePos = Child(barrel.transform, "MuzzlePos", new Vector3(0f, 0f, 0.3f)).transform;
        // AttachmentMounts ends with the stock mount at index 0 and the barrel mount at index 1.
        gun.AttachmentMounts.Add(Mount(Child(go.transform, "Mount_Stock", new Vector3(0f, 0f, -0.2f)), gun));
        gun.AttachmentMounts.Add(Mount(Child(barrel.transform, "Mount_Barrel", new Vector3(0f, 0f, 0.3f)), gun));
        gun.FrontGrip = Child(go.transform, "FrontGrip", new Vector3(0f, -0.05f, 0.5f)).AddComponent<FVRAlternateGrip>();
        // At 44100 Hz, 4410 samples make a start clip of 0.1 s, the loop clip lasts 1 s and the
        // stop clip 0.5 s.
        gun.StartClip = AudioClip.Create("Start", 4410, 1, 44100, false);
        gun.LoopClip = AudioClip.Create("Loop", 44100, 1, 44100, false);
        gun.StopClip = AudioClip.Create("Stop", 22050, 1, 44100, false);
        if (configure != null) configure(gun);
        go.SetActive(true);
        return gun;
    }

    static FVRFireArmAttachmentMount Mount(GameObject go, FVRPhysicalObject parent)
    {
        FVRFireArmAttachmentMount mount = go.AddComponent<FVRFireArmAttachmentMount>();
        mount.Parent = parent;
        return mount;
    }

    public static void Hold(GunshipMainGunFire gun, bool twoHanded)
    {
        Hand.Grab(gun);
        if (twoHanded) OtherHand.Grab(gun.FrontGrip);
    }

    public static void Run(float seconds, float dt = 1f / 90f)
    {
        // The 1e-4 margin absorbs float error in t. After 90 steps of 1/90, t lies near 1.0 rather
        // than clearly below it, so no 91st frame runs.
        for (float t = 0f; t < seconds - 1e-4f; t += dt) Engine.Frame(dt);
    }
}

