using UnityEngine;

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

// A gun held and fired in a fresh scene, and what its shots did.
public static class Rig
{
    public static GunshipMainGunFire Fire(System.Action<GunshipMainGunFire> configure = null, bool twoHanded = true)
    {
        Host.Setup();
        GunshipMainGunFire gun = Host.BuildGun(configure);
        Host.Hold(gun, twoHanded);
        Host.Hand.Input.TriggerPressed = true;
        return gun;
    }

    public static FistVR.BallisticProjectile[] Rounds() { return Object.FindObjectsOfType<FistVR.BallisticProjectile>(); }

    // The widest angle between a round and the muzzle's aim on the frame it left, over a
    // second of fire.
    public static float MaxSpread(GunshipMainGunFire gun)
    {
        float spread = 0f;
        System.Collections.Generic.HashSet<FistVR.BallisticProjectile> seen = new System.Collections.Generic.HashSet<FistVR.BallisticProjectile>(Rounds());
        for (int frame = 0; frame < 90; frame++)
        {
            Vector3 aim = gun.MuzzlePos.forward;
            Engine.Frame(1f / 90f);
            foreach (FistVR.BallisticProjectile round in Rounds())
                if (seen.Add(round)) spread = Mathf.Max(spread, Vector3.Angle(aim, round.transform.forward));
        }
        return spread;
    }
}
