// Stand-in for the game's managers, rounds and effects (FistVR), written from what the mod
// calls. The host (the example, or a test) fills what the game would: the player (GM), the
// round prefabs (AM.RegisterRound, stand-in only) and the muzzle effects (FXM.MuzzleDic).
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FireArmRoundType { a556x45NATO_Link, a762_51 }
    public enum FireArmRoundClass { FMJBulk }
    public enum MuzzleEffectEntry { None, F_LargeFlashLineThrown, F_SmallFlash, Smoke_Large }
    public enum MuzzleEffectSize { Subdued, Standard, Large, Huge, Oversize }

    // An item of the game's object database: what spawns it.
    public class FVRObject
    {
        public GameObject Prefab;
        public GameObject GetGameObject() { return Prefab; }
    }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public GameObject BallisticProjectilePrefab;
    }

    public static class AM
    {
        static readonly Dictionary<(FireArmRoundType, FireArmRoundClass), FVRObject> s_rounds = new Dictionary<(FireArmRoundType, FireArmRoundClass), FVRObject>();

        public static void RegisterRound(FireArmRoundType type, FireArmRoundClass roundClass, FVRObject round)
        {
            s_rounds[(type, roundClass)] = round;
        }

        public static FVRObject GetRoundSelfPrefab(FireArmRoundType type, FireArmRoundClass roundClass)
        {
            return s_rounds.TryGetValue((type, roundClass), out FVRObject o) ? o : null;
        }
    }

    // A fired round: flies under gravity, moved each frame, until it hits a collider or
    // passes MaxRange; then it stops and destroys itself.
    public class BallisticProjectile : MonoBehaviour
    {
        public float MuzzleVelocityBase = 900f;
        public float MaxRange = 2000f;
        Vector3 m_velocity;
        float m_travelled;
        bool m_moving;

        public void Fire(float muzzleVelocity, Vector3 firingDir, FVRFireArm firearm, bool fromFirearm)
        {
            m_velocity = firingDir.normalized * muzzleVelocity;
            m_moving = true;
        }

        public bool IsMoving() { return m_moving; }

        void Update()
        {
            if (!m_moving) return;
            m_velocity += Physics.gravity * Time.deltaTime;
            Vector3 step = m_velocity * Time.deltaTime;
            float d = step.magnitude;
            if (Physics.SphereCast(transform.position, 0f, step, out RaycastHit hit, d, ~0, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point;
                Stop();
                return;
            }
            transform.position += step;
            transform.rotation = Quaternion.LookRotation(m_velocity);
            m_travelled += d;
            if (m_travelled >= MaxRange) Stop();
        }

        void Stop()
        {
            m_moving = false;
            Destroy(gameObject);
        }
    }

    public class MuzzleEffectConfig
    {
        public List<GameObject> Prefabs_Highlight = new List<GameObject>(), Prefabs_Lowlight = new List<GameObject>();
        public List<int> NumParticles_Highlight = new List<int>(), NumParticles_Lowlight = new List<int>();
    }

    public static class FXM
    {
        public static Dictionary<MuzzleEffectEntry, MuzzleEffectConfig> MuzzleDic = new Dictionary<MuzzleEffectEntry, MuzzleEffectConfig>();

        public static MuzzleEffectConfig GetMuzzleConfig(MuzzleEffectEntry entry) { return MuzzleDic[entry]; }

        // A point light at the muzzle for a moment.
        public static void InitiateMuzzleFlash(Vector3 pos, Vector3 dir, float intensity, Color color, float range)
        {
            GameObject go = new GameObject("MuzzleFlashLight");
            go.transform.position = pos;
            Light light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.intensity = intensity;
            light.range = range;
            Object.Destroy(go, 0.05f);
        }
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
    }

    public class FVRSceneSettings : MonoBehaviour
    {
        public bool IsSceneLowLight;
    }

    // Moves the player: a blast pushes the player root along its direction over the next
    // frames, fading out.
    public class FVRMovementManager : MonoBehaviour
    {
        Vector3 m_blast;

        public void Blast(Vector3 dir, float force, bool isGrounded)
        {
            m_blast += dir.normalized * force;
        }

        void Update()
        {
            if (GM.CurrentPlayerRoot == null) return;
            GM.CurrentPlayerRoot.position += m_blast * Time.deltaTime;
            m_blast *= Mathf.Exp(-5f * Time.deltaTime);
        }
    }

    public static class GM
    {
        public static Transform CurrentPlayerRoot;
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRMovementManager CurrentMovementManager;
        public static FVRSceneSettings CurrentSceneSettings;
    }
}
