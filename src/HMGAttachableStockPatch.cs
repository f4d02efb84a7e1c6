using FistVR;
using HarmonyLib;

// A stock attached to a mount whose parent is not an FVRFireArm skips AttachableStock's
// own OnAttach/OnDetach and runs only the base FVRFireArmAttachmentInterface versions.
// On a firearm, or when not mounted at all, the stock's own methods run as usual.
[HarmonyPatch(typeof(AttachableStock))]
static class HMGAttachableStockPatch
{
    private static bool ParentIsFireArm(AttachableStock stock)
    {
        if (stock.Attachment == null || stock.Attachment.curMount == null)
        {
            // An unmounted stock has no non-firearm parent, so its own code runs as usual.
            return true;
        }
        return stock.Attachment.curMount.Parent is FVRFireArm;
    }

    [HarmonyPrefix]
    [HarmonyPatch("OnAttach")]
    private static bool OnAttachPrefix(AttachableStock __instance)
    {
        if (ParentIsFireArm(__instance))
        {
            return true;
        }
        // Returning false skips the stock's own method. The base interface handling still runs, so
        // the attachment itself is registered.
        HMGAttachmentInterfaceBase.OnAttach(__instance);
        return false;
    }

    [HarmonyPrefix]
    [HarmonyPatch("OnDetach")]
    private static bool OnDetachPrefix(AttachableStock __instance)
    {
        if (ParentIsFireArm(__instance))
        {
            return true;
        }
        HMGAttachmentInterfaceBase.OnDetach(__instance);
        return false;
    }
}
