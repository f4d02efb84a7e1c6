using System;
using FistVR;
using UnityEngine;

// Does the game's part for the tests: the player, a main camera, ground, two hands, a round
// prefab registered with AM, a flash config in FXM, and the gun built as its prefab would be.
public static class Host
{
    public static FVRViveHand Hand, OtherHand;
    public static Transform Prefabs;

    public static void Setup()
    {
        Engine.Reset();
        // Prefabs sit under an inactive object, out of the running scene, as assets do.
        Prefabs = new GameObject("Prefabs").transform;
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
        Hand = Child(root.transform, "RightHand", new Vector3(0.2f, 1.2f, 0.3f)).AddComponent<FVRViveHand>();
        OtherHand = Child(root.transform, "LeftHand", new Vector3(0.2f, 1.2f, 0.8f)).AddComponent<FVRViveHand>();

        GameObject ground = new GameObject("Ground");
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
            flash.Prefabs_Highlight.Add(Child(Prefabs, "Flash_" + (MuzzleEffectSize)i, Vector3.zero));
            flash.Prefabs_Highlight[i].AddComponent<ParticleSystem>();
            flash.NumParticles_Highlight.Add(10 + i);
            flash.Prefabs_Lowlight.Add(Child(Prefabs, "FlashLow_" + (MuzzleEffectSize)i, Vector3.zero));
            flash.Prefabs_Lowlight[i].AddComponent<ParticleSystem>();
            flash.NumParticles_Lowlight.Add(20 + i);
        }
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
        go.SetActive(false);
        go.transform.position = Hand.transform.position;
        go.AddComponent<Rigidbody>();
        GunshipMainGunFire gun = go.AddComponent<GunshipMainGunFire>();
        Child(go.transform, "Model", new Vector3(0f, 0f, 0.3f)).AddComponent<MeshRenderer>();
        GameObject barrel = Child(go.transform, "Barrel", new Vector3(0f, 0.05f, 0.7f));
        gun.MuzzlePos = Child(barrel.transform, "MuzzlePos", new Vector3(0f, 0f, 0.3f)).transform;
        gun.AttachmentMounts.Add(Mount(Child(go.transform, "Mount_Stock", new Vector3(0f, 0f, -0.2f)), gun));
        gun.AttachmentMounts.Add(Mount(Child(barrel.transform, "Mount_Barrel", new Vector3(0f, 0f, 0.3f)), gun));
        gun.FrontGrip = Child(go.transform, "FrontGrip", new Vector3(0f, -0.05f, 0.5f)).AddComponent<FVRAlternateGrip>();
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
        for (float t = 0f; t < seconds - 1e-4f; t += dt) Engine.Frame(dt);
    }
}

// Attachments as their prefabs are laid out.
public static class Parts
{
    // A stock whose mesh reaches 0.3 m behind its pivot.
    public static FistVR.AttachableStock Stock()
    {
        GameObject go = new GameObject("Stock");
        FistVR.FVRFireArmAttachment att = go.AddComponent<FistVR.FVRFireArmAttachment>();
        FistVR.AttachableStock stock = go.AddComponent<FistVR.AttachableStock>();
        att.AttachmentInterface = stock;
        stock.Attachment = att;
        Mesh mesh = new Mesh { bounds = new Bounds(new Vector3(0f, 0f, -0.15f), new Vector3(0.05f, 0.1f, 0.3f)) };
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>();
        return stock;
    }

    public static T Device<T>(bool withMuzzle) where T : FistVR.MuzzleDevice, new()
    {
        GameObject go = new GameObject(typeof(T).Name);
        T device = go.AddComponent<T>();
        if (withMuzzle) device.Muzzle = Host.Child(go.transform, "Muzzle", new Vector3(0f, 0f, 0.15f)).transform;
        return device;
    }
}
