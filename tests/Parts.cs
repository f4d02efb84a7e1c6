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
