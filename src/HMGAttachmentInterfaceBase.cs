using FistVR;
using HarmonyLib;

// Direct calls to the base FVRFireArmAttachmentInterface.OnAttach/OnDetach, bypassing
// the overrides of derived interfaces. Harmony fills in the bodies.
[HarmonyPatch(typeof(FVRFireArmAttachmentInterface))]
static class HMGAttachmentInterfaceBase
{
    [HarmonyReversePatch]
    [HarmonyPatch("OnAttach")]
    public static void OnAttach(FVRFireArmAttachmentInterface instance) { }

    [HarmonyReversePatch]
    [HarmonyPatch("OnDetach")]
    public static void OnDetach(FVRFireArmAttachmentInterface instance) { }
}
