// Stand-in for the game's held objects and hands (FistVR), written from what the mod calls.
// A hand holds one object: Grab starts the interaction, the hand's Update drives it every
// frame, Release ends it. The trigger is set on Input by the caller, as the controller
// would; every buzz is kept in Buzzes for a caller to count.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class FVRInteractiveObject : MonoBehaviour
    {
        public FVRViveHand m_hand;

        public bool IsHeld { get { return m_hand != null; } }

        public virtual void Awake() { }

        public virtual void BeginInteraction(FVRViveHand hand) { m_hand = hand; }

        public virtual void UpdateInteraction(FVRViveHand hand) { }

        public virtual void EndInteraction(FVRViveHand hand) { m_hand = null; }

        // Makes the holding hand let go.
        public void ForceBreakInteraction()
        {
            if (m_hand != null) m_hand.Release();
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public Rigidbody RootRigidbody;
        public List<FVRFireArmAttachmentMount> AttachmentMounts = new List<FVRFireArmAttachmentMount>();
        // What the attachments' interfaces registered on attach (the game's generic part).
        public List<FVRFireArmAttachment> Attachments = new List<FVRFireArmAttachment>();

        public override void Awake()
        {
            base.Awake();
            if (RootRigidbody == null) RootRigidbody = GetComponent<Rigidbody>();
        }

        // A held object is carried by the hand, not by physics; let go, it falls.
        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            if (RootRigidbody != null) RootRigidbody.isKinematic = true;
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            if (RootRigidbody != null) RootRigidbody.isKinematic = false;
        }

        public virtual bool HasStockPos() { return false; }
        public virtual Transform GetStockPos() { return null; }
        public virtual float GetRecoilZ() { return 0f; }
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        // Set by a stock's own OnAttach: the game's shoulder-stock handling of firearms.
        public bool HasActiveShoulderStock;
        public Transform StockPos;
    }

    public class FVRAlternateGrip : FVRInteractiveObject { }

    public sealed class HandInput
    {
        public bool TriggerPressed;
    }

    public sealed class BuzzPattern { }

    public sealed class HandBuzzer
    {
        public BuzzPattern Buzz_GunShot = new BuzzPattern();
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public HandBuzzer Buzzer = new HandBuzzer();
        public readonly List<BuzzPattern> Buzzes = new List<BuzzPattern>();
        public FVRInteractiveObject CurrentInteractable;

        public void Buzz(BuzzPattern pattern) { Buzzes.Add(pattern); }

        public void Grab(FVRInteractiveObject obj)
        {
            Release();
            CurrentInteractable = obj;
            obj.BeginInteraction(this);
        }

        public void Release()
        {
            FVRInteractiveObject obj = CurrentInteractable;
            if (obj == null) return;
            CurrentInteractable = null;
            obj.EndInteraction(this);
        }

        void Update()
        {
            if (CurrentInteractable != null) CurrentInteractable.UpdateInteraction(this);
        }
    }
}
