// Stand-in for the game's attachment system (FistVR), written from what the mod calls and
// patches. An attachment joins a mount only if the mount's isMountableOn allows it (here the
// game's own check: the mount is free), then its interface's OnAttach runs; detaching
// undoes that and runs OnDetach. Harmony patches isMountableOn and the stock's
// OnAttach/OnDetach, so those are never inlined.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace FistVR
{
    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
        public FVRPhysicalObject Parent;
        public List<FVRFireArmAttachment> AttachmentsList = new List<FVRFireArmAttachment>();
        public bool ParentToThis;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool isMountableOn(FVRFireArmAttachment possibleAttachment)
        {
            return AttachmentsList.Count == 0;
        }

        // A mount on an attachment belongs to whatever that attachment is mounted on.
        public FVRFireArmAttachmentMount GetRootMount()
        {
            FVRFireArmAttachment att = Parent as FVRFireArmAttachment;
            return att != null && att.curMount != null ? att.curMount.GetRootMount() : this;
        }
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        public FVRFireArmAttachmentInterface AttachmentInterface;
        public FVRFireArmAttachmentMount curMount;

        public void AttachToMount(FVRFireArmAttachmentMount mount)
        {
            if (curMount != null || !mount.isMountableOn(this)) return;
            mount.AttachmentsList.Add(this);
            curMount = mount;
            transform.SetParent(mount.ParentToThis ? mount.transform : mount.Parent.transform);
            transform.position = mount.transform.position;
            transform.rotation = mount.transform.rotation;
            if (AttachmentInterface != null) AttachmentInterface.OnAttach();
        }

        public void DetachFromMount()
        {
            if (curMount == null) return;
            if (AttachmentInterface != null) AttachmentInterface.OnDetach();
            curMount.AttachmentsList.Remove(this);
            curMount = null;
            transform.SetParent(null);
        }
    }

    public class FVRFireArmAttachmentInterface : FVRInteractiveObject
    {
        public FVRFireArmAttachment Attachment;

        // The generic part: the attachment is registered with what it is mounted on.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnAttach()
        {
            Attachment.curMount.Parent.Attachments.Add(Attachment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnDetach()
        {
            Attachment.curMount.Parent.Attachments.Remove(Attachment);
        }
    }

    public class AttachableStock : FVRFireArmAttachmentInterface
    {
        public Transform Point_Stock;

        // The firearm's shoulder-stock work: the mount's parent is taken to be a firearm.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnAttach()
        {
            base.OnAttach();
            FVRFireArm fireArm = (FVRFireArm)Attachment.curMount.Parent;
            fireArm.HasActiveShoulderStock = true;
            fireArm.StockPos = Point_Stock;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnDetach()
        {
            base.OnDetach();
            FVRFireArm fireArm = (FVRFireArm)Attachment.curMount.Parent;
            fireArm.HasActiveShoulderStock = false;
            fireArm.StockPos = null;
        }
    }

    public class MuzzleDevice : FVRFireArmAttachment
    {
        public Transform Muzzle;
    }

    public class Suppressor : MuzzleDevice { }
}
