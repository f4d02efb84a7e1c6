/*
 * A hand-held physical object that fires the game's own ballistic rounds at a set rate while the
 * trigger is held, playing start, loop and stop sounds and adding spread, recoil, screen shake,
 * rumble and player pushback. UpdateInteraction drives it: the first press calls StartFiring,
 * FireOne runs each time the shot timer allows, and release or letting go calls StopFiring. The
 * stock and any muzzle device are found by scanning AttachmentMounts on each query, and they scale
 * spread, recoil and shake. Shouldering is tested by comparing the stock's rear point with two
 * estimated shoulder points below the head. Awake must run first, since it creates the audio
 * sources, recoil pose, flash effects and player-effects helper that firing uses.
 */
using System;
using UnityEngine;

/// <summary>Minimal FVRPhysicalObject that fires in your hand.</summary>
    public class GunshipMainGunFire : FistVR.FVRPhysicalObject
    {
        [Header("Gunship HMG")]
        public Transform MuzzlePos;
        public AudioClip StartClip, LoopClip, StopClip;
        [Tooltip("true (HMG): LoopClip loops while the trigger is held and stops on release, then StopClip plays. false (LMG): LoopClip restarts on every shot; on release it is cut off when the last shot ends and StopClip (the tail) plays from there.")]
        public bool LoopFireSound = true;
        [Tooltip("Loop mode only: how many shots LoopClip contains (LMG 26, 0 = off). When set, the fire rate is locked to the clip (shots / clip length) and releasing the trigger lets the current shot's sound finish (never cut mid-shot, and a tap always plays one full shot) before the tail plays.")]
        public int LoopClipShots = 0;

        [Header("Recoil - gun")]
        public FistVR.FVRAlternateGrip FrontGrip;
        [Tooltip("Shaders/HMGBoltLensing.shader: the tiny light-bending lens around each bolt's head. Must be assigned so it gets packed into the asset bundle; leave empty for no lens.")]
        public Shader BoltLensShader;

        [Tooltip("If set (e.g. a762_51), overrides RoundType by enum name")]
        public string RoundTypeName = "";
        public float RoundsPerSecond = 9.622f;
        public float SpreadDegrees = 2.6f;
        [Tooltip("Spread is multiplied by this while a stock is attached to the stock mount (0.05 = 95% tighter, near zero)")]
        public float StockSpreadMultiplier = 0.05f;
        public float MuzzleVelocityMultiplier = 1.0f;

        [Tooltip("Gun recoil (climb, drift, kickback, one-hand shove) is multiplied by this while a muzzle device is on the barrel mount (0.6 = 40% less)")]
        [Header("Barrel attachment (muzzle device: suppressor, brake, etc.)")]
        public float BarrelRecoilMultiplier = 0.6f;
        [Tooltip("Spread is multiplied by this while a muzzle device is on the barrel mount (1 = no change)")]
        public float BarrelSpreadMultiplier = 0.85f;
        [Tooltip("Screen shake is multiplied by this while a muzzle device is on the barrel mount")]
        public float BarrelShakeMultiplier  = 0.7f;
        [Tooltip("Metres in front of the attachment's muzzle point that shots start from, so they clear its colliders")]
        public float BarrelMuzzleClearance  = 0.03f;

        // ---- shoulder stock ------------------------------------------------
        [Header("Shoulder stock (this is not an FVRFireArm, so the game's own shoulder logic never runs)")]
        [Tooltip("With a stock attached, pull the gun toward your shoulder when you bring it up to your face, using the game's own virtual-stock anchoring like every other stocked gun (needs the game's Virtual Stock option on)")]
        public bool AnchorStockToShoulder = true;
        [Tooltip("How close (metres) the rear of the stock must be to your shoulder to count as shouldered")]
        public float ShoulderRadius = 0.20f;
        [Tooltip("Shoulder sits this far below the head (metres)")]
        public float ShoulderDrop   = 0.22f;
        [Tooltip("Shoulder sits this far out to each side of the head (metres)")]
        public float ShoulderSide   = 0.17f;
        [Tooltip("0-1: how much of the stock's recoil/spread benefit you get when it is attached but NOT against your shoulder (1 = full)")]
        public float UnshoulderedStockEffect = 0.35f;
        [Tooltip("Extra multiplier on gun kickback (backwards travel) and screen shake while shouldered - the shoulder soaks it up")]
        public float ShoulderedCushion = 0.40f;

        [Header("Recoil - per-shot kick (two-handed HMG, and the LMG always)")]
        [Tooltip("Overall strength of the kick and shake (HMG 1, LMG lower)")]
        public float KickStrength    = 1.0f;
        [Tooltip("Metres the gun is shoved back along the barrel per shot (peak)")]
        public float KickBack        = 0.04f;
        [Tooltip("Metres the gun drops per shot (peak)")]
        public float KickDrop        = 0.008f;
        [Tooltip("Degrees the muzzle dips per shot (peak)")]
        public float KickDipDegrees  = 1.5f;
        [Tooltip("Random shake per shot, degrees (+/-) of pitch, yaw and roll")]
        public float ShakePitch      = 2.2f;
        public float ShakeYaw        = 2.2f;
        public float ShakeRoll       = 3.5f;
        [Tooltip("Random positional shake per shot, metres (+/-)")]
        public float ShakePosition   = 0.004f;
        [Tooltip("How fast the gun springs back to rest (1/s). Higher fire rates need higher values to settle between shots (HMG 60, LMG 75)")]
        public float KickReturnSpeed = 60.0f;

        [Header("Controller rumble")]
        public bool  RumbleOnFire    = true;
        public float RecoilPitchPerShot = 9.0f;
        public float RecoilYawPerShot   = 0.65f;
        public float RecoilMaxPitch     = 15.0f;
        public float RecoilMaxYaw       = 4.0f;
        public float RecoilKickback     = 0.018f;
        public float RecoilMaxKickback  = 0.10f;
        public float RecoilAttack       = 35.0f;
        public float RecoilRecovery     = 2.6f;
        public float OneHandRecoilMultiplier = 3.0f;
        [Tooltip("Gun recoil is multiplied by this while a stock is attached to the stock mount (0.35 = 65% less)")]
        public float StockRecoilMultiplier = 0.35f;

        [Header("Recoil - one-handed (no front grip held)")]
        [Tooltip("true (HMG): one-handing flings the muzzle up, shoves you back and throws the gun. false (LMG): only OneHandRecoilMultiplier applies.")]
        public bool  OneHandFlings     = true;
        public float OneHandPitchPerShot = 22.0f;
        public float OneHandMaxPitch     = 90.0f;
        public float OneHandPushback     = 4.0f;
        public float OneHandShove        = 0.10f;
        public int   OneHandEjectShots   = 6;
        public float OneHandEjectSpeed   = 5.0f;
        public float OneHandEjectSpin    = 12.0f;
        [Tooltip("Spread is multiplied by this when one-handing (1 = no change)")]
        public float OneHandSpreadMultiplier = 1.0f;
        [Tooltip("Non-flinging guns (LMG) only: degrees the muzzle climbs per one-handed shot. Eases back down when you stop or grab the front grip. 0 = off")]
        public float OneHandClimbPerShot = 0.0f;
        [Tooltip("Non-flinging guns (LMG) only: the most the muzzle can climb one-handed (degrees)")]
        public float OneHandClimbMax     = 0.0f;

        [Header("Recoil - player")]
        public float AirPushback   = 1.35f;
        public float GroundMoveMultiplier = 0.5f;
        public bool  GroundLiftoff = true;
        public float GroundLiftoffMinDown = 0.75f;
        public float ScreenShakeAmount = 0.012f;
        public float ScreenShakeTime   = 0.10f;

        [Header("Muzzle Flash")]
        public bool  UseMuzzleFlash = true;
        public float FlashSize      = 2.0f;
        public float FlashIntensity = 1.0f;
        public Color FlashColor     = new Color(1.0f, 0.72f, 0.30f, 1.0f);

        [Tooltip("Fire H3VR's own muzzle flash particle prefabs (the same ones the stock firearms use)")]
        public bool UseVisualFlash = true;
        [Tooltip("Which stock H3VR muzzle effects to fire each shot (F_* = flash, Smoke_* = smoke)")]
        public FistVR.MuzzleEffectEntry[] FlashEffects = new[] {FistVR.MuzzleEffectEntry.F_LargeFlashLineThrown};
        [Tooltip("Size variant of the stock muzzle effect (Subdued, Standard, Large, Huge, Oversize)")]
        public FistVR.MuzzleEffectSize   FlashEffectSize = FistVR.MuzzleEffectSize.Huge;

        [Header("Combine Tracer (recreated from GMod 'Combine Tracers Rework', cmb_tracers_rework.pcf)")]
        public bool    UsePulseBolts      = true;
        public float   BoltLength         = 8.13f;
        public float   BoltWidth          = 0.15f;
        public float   BoltDistanceWidth  = 0.001f;
        public float   BoltLightRange     = 0f;
        public float   BoltLightIntensity = 1.5f;
        public bool    TracerSmoke        = true;
        public bool    TracerSparks       = true;
        public bool    TracerGlow         = true;

        [System.NonSerialized] public PulseBoltLook Look = new PulseBoltLook();
        public FistVR.FireArmRoundType  RoundType  = FistVR.FireArmRoundType.a556x45NATO_Link;
        public FistVR.FireArmRoundClass RoundClass = FistVR.FireArmRoundClass.FMJBulk;

        public static readonly bool EnableBoltDebugWindow = false;

        /// <summary>
        /// m_oneShot plays StartClip and StopClip as one-shots and m_loop carries LoopClip; both
        /// are added in Awake.
        /// </summary>
        AudioSource m_oneShot, m_loop;
        /// <summary>
        /// Cached projectile prefab, filled lazily by GetProjectilePrefab; it stays null until a
        /// lookup succeeds, so a failed lookup is retried on every shot.
        /// </summary>
        GameObject  m_projectilePrefab;
        bool        m_isFiring;
        /// <summary>
        /// Time.time at which the next shot may fire. StartFiring sets it to now so the first press
        /// fires at once, and in per-shot sound mode StopFiring uses it to time the tail.
        /// </summary>
        float       m_nextShot;

        public bool IsFiring { get { return m_isFiring; } }
        HMGMuzzleFlashFX m_flashFX;
        HMGPlayerEffects m_playerFX;
        HMGRecoilPose    m_recoilPose;
        /// <summary>
        /// Consecutive one-handed shots on a flinging gun; StopFiring, Eject and any two-handed or
        /// non-flinging shot reset it to zero.
        /// </summary>
        int              m_oneHandShots;
        /// <summary>
        /// Set by ApplyRecoil and consumed at the end of UpdateInteraction, so the gun is thrown
        /// after the shot's work is done rather than partway through FireOne.
        /// </summary>
        bool             m_ejectPending;
        /// <summary>
        /// Pending EndShotSound coroutine. StartFiring stops it, so a quick tap-release-tap does
        /// not play the tail over renewed fire.
        /// </summary>
        Coroutine        m_shotTailRoutine;
        /// <summary>
        /// Cache for GetStockPos: the stock whose anchor was resolved, plus that anchor. Both are
        /// rebuilt when the stock changes or the anchor is destroyed.
        /// </summary>
        FistVR.AttachableStock m_anchorStock;
        Transform              m_anchorPoint;

        public override void Awake()
        {
            base.Awake();
            m_oneShot = gameObject.AddComponent<AudioSource>();
            // Both sources are fully 3D, with a rolloff from 5 m to 400 m.
            m_oneShot.spatialBlend = 1f; m_oneShot.playOnAwake = false;
            m_oneShot.minDistance = 5f; m_oneShot.maxDistance = 400f;
            m_loop = gameObject.AddComponent<AudioSource>();
            // The loop flag follows LoopFireSound; in per-shot mode the same clip is rewound
            // manually by PlayShotSound instead.
            m_loop.spatialBlend = 1f; m_loop.playOnAwake = false; m_loop.loop = LoopFireSound;
            m_loop.clip = LoopClip;
            // Locks the fire rate to the clip, overriding the inspector value: for example, 26
            // shots in a 2.6 s clip gives 10 rounds per second.
            if (LoopFireSound && LoopClipShots > 0 && LoopClip != null)
                RoundsPerSecond = LoopClipShots / LoopClip.length;
            m_loop.minDistance = 5f; m_loop.maxDistance = 400f;
            // Falls back to the object's own transform so that FireOne and the flash always have a
            // muzzle.
            if (MuzzlePos == null) MuzzlePos = transform;
            if (EnableBoltDebugWindow) HMGDebugWindow.Register(this);

            if (!string.IsNullOrEmpty(RoundTypeName))
            {
                // Enum.Parse throws on a name that is not a member, and the catch then keeps the
                // inspector RoundType.
                try { RoundType = (FistVR.FireArmRoundType)Enum.Parse(typeof(FistVR.FireArmRoundType), RoundTypeName); }
                catch (Exception) { Debug.LogWarning("GunshipLMG: unknown round type " + RoundTypeName); }
            }
            m_recoilPose = HMGRecoilPose.Create(this);
            if (UseVisualFlash) m_flashFX = HMGMuzzleFlashFX.Create(MuzzlePos, FlashEffects, FlashEffectSize);
            // The player-effects object is parented under the gun, so it is destroyed along with
            // it.
            GameObject fxGo = new GameObject("HMG_PlayerEffects");
            fxGo.transform.SetParent(transform, false);
            m_playerFX = fxGo.AddComponent<HMGPlayerEffects>();
            m_playerFX.Gun = this;
        }

        GameObject GetProjectilePrefab()
        {
            if (m_projectilePrefab != null) return m_projectilePrefab;
            // Resolves the game's round for RoundType and RoundClass through AM and takes its
            // BallisticProjectilePrefab. Any missing step returns null, and FireOne then skips the
            // shot without effect.
            var fvrObj = FistVR.AM.GetRoundSelfPrefab(RoundType, RoundClass);
            if (fvrObj == null) return null;
            var go = fvrObj.GetGameObject();
            if (go == null) return null;
            var round = go.GetComponent<FistVR.FVRFireArmRound>();
            if (round != null) m_projectilePrefab = round.BallisticProjectilePrefab;
            return m_projectilePrefab;
        }

        public override void UpdateInteraction(FistVR.FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            // Runs every frame while the gun is held.
            if (hand.Input.TriggerPressed)
            {
                if (!m_isFiring) StartFiring();
                // At most one shot is fired per call, so the rate cannot exceed the frame rate.
                // The next shot is scheduled from the current time rather than accumulated, so
                // frame jitter delays shots instead of letting them catch up. At 9.622 rps the
                // interval is about 0.104 s, and the 0.1 floor caps the interval at 10 s for a
                // zero or negative rate.
                if (Time.time >= m_nextShot)
                {
                    m_nextShot = Time.time + 1f / Mathf.Max(0.1f, RoundsPerSecond);
                    FireOne();
                    // LoopFireSound clips run continuously; restart per shot otherwise
                    if (!LoopFireSound) PlayShotSound();
                }
            }
            else if (m_isFiring)
            {
                StopFiring();
            }

            // Eject runs after input handling because it breaks the hand's interaction.
            if (m_ejectPending) Eject();
        }

        void Eject()
        {
            // Clears the one-handed state first, so the next grab starts counting from zero.
            m_ejectPending = false;
            m_oneHandShots = 0;
            Vector3 back = BackDirection();
            // The gun is released from the hand before its velocity is set; making it
            // non-kinematic lets physics carry the throw.
            ForceBreakInteraction();
            Rigidbody rb = RootRigidbody;
            if (rb != null)
            {
                rb.isKinematic       = false;
                // A speed of 5 gives 5 m/s horizontally backwards plus 2.5 m/s upwards.
                rb.velocity          = back * OneHandEjectSpeed + Vector3.up * (OneHandEjectSpeed * 0.5f);
                rb.angularVelocity   = UnityEngine.Random.onUnitSphere * OneHandEjectSpin;
            }
        }

        Vector3 BackDirection()
        {
            // Uses the gun's horizontal backwards direction. If the barrel points nearly straight
            // up or down (horizontal part shorter than 0.1), it uses the camera's instead, and
            // world back as a last resort.
            Vector3 back = -transform.forward;
            back.y = 0f;
            if (back.sqrMagnitude < 0.01f)
            {
                Camera cam = Camera.main;
                if (cam != null) { back = -cam.transform.forward; back.y = 0f; }
            }
            if (back.sqrMagnitude < 0.0001f) back = Vector3.back;
            return back.normalized;
        }

        public override void EndInteraction(FistVR.FVRViveHand hand)
        {
            // Stops before the base call, so a gun dropped mid-burst still gets its sound ending.
            if (m_isFiring) StopFiring();
            base.EndInteraction(hand);
        }

        void StartFiring()
        {
            m_isFiring = true;
            // Cancels any pending tail from the previous release.
            if (m_shotTailRoutine != null) { StopCoroutine(m_shotTailRoutine); m_shotTailRoutine = null; }
            m_nextShot = Time.time;
            if (StartClip != null) m_oneShot.PlayOneShot(StartClip);
            if (LoopFireSound && m_loop.clip != null) m_loop.Play();
        }

        void StopFiring()
        {
            m_isFiring = false;
            m_oneHandShots = 0;
            if (LoopFireSound)
            {
                // LMG: cut LoopClip off at the end of the current shot, then
                // play the tail (StopClip) from there. HMG: stop and play it.
                if (LoopClipShots > 0 && m_loop.clip != null && m_loop.isPlaying)
                {
                    // For example, a 2.6 s clip with 26 shots gives 0.1 s per shot. At playback
                    // time 1.23 s, 1.23 % 0.1 = 0.03, so the current shot's sound runs another
                    // 0.07 s before the tail.
                    float perShot = m_loop.clip.length / LoopClipShots;
                    float remaining = perShot - (m_loop.time % perShot);
                    if (m_shotTailRoutine != null) StopCoroutine(m_shotTailRoutine);
                    m_shotTailRoutine = StartCoroutine(EndShotSound(remaining));
                }
                else
                {
                    m_loop.Stop();
                    if (StopClip != null) m_oneShot.PlayOneShot(StopClip);
                }
            }
            else
            {
                if (m_shotTailRoutine != null) StopCoroutine(m_shotTailRoutine);
                // Per-shot mode waits until the moment the next shot would have fired, which is
                // the end of the current shot interval, then stops the clip and plays the tail.
                m_shotTailRoutine = StartCoroutine(EndShotSound(Mathf.Max(0f, m_nextShot - Time.time)));
            }
        }

        System.Collections.IEnumerator EndShotSound(float delay)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);
            m_shotTailRoutine = null;
            // If firing has resumed during the wait, the tail is skipped and the running sound is
            // left alone.
            if (m_isFiring) yield break;
            m_loop.Stop();
            if (StopClip != null) m_oneShot.PlayOneShot(StopClip);
        }

        void PlayShotSound()
        {
            if (m_loop.clip == null) return;
            // Stop, rewind and play, so every shot restarts LoopClip from its beginning.
            m_loop.Stop(); m_loop.time = 0f; m_loop.Play();
        }

        void FireOne()
        {
            GameObject prefab = GetProjectilePrefab();
            if (prefab == null) return;

            Transform gunMuzzle = GetCurrentMuzzle();
            // hasDevice is true only when GetCurrentMuzzle returned a device's own muzzle point.
            bool hasDevice = gunMuzzle != MuzzlePos;
            Vector3 spawnPos = gunMuzzle.position + (hasDevice ? gunMuzzle.forward * BarrelMuzzleClearance : Vector3.zero);

            Vector3 dir = gunMuzzle.forward;
            // Spread multiplies the stock, device and one-hand factors: for example, 2.6 × 0.05
            // (shouldered stock) × 0.85 (device) ≈ 0.11 degrees.
            float spread = SpreadDegrees * StockFactor(StockSpreadMultiplier)
                         * (hasDevice ? BarrelSpreadMultiplier : 1f)
                         * (IsTwoHanded() ? 1f : OneHandSpreadMultiplier);
            if (spread > 0f)
                dir = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), gunMuzzle.forward)
                      * Quaternion.AngleAxis(UnityEngine.Random.Range(0f, spread), gunMuzzle.right) * dir;

            GameObject go = UnityEngine.Object.Instantiate(prefab, spawnPos, Quaternion.LookRotation(dir));
            var bp = go.GetComponent<FistVR.BallisticProjectile>();

            // The bolt look is applied before Fire, so the tracer exists from the projectile's
            // first frame.
            if (UsePulseBolts) ApplyPulseLook(go, dir);

            if (bp != null)
                bp.Fire(bp.MuzzleVelocityBase * MuzzleVelocityMultiplier, dir, null, true);

            if (UseMuzzleFlash)
                FistVR.FXM.InitiateMuzzleFlash(spawnPos, dir, FlashIntensity, FlashColor, FlashSize);
            if (UseVisualFlash && m_flashFX != null)
                m_flashFX.Flash(hasDevice ? gunMuzzle : null, spawnPos);

            // Recoil uses the spread direction, so the pushback matches the actual shot.
            ApplyRecoil(dir);
        }

        bool IsTwoHanded()
        {
            return FrontGrip != null && FrontGrip.IsHeld;
        }

        void ApplyRecoil(Vector3 shotDir)
        {
            // Pushes the player opposite the shot when airborne, or when GroundLiftoff is on and
            // the shot points steeply down; a downward component of at least 0.75 is about 48.6
            // degrees below horizontal.
            if (FistVR.GM.CurrentMovementManager != null)
            {
                bool  grounded = HMGPlayerEffects.IsPlayerGrounded();
                bool  slide    = GroundLiftoff && (-shotDir.y) >= GroundLiftoffMinDown;
                if (!grounded || slide)
                    if (AirPushback > 0f) FistVR.GM.CurrentMovementManager.Blast(-shotDir, AirPushback, false);
            }

            float deviceRecoil = HasBarrelDevice() ? BarrelRecoilMultiplier : 1f;
            float deviceShake  = HasBarrelDevice() ? BarrelShakeMultiplier  : 1f;

            if (m_playerFX != null)
                m_playerFX.Shake(ScreenShakeAmount * deviceShake * (IsShouldered() ? ShoulderedCushion : 1f), ScreenShakeTime);

            bool twoHanded  = IsTwoHanded();
            // For example, an unshouldered stock gives Lerp(1, 0.35, 0.35) = 0.7725. With a 0.6
            // device this becomes 0.4635, and one-handed ×3 gives a total of 1.3905.
            float gunRecoil = StockFactor(StockRecoilMultiplier) * deviceRecoil;
            float totalMult = (twoHanded ? 1f : OneHandRecoilMultiplier) * gunRecoil;

            if (m_recoilPose != null)
                m_recoilPose.Kick(totalMult, !twoHanded, gunRecoil);
            Rumble();

            // A two-handed or non-flinging shot ends the one-handed sequence, so the eject count
            // never carries across grips.
            if (twoHanded || !OneHandFlings)
            {
                m_oneHandShots = 0;
                return;
            }

            // one-handed, flinging gun: the gun and your body get thrown
            // backwards - scaled by stock and barrel device
            Vector3 back = BackDirection();
            // The body blast and the gun shove both go horizontally backwards, scaled by the stock
            // and device factor but not the one-hand multiplier.
            if (FistVR.GM.CurrentMovementManager != null && OneHandPushback > 0f)
                FistVR.GM.CurrentMovementManager.Blast(back, OneHandPushback * gunRecoil, false);
            if (m_playerFX != null && OneHandShove > 0f)
                m_playerFX.Shove(back * (OneHandShove * gunRecoil));

            m_oneHandShots++;
            // With OneHandEjectShots at 6, the sixth straight one-handed shot throws the gun,
            // roughly 0.52 s into a burst at 9.622 rps.
            if (m_oneHandShots >= OneHandEjectShots) m_ejectPending = true;
        }

        void Rumble()
        {
            if (!RumbleOnFire) return;
            FistVR.FVRViveHand main = m_hand;
            BuzzHand(main);
            // The front grip is buzzed only when a different hand holds it, so one hand is never
            // buzzed twice.
            if (FrontGrip != null && FrontGrip.IsHeld && FrontGrip.m_hand != main)
                BuzzHand(FrontGrip.m_hand);
        }

        static void BuzzHand(FistVR.FVRViveHand hand)
        {
            // Does nothing when the hand or its buzzer data is missing.
            if (hand == null || hand.Buzzer == null || hand.Buzzer.Buzz_GunShot == null) return;
            hand.Buzz(hand.Buzzer.Buzz_GunShot);
        }

        public override bool HasStockPos()
        {
            // A stock position is reported only when anchoring is enabled and a stock is attached.
            return AnchorStockToShoulder && GetStockPos() != null;
        }

        public override Transform GetStockPos()
        {
            if (!AnchorStockToShoulder) return null;
            FistVR.AttachableStock st = GetStock();
            if (st == null) return null;
            // The stock's own Point_Stock is preferred when it has one.
            if (st.Point_Stock != null) return st.Point_Stock;

            if (m_anchorStock != st || m_anchorPoint == null)
            {
                m_anchorStock = st;
                // An existing anchor child is reused by name, so re-attaching the same stock does
                // not create duplicates.
                m_anchorPoint = st.transform.Find("HMG_StockAnchor");
                if (m_anchorPoint == null)
                {
                    m_anchorPoint = new GameObject("HMG_StockAnchor").transform;
                    m_anchorPoint.SetParent(st.transform, false);
                    // The world position is set after parenting, so the anchor stays fixed at the
                    // stock's rear as the stock moves.
                    m_anchorPoint.position = StockRearPoint(st);
                }
            }
            return m_anchorPoint;
        }

        public override float GetRecoilZ()
        {
            // Reports the recoil pose's current backwards offset, or zero before the pose exists.
            return m_recoilPose != null ? m_recoilPose.BackOffset : 0f;
        }

        /// <summary>Multiplier for an effect that gets full strength (fullMult) only when the stock is actually shouldered.</summary>
        float StockFactor(float fullMult)
        {
            // With no stock the result is 1, leaving the effect unchanged.
            FistVR.AttachableStock st = GetStock();
            if (st == null) return 1f;
            float w = IsShouldered(st) ? 1f : Mathf.Clamp01(UnshoulderedStockEffect);
            // Shouldered gives fullMult itself; otherwise the weight is UnshoulderedStockEffect
            // clamped to 0–1, so 0.35 with fullMult 0.05 gives Lerp(1, 0.05, 0.35) = 0.6675.
            return Mathf.Lerp(1f, fullMult, w);
        }

        /// <summary>Extra multiplier for the gun's own backwards kickback travel (screen shake handles its own)</summary>
        public float KickbackCushion()
        {
            return IsShouldered() ? ShoulderedCushion : 1f;
        }

        /// <summary>Whether the rear of the attached stock is within ShoulderRadius
        /// of either shoulder; both lateral positions are tried since the stock
        /// can be shouldered on either side</summary>
        public bool IsShouldered()
        {
            return IsShouldered(GetStock());
        }

        bool IsShouldered(FistVR.AttachableStock st)
        {
            // Without a player body or head, the gun is never treated as shouldered.
            if (st == null || FistVR.GM.CurrentPlayerBody == null || FistVR.GM.CurrentPlayerBody.Head == null) return false;
            Transform head  = FistVR.GM.CurrentPlayerBody.Head;
            Vector3   rear  = StockRearPoint(st);
            Vector3   shoulderMid = head.position - Vector3.up * ShoulderDrop;
            // The head's right vector is flattened, so tilting the head does not raise or lower
            // the shoulder points.
            Vector3   right = head.right;
            right.y = 0f;
            if (right.sqrMagnitude < 0.0001f) right = Vector3.right;
            right.Normalize();
            // Squared distances avoid a square root: a radius of 0.2 m compares against 0.04.
            float r2 = ShoulderRadius * ShoulderRadius;
            return (rear - (shoulderMid + right * ShoulderSide)).sqrMagnitude <= r2
                || (rear - (shoulderMid - right * ShoulderSide)).sqrMagnitude <= r2;
        }

        // The stock's rear point: its most rearward (backwards-facing) mesh
        // point along the gun's long axis, measured from the renderers'
        // bounds rather than the stock's pivot.
        Vector3 StockRearPoint(FistVR.AttachableStock st)
        {
            Vector3 rearDir   = -transform.forward;
            Vector3 bestPoint = st.transform.position;
            float   best      = Vector3.Dot(bestPoint, rearDir);
            // For each renderer, including inactive ones, the bounds corner farthest along rearDir
            // is the candidate, and the farthest corner overall wins.
            foreach (Renderer r in st.GetComponentsInChildren<Renderer>(true))
            {
                Bounds b = r.bounds;
                Vector3 e = b.extents;
                Vector3 cand = b.center + new Vector3(Mathf.Sign(rearDir.x) * e.x,
                                                      Mathf.Sign(rearDir.y) * e.y,
                                                      Mathf.Sign(rearDir.z) * e.z);
                float s = Vector3.Dot(cand, rearDir);
                if (s > best) { best = s; bestPoint = cand; }
            }
            Vector3 stPos = st.transform.position;
            // The result lies on the rear axis through the stock's pivot, clamped so it is never
            // in front of the pivot.
            return stPos + rearDir * Mathf.Max(0f, Vector3.Dot(bestPoint - stPos, rearDir));
        }

        // ---------------------------------------------------------------
        // Barrel attachment (muzzle device) support

        public FistVR.MuzzleDevice GetMuzzleDevice()
        {
            // Returns the first MuzzleDevice found, scanning mounts and then their attachments in
            // list order, skipping null mounts and lists.
            if (AttachmentMounts == null) return null;
            for (int i = 0; i < AttachmentMounts.Count; i++)
            {
                FistVR.FVRFireArmAttachmentMount mount = AttachmentMounts[i];
                if (mount == null || mount.AttachmentsList == null) continue;
                for (int j = 0; j < mount.AttachmentsList.Count; j++)
                {
                    FistVR.MuzzleDevice device = mount.AttachmentsList[j] as FistVR.MuzzleDevice;
                    if (device != null) return device;
                }
            }
            return null;
        }

        public bool HasBarrelDevice()
        {
            return GetMuzzleDevice() != null;
        }

        /// <summary>The attached muzzle device's Muzzle point, else our MuzzlePos</summary>
        public Transform GetCurrentMuzzle()
        {
            FistVR.MuzzleDevice device = GetMuzzleDevice();
            if (device != null && device.Muzzle != null) return device.Muzzle;
            return MuzzlePos;
        }

        FistVR.AttachableStock GetStock()
        {
            if (AttachmentMounts == null) return null;
            for (int i = 0; i < AttachmentMounts.Count; i++)
            {
                FistVR.FVRFireArmAttachmentMount mount = AttachmentMounts[i];
                if (mount == null || mount.AttachmentsList == null) continue;
                for (int j = 0; j < mount.AttachmentsList.Count; j++)
                {
                    FistVR.FVRFireArmAttachment att = mount.AttachmentsList[j];
                    // The stock is found through the attachment's AttachmentInterface rather than
                    // the attachment itself.
                    FistVR.AttachableStock st = att != null ? att.AttachmentInterface as FistVR.AttachableStock : null;
                    if (st != null) return st;
                }
            }
            return null;
        }

        public bool HasStockAttached()
        {
            if (AttachmentMounts == null) return false;
            for (int i = 0; i < AttachmentMounts.Count; i++)
            {
                FistVR.FVRFireArmAttachmentMount mount = AttachmentMounts[i];
                if (mount == null || mount.AttachmentsList == null) continue;
                for (int j = 0; j < mount.AttachmentsList.Count; j++)
                {
                    FistVR.FVRFireArmAttachment att = mount.AttachmentsList[j];
                    // Uses the same test as GetStock but only reports whether a stock exists.
                    if (att != null && att.AttachmentInterface is FistVR.AttachableStock) return true;
                }
            }
            return false;
        }

        // ---------------------------------------------------------------
        // Combine pulse-bolt look

        void ApplyPulseLook(GameObject go, Vector3 dir)
        {
            // hide the round mesh - the FX/light give a clean electric bolt
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) r.enabled = false;

            // Builds the tracer effect on the projectile, reading its settings from this gun.
            CombineTracerFX.Create(go.transform, dir, this);

            // A light is added only for a positive range, and the default range of 0 adds none.
            if (BoltLightRange > 0f)
            {
                Light lt = go.AddComponent<Light>();
                lt.type         = LightType.Point;
                lt.color        = Look.BoltColor;
                lt.range        = BoltLightRange;
                lt.intensity    = BoltLightIntensity;
                lt.shadows      = LightShadows.None;
            }

        }

    }
