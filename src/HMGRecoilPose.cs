/*
 * Moves a gun's visible parts as one recoiling unit. Create puts a holder transform under the gun
 * root, moves the model, stock mount, muzzle branch and attachment-mount branches into it, and
 * adds this component to the holder. Kick feeds a six-axis spring for most shots; a one-handed
 * flinging gun instead raises smoothed pitch, yaw and kickback targets. Each LateUpdate relaxes
 * those targets toward zero, lets the applied values chase them, steps the springs, and writes the
 * sum to the holder's local pose.
 */
using FistVR;
using UnityEngine;

public class HMGRecoilPose : MonoBehaviour
{
    private GunshipMainGunFire m_gun;

    private Transform m_holder;

    /// <summary>
    /// Targets raised by Kick and decayed toward zero in LateUpdate.
    /// </summary>
    private float m_tPitch, m_tYaw, m_tBack;

    /// <summary>
    /// Applied values that chase the targets at the RecoilAttack rate.
    /// </summary>
    private float m_pitch, m_yaw, m_back;

    // Per axis kick spring: [0]=pitch [1]=yaw [2]=roll [3]=posX [4]=posY [5]=posZ.
    private readonly float[] m_kx = new float[DOF];

    /// <summary>
    /// Spring velocities for the same six axes whose offsets m_kx holds.
    /// </summary>
    private readonly float[] m_kv = new float[DOF];

    private const int DOF = 6;

    /// <summary>
    /// Distance the holder sits behind its rest point (smoothed kickback plus the backward spring
    /// axis), or 0 when there is no holder.
    /// </summary>
    public float BackOffset
    {
        get
        {
            return m_holder != null ? 0f - m_holder.localPosition.z : 0f;
        }
    }

    public static HMGRecoilPose Create(GunshipMainGunFire gun)
    {
        Transform root = gun.transform;
        GameObject holder = new GameObject("RecoilingPoseHolder");
        holder.transform.SetParent(root, worldPositionStays: false);
        HMGRecoilPose pose = holder.AddComponent<HMGRecoilPose>();
        pose.m_gun = gun;
        pose.m_holder = holder.transform;
        // worldPositionStays keeps every moved part's world pose; the holder starts at identity
        // under the root, so the layout is unchanged. Find returns null for a missing child, which
        // Reparent skips.
        Reparent(root.Find("Model"), holder.transform);
        Reparent(root.Find("Mount_Stock"), holder.transform);
        if (gun.MuzzlePos != null && gun.MuzzlePos != root)
        {
            Reparent(TopChild(root, gun.MuzzlePos), holder.transform);
        }
        if (gun.AttachmentMounts != null)
        {
            for (int i = 0; i < gun.AttachmentMounts.Count; i++)
            {
                FVRFireArmAttachmentMount mount = gun.AttachmentMounts[i];
                if (mount != null)
                {
                    mount.ParentToThis = true;
                    Reparent(TopChild(root, mount.transform), holder.transform);
                }
            }
        }
        return pose;
    }

    /// <summary>
    /// Walks up from t to the direct child of root on its branch; returns null when t is not under
    /// root.
    /// </summary>
    private static Transform TopChild(Transform root, Transform t)
    {
        while (t != null && t.parent != root)
        {
            t = t.parent;
        }
        return t;
    }

    /// <summary>
    /// A muzzle and a mount on the same branch resolve to one child, so the second call is skipped
    /// here.
    /// </summary>
    private static void Reparent(Transform t, Transform holder)
    {
        if (t != null && t != holder && t.parent != holder)
        {
            t.SetParent(holder, worldPositionStays: true);
        }
    }

    public void Kick(float mult, bool oneHanded, float stockMult)
    {
        GunshipMainGunFire gun = m_gun;
        if (!oneHanded || !gun.OneHandFlings)
        {
            ShotKick(mult);
            if (oneHanded && gun.OneHandClimbPerShot > 0f)
            {
                // Both the per-shot climb and its cap scale with stockMult.
                m_tPitch = Mathf.Min(m_tPitch + gun.OneHandClimbPerShot * stockMult, gun.OneHandClimbMax * stockMult);
                m_tYaw = Mathf.Clamp(m_tYaw + UnityEngine.Random.Range(-gun.RecoilYawPerShot, gun.RecoilYawPerShot) * mult, -gun.RecoilMaxYaw * Mathf.Max(1f, mult), gun.RecoilMaxYaw * Mathf.Max(1f, mult));
            }
        }
        else
        {
            // The fling branch skips the spring; here the pitch cap ignores stockMult, and the yaw
            // limit widens above mult 1, e.g. RecoilMaxYaw 3 at mult 2 gives ±6.
            m_tPitch = Mathf.Min(m_tPitch + gun.OneHandPitchPerShot * stockMult, gun.OneHandMaxPitch);
            float yaw = m_tYaw + UnityEngine.Random.Range(-gun.RecoilYawPerShot, gun.RecoilYawPerShot) * mult;
            float maxYaw = gun.RecoilMaxYaw * Mathf.Max(1f, mult);
            m_tYaw = Mathf.Clamp(yaw, -maxYaw, maxYaw);
            float damp = gun.KickbackCushion();
            // The cushion scales both the added kickback and its cap.
            m_tBack = Mathf.Min(m_tBack + gun.RecoilKickback * mult * damp, gun.RecoilMaxKickback * Mathf.Max(1f, mult) * damp);
        }
    }

    // Per-shot kick: adds a velocity to each pose axis of the spring, scaled by the kick strength,
    // with a random shake on top. Nothing happens when the strength is not above 0.
    private void ShotKick(float mult)
    {
        GunshipMainGunFire gun = m_gun;

        float strength = mult * gun.KickStrength;
        if (strength <= 0f)
        {
            return;
        }

        float cushion = gun.KickbackCushion();
        float returnSpeed = Mathf.Max(1f, gun.KickReturnSpeed);
        // The spring peaks at v/(speed·e), so a velocity of peak·speed·e peaks near peak: speed 10
        // and 2° give v≈54.4 and about 2° after 0.1 s.
        float inject = returnSpeed * 2.71828f;

        Impulse(0, (gun.KickDipDegrees + UnityEngine.Random.Range(-gun.ShakePitch, gun.ShakePitch)) * strength, inject);
        Impulse(1, UnityEngine.Random.Range(-gun.ShakeYaw, gun.ShakeYaw) * strength, inject);
        Impulse(2, UnityEngine.Random.Range(-gun.ShakeRoll, gun.ShakeRoll) * strength, inject);

        Impulse(3, UnityEngine.Random.Range(-gun.ShakePosition, gun.ShakePosition) * strength, inject);           // sideways
        Impulse(4, (-gun.KickDrop + UnityEngine.Random.Range(-gun.ShakePosition, gun.ShakePosition)) * strength, inject); // drop
        // Positive pushes the holder back, since LateUpdate subtracts this axis from z.
        Impulse(5, (gun.KickBack * cushion + UnityEngine.Random.Range(-gun.ShakePosition, gun.ShakePosition) * 0.5f) * strength, inject); // backward
    }

    // Restart an axis's pop for a new shot: keep a quarter of the live velocity and add the new shot's velocity.
    private void Impulse(int i, float peak, float toVel)
    {
        m_kv[i] = m_kv[i] * 0.25f + peak * toVel;
    }

    private void LateUpdate()
    {
        // A component added without Create has no gun and does nothing.
        if (m_gun == null)
        {
            return;
        }
        float deltaTime = Time.deltaTime;

        // Exponential blend independent of frame rate: RecoilRecovery 5 at 0.02 s removes about
        // 9.5% per frame.
        float recovery = 1f - Mathf.Exp(-m_gun.RecoilRecovery * deltaTime);
        m_tPitch = Mathf.Lerp(m_tPitch, 0f, recovery);
        m_tYaw = Mathf.Lerp(m_tYaw, 0f, recovery);
        // Kickback recovers 1.8 times faster than pitch and yaw.
        m_tBack = Mathf.Lerp(m_tBack, 0f, 1f - Mathf.Exp(-m_gun.RecoilRecovery * 1.8f * deltaTime));
        float attack = 1f - Mathf.Exp(-m_gun.RecoilAttack * deltaTime);
        m_pitch = Mathf.Lerp(m_pitch, m_tPitch, attack);
        m_yaw = Mathf.Lerp(m_yaw, m_tYaw, attack);
        m_back = Mathf.Lerp(m_back, m_tBack, attack);

        float speed = Mathf.Max(1f, m_gun.KickReturnSpeed);
        float decay = Mathf.Exp(-speed * deltaTime);
        for (int i = 0; i < DOF; i++)
        {
            float x = m_kx[i];
            float v = m_kv[i];
            // Exponential step of a critically damped spring, so an axis returns without
            // overshoot.
            float accel = v + speed * x;
            m_kx[i] = (x + accel * deltaTime) * decay;
            m_kv[i] = (v - speed * accel * deltaTime) * decay;
            // Tiny residues snap to exact zero so idle axes come to rest.
            if (Mathf.Abs(m_kx[i]) < 1E-06f && Mathf.Abs(m_kv[i]) < 1E-05f)
            {
                m_kx[i] = 0f;
                m_kv[i] = 0f;
            }
        }

        // Pitch up raises the gun (-Euler.x = up).
        m_holder.localRotation = Quaternion.Euler(-m_pitch + m_kx[0], m_yaw + m_kx[1], m_kx[2]);
        // Backward kick moves along negative local z; BackOffset reads it back.
        m_holder.localPosition = new Vector3(m_kx[3], m_kx[4], (0f - m_back) - m_kx[5]);
    }
}
