using BepInEx;
using HarmonyLib;

// The mod's entry point: BepInEx adds this component when the game starts, and its Awake
// applies every Harmony patch in this assembly (the attachment patches and the base
// interface reverse patch), which nothing else would run.
[BepInPlugin("hmg.gunshipmaingun", "Gunship Main Gun", "1.0.0")]
public class HMGPlugin : BaseUnityPlugin
{
    private void Awake()
    {
        new Harmony("hmg.gunshipmaingun").PatchAll(typeof(HMGPlugin).Assembly);
    }
}
