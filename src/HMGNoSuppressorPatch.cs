using FistVR;
using HarmonyLib;

// Suppressors cannot be mounted on the gunship gun: any mount whose root mount belongs
// to a GunshipMainGunFire refuses them. Other attachments and other guns are untouched.
[HarmonyPatch(typeof(FVRFireArmAttachmentMount), "isMountableOn")]
static class HMGNoSuppressorPatch
{
    static void Postfix(FVRFireArmAttachmentMount __instance, FVRFireArmAttachment possibleAttachment, ref bool __result)
    {
        // Runs after the game's own check and can only turn an allowed mount into a refused one,
        // never the reverse.
        if (__result && possibleAttachment is Suppressor && __instance.GetRootMount().Parent is GunshipMainGunFire)
        {
            __result = false;
        }
    }
}
