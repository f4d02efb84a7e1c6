using UnityEngine;
using FistVR;

// Effects on the player while the gun is fired: the player's own ground movement is
// slowed by the gun's GroundMoveMultiplier, pushes reported through Shove() are applied
// smoothly over the next frames, and Shake() jitters the player root with an amplitude
// that fades over its duration. The shake offset is taken back out every frame so it
// never counts as movement.
public class HMGPlayerEffects : MonoBehaviour
{
    public GunshipMainGunFire Gun;

    private Vector3 m_lastPos;
    private bool m_hasLast;

    private Vector3 m_shakeOffset;
    private float m_shakeAmp;
    private float m_shakeTime;
    private float m_shakeDur;

    // Pushes reported since the last frame, not applied yet.
    private Vector3 m_pendingShove;

    /// <summary>
    /// -1 means the mask has not been looked up yet; after the first call the result is cached for
    /// every later call.
    /// </summary>
    private static int s_groundMask = -1;

    public static bool IsPlayerGrounded()
    {
        Transform playerRoot = GM.CurrentPlayerRoot;
        if (playerRoot == null)
        {
            // With no player root there is nothing to test, so the player counts as grounded.
            return true;
        }
        if (s_groundMask == -1)
        {
            s_groundMask = LayerMask.GetMask("Environment");
            if (s_groundMask == 0)
            {
                s_groundMask = ~(1 << 2); // everything but Ignore Raycast
            }
        }
        // The sphere starts 0.4 above the root and travels 0.5 down with radius 0.15, so it
        // reaches about 0.25 below the root. Hits on non-kinematic rigidbodies do not count as
        // ground.
        return Physics.SphereCast(playerRoot.position + Vector3.up * 0.4f, 0.15f, Vector3.down, out RaycastHit hit, 0.5f, s_groundMask, QueryTriggerInteraction.Ignore) && (hit.rigidbody == null || hit.rigidbody.isKinematic);
    }

    public void Shove(Vector3 offset)
    {
        m_pendingShove += offset;
    }

    public void Shake(float amount, float time)
    {
        if (amount <= 0f || time <= 0f)
        {
            return;
        }
        // A new shake replaces a running one instead of adding to it.
        m_shakeAmp = amount;
        m_shakeDur = time;
        m_shakeTime = time;
    }

    private void LateUpdate()
    {
        Transform playerRoot = GM.CurrentPlayerRoot;
        if (playerRoot == null || Gun == null)
        {
            m_hasLast = false;
            m_shakeOffset = Vector3.zero;
            return;
        }

        // Undo last frame's shake so it does not reach the movement delta or m_lastPos.
        playerRoot.position -= m_shakeOffset;
        m_shakeOffset = Vector3.zero;

        if (m_hasLast && Gun.IsFiring && Gun.IsHeld && Gun.GroundMoveMultiplier < 1f)
        {
            Vector3 delta = playerRoot.position - m_lastPos;
            delta.y = 0f;
            // Steps of 1 m or more in one frame are left alone. With a multiplier of 0.25, three
            // quarters of the step is taken back: a 0.2 m step becomes 0.05 m.
            if (delta.sqrMagnitude > 1e-8f && delta.sqrMagnitude < 1f && IsPlayerGrounded())
            {
                playerRoot.position -= delta * (1f - Mathf.Clamp01(Gun.GroundMoveMultiplier));
            }
        }
        if (m_pendingShove.sqrMagnitude > 1e-8f)
        {
            // Applied as an exponential decay; what has not been applied yet stays pending.
            Vector3 drip = m_pendingShove * (1f - Mathf.Exp(-25f * Time.deltaTime));
            playerRoot.position += drip;
            m_pendingShove -= drip;
        }
        if (m_shakeTime > 0f)
        {
            m_shakeTime -= Time.deltaTime;
            // Fade goes from 1 down to 0 over the shake; the 0.001 floor keeps the division
            // defined.
            float fade = Mathf.Clamp01(m_shakeTime / Mathf.Max(0.001f, m_shakeDur));
            m_shakeOffset = UnityEngine.Random.insideUnitSphere * m_shakeAmp * fade;
            playerRoot.position += m_shakeOffset;
        }

        // Stored without the shake, so next frame's delta only measures real movement.
        m_lastPos = playerRoot.position - m_shakeOffset;
        m_hasLast = true;
    }

    // Takes the current shake offset back off the player so it is not left behind.
    private void OnDisable()
    {
        Transform playerRoot = GM.CurrentPlayerRoot;
        if (playerRoot != null)
        {
            playerRoot.position -= m_shakeOffset;
        }
        m_shakeOffset = Vector3.zero;
        m_hasLast = false;
    }
}
