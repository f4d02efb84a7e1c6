using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

// The gun's muzzle flash. One copy of each flash prefab registered with FXM for the
// given entries is built once per gun as a child of the muzzle, and Flash() re-emits
// a randomly picked one of them on every shot.
public class HMGMuzzleFlashFX : MonoBehaviour
{
    /// <summary>
    /// m_systems and m_counts are parallel lists: entry i of each belongs to the same flash, so
    /// they are only ever added to together.
    /// </summary>
    private readonly List<ParticleSystem> m_systems = new List<ParticleSystem>();
    private readonly List<int> m_counts = new List<int>();

    public static HMGMuzzleFlashFX Create(Transform muzzle, MuzzleEffectEntry[] entries, MuzzleEffectSize size)
    {
        GameObject go = new GameObject("HMG_MuzzleFlash");
        go.transform.SetParent(muzzle, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        HMGMuzzleFlashFX fx = go.AddComponent<HMGMuzzleFlashFX>();
        // Build parents the flash copies under this object, so they follow the muzzle and are
        // destroyed along with it.
        fx.Build(muzzle, entries, size);
        return fx;
    }

    // Uses FXM's muzzle config for each entry: the highlight or lowlight prefabs
    // depending on the scene, at the index of the given size.
    private void Build(Transform muzzle, MuzzleEffectEntry[] entries, MuzzleEffectSize size)
    {
        if (entries == null)
        {
            return;
        }
        // The light level is read once, at build time; the chosen prefab set stays the same if the
        // scene setting changes later.
        bool lowLight = GM.CurrentSceneSettings != null && GM.CurrentSceneSettings.IsSceneLowLight;
        // The size enum's value is used directly as the index into the per-size prefab and
        // particle-count lists.
        int index = (int)size;
        for (int i = 0; i < entries.Length; i++)
        {
            MuzzleEffectEntry entry = entries[i];
            if (entry == MuzzleEffectEntry.None)
            {
                continue;
            }
            // A failure on one entry is logged and skipped, so the remaining entries are still
            // built.
            try
            {
                if (FXM.MuzzleDic == null || !FXM.MuzzleDic.ContainsKey(entry))
                {
                    continue; // not registered
                }
                MuzzleEffectConfig config = FXM.GetMuzzleConfig(entry);
                if (config == null)
                {
                    continue;
                }
                List<GameObject> prefabs = lowLight ? config.Prefabs_Lowlight : config.Prefabs_Highlight;
                List<int> counts = lowLight ? config.NumParticles_Lowlight : config.NumParticles_Highlight;
                if (prefabs == null || counts == null)
                {
                    continue;
                }
                if (index < 0 || index >= prefabs.Count || index >= counts.Count || prefabs[index] == null)
                {
                    continue; // no prefab for this size
                }
                GameObject system = Instantiate(prefabs[index], muzzle.position, muzzle.rotation);
                // The copy keeps its world pose when reparented, so it sits at the muzzle pose it
                // was created with.
                system.transform.SetParent(transform);
                ParticleSystem ps = system.GetComponent<ParticleSystem>();
                if (ps == null)
                {
                    // A copy without a ParticleSystem could never emit, so it is destroyed rather
                    // than kept.
                    Destroy(system);
                    continue;
                }
                m_systems.Add(ps);
                m_counts.Add(counts[index]);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("HMG muzzle flash: could not create " + entry + ": " + ex.Message);
            }
        }
    }

    // Emits a random flash once at the given point, every shot, even while one is
    // still burning.
    public void Flash(Transform at, Vector3 pos)
    {
        if (m_systems.Count == 0)
        {
            return;
        }
        int index = UnityEngine.Random.Range(0, m_systems.Count);
        ParticleSystem ps = m_systems[index];
        if (ps == null)
        {
            return;
        }
        Transform reference = at != null ? at : transform;
        ps.transform.position = at != null ? pos : transform.position;
        // Adds a random roll about the forward axis so that repeated shots do not look identical.
        ps.transform.rotation = reference.rotation * Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);
        // Emit adds particles without restarting the system, so a flash that is still burning is
        // not cut off.
        ps.Emit(m_counts[index]);
    }
}
