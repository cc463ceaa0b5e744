/*
 * Waits DelayTime seconds after Start, then attaches the target unit's object to a child transform
 * of this visual. The child is found by ParentPath, and the unit keeps its current offset from it.
 * The attach is tried once. The delay and path can be set through string properties.
 */
using UnityEngine;
using TangoSim;

public class VisGrabTarget : VisBehaviour
{
   public float DelayTime = 0.0f;
   public string ParentPath = "";

   float mStartTime = 0.0f;
   bool mGrabbed = false;

   public void Start()
   {
      mStartTime = Time.time;
      mGrabbed = false;
   }

   public void Update()
   {
      if (!mGrabbed)
      {
         float currTime = Time.time;
         float deltaTime = currTime - mStartTime;
         if (deltaTime >= DelayTime)
         {
            // The flag is set before the lookups, so if the unit, its object or the parent is
            // missing, the grab is dropped and not retried on later frames.
            mGrabbed = true;

            FVisUnit unit = FApp.VisWorld.GetVisUnit(TargetID.ID);
            if (unit == null)
               return;

            GameObject unitGO = unit.GO;
            if (unitGO == null)
               return;

            Transform parent = VisObject.GO.transform.Find(ParentPath);
            if (parent == null)
               return;

            FAttachPositionOnly attach = FUtil.GetOrCreateComponent<FAttachPositionOnly>(unitGO);
            attach.AttachTo = parent;
            attach.BillBoardTrackY = false;
            attach.Option = FAttachPositionOnly.Options.None;
            attach.TrackRotation = false;
            attach.VirtualAttachmentAutoKill = false;
            // The offset is the current world-space difference between the unit and the parent, so
            // the unit does not jump when it is attached.
            attach.Offset = unitGO.transform.position - parent.transform.position;
         }
      }
   }

   #region FVisBehaviour
   public override bool SetProperty(string propName, string value)
   {
      bool ret = false;
      if (propName == "DelayTime")
      {
         // An unparsable value gives 0, which makes the grab happen on the first Update; the
         // property still counts as handled.
         FParse.TryParseFloat(value, out DelayTime, 0.0f);
         ret = true;
      }
      else
      if (propName == "ParentPath")
      {
         ParentPath = value;
         ret = true;
      }
      else
      {
         // Any other property name is passed to the base behaviour, and its result is returned.
         ret = base.SetProperty(propName, value);
      }

      return ret;
   }
   #endregion
}
