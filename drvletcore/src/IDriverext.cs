/*
 * Declares the contract between drvlet-core and a drvlet, along with the callback signatures the
 * two sides pass to each other. Interfaceopen receives three things: the task by reference, a
 * DelegateData holding hook slots, and a callback for writing text back to the caller.
 * LoadDriverEntry yields the entry delegate through an out parameter, and GetTask and GetReply
 * move task and reply strings together with a data object. DelegateData pairs every hook for ADF
 * and flatbed, with each slot defaulting to null, in string-based and nint-based forms.
 */
using System;
using System.Runtime.InteropServices;

namespace drvletcore
{
  // drvlet-core side representation of the Interface structure defined in HippoDrvletInterface.h
  public interface IDriverext
  {
    // ------------------------------------------
    //   Every hippo drvlet must implement a method with this signature.
    //   These are the methods inside HippoDrvlet.h
    //   If a method is not implemented, then null shall be assigned.
    // ------------------------------------------
    public void Interfaceopen(
        ref string a_szTask,
        ref DelegateData a_delegatedata,
        in DelegateWriteToCaller a_delegatewritetocaller
    );
    public void Interfaceclose();
    /// <summary>
    /// The bool reports success, and the delegate arrives through the out parameter, so callers
    /// should check the result before invoking it.
    /// </summary>
    public bool LoadDriverEntry(out AppDriverInterface.DelegateDriverEntry a_delegatedriverentry);
    public void FreeDriverEntry();
    /// <summary>
    /// The task is passed by ref so the implementation can rewrite it, while a_objData is out and
    /// must be assigned by the implementation; GetReply takes an object by value.
    /// </summary>
    public bool GetTask(ref string a_szTask, out object a_objData);
    public bool GetReply(ref string a_szReply, object  a_objData);


    // ------------------------------------------
    //
    // ------------------------------------------
    public class DelegateData
    {
      /// <summary>
      /// These are the pre and post hooks around the device manager entry, one pair for ADF and one
      /// for flatbed.
      /// </summary>
      public DelegatePreDevicemanagerEntry DelegatePreDevicemanagerEntryAdf = null;
      public DelegatePostDevicemanagerEntry DelegatePostDevicemanagerEntryAdf = null;
      public DelegatePreDevicemanagerEntry DelegatePreDevicemanagerEntryFlatbed = null;
      public DelegatePostDevicemanagerEntry DelegatePostDevicemanagerEntryFlatbed = null;
     
      /// <summary>
      /// These slots use the only delegate type here marked as a Cdecl UnmanagedFunctionPointer,
      /// which exchanges nint pointers so it can be marshalled to or from a native function
      /// pointer.
      /// </summary>
      public DelegateDrvletDevicemanagerEntry DelegateDrvletDevicemanagerEntryAdfCs = null;
      public DelegateDrvletDevicemanagerEntry DelegateDrvletDevicemanagerEntryFlatbedCs = null;
      
      public DelegateDrvletDevicemanagerEntry DelegateDevicemanagerEntryAdfCpp = null;
      public DelegateDrvletDevicemanagerEntry DelegateDevicemanagerEntryFlatbedCpp = null;
     
      
      /// <summary>
      /// These are string-based modifiers: the pre form maps a task string to a string, and the
      /// post form receives both task and reply and returns a string.
      /// </summary>
      public DelegatePreHippoTaskModifier DelegatePreHippoTaskModifierAdfCs = null;
      public DelegatePreHippoTaskModifier DelegatePreHippoTaskModifierFlatbedCs = null;
      public DelegatePostHippoReplyModifier DelegatePostHippoReplyModifierAdfCs = null;
      public DelegatePostHippoReplyModifier DelegatePostHippoReplyModifierFlatbedCs = null;

      /// <summary>
      /// These are nint counterparts of the modifiers above, taking raw pointers instead of managed
      /// strings.
      /// </summary>
      public DelegatePreHippoTaskModifierIntptr DelegatePreHippoTaskModifierAdfCsIntptr = null;
      public DelegatePreHippoTaskModifierIntptr DelegatePreHippoTaskModifierFlatbedCsIntptr = null;
      public DelegatePostHippoReplyModifierIntptr DelegatePostHippoReplyModifierAdfCsIntptr = null;
      public DelegatePostHippoReplyModifierIntptr DelegatePostHippoReplyModifierFlatbedCsIntptr = null;

      /// <summary>
      /// This second set reuses the Hippo modifier delegate types and is again split by ADF/flatbed
      /// and by string/nint.
      /// </summary>
      public DelegatePreHippoTaskModifier DelegatePreDrvletLexexeTaskModifierAdfCs = null;
      public DelegatePreHippoTaskModifier DelegatePreDrvletLexexeTaskModifierFlatbedCs = null;
      public DelegatePostHippoReplyModifier DelegatePostDrvletLexexeReplyModifierAdfCs = null;
      public DelegatePostHippoReplyModifier DelegatePostDrvletLexexeReplyModifierFlatbedCs = null;
      public DelegatePreHippoTaskModifierIntptr DelegatePreDrvletLexexeTaskModifierAdfCsIntptr = null;
      public DelegatePreHippoTaskModifierIntptr DelegatePreDrvletLexexeTaskModifierFlatbedCsIntptr = null;
      public DelegatePostHippoReplyModifierIntptr DelegatePostDrvletLexexeReplyModifierAdfCsIntptr = null;
      public DelegatePostHippoReplyModifierIntptr DelegatePostDrvletLexexeReplyModifierFlatbedCsIntptr = null;
    }


    // ------------------------------------------
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate nint DelegateDrvletDevicemanagerEntry(nint a_intptrTask);
    public delegate string DelegatePostDevicemanagerEntry(string a_szTask, string a_szReply);
    public delegate string DelegatePostDriverEntry(string a_szTask, string a_szReply);
    public delegate string DelegatePostHippoReplyModifier(string a_szTask, string a_szReply);
    public delegate nint DelegatePostHippoReplyModifierIntptr(nint a_intptrTask, nint a_intptrReply);
    /// <summary>
    /// Because the task is passed by ref, the hook can change the caller's task string
    /// independently of the string it returns.
    /// </summary>
    public delegate string DelegatePreDevicemanagerEntry(ref string a_szTask);
    public delegate string DelegatePreHippoTaskModifier(string a_iszTask);
    public delegate nint DelegatePreHippoTaskModifierIntptr(nint a_intptrTask);
    /// <summary>
    /// Interfaceopen takes this with the in modifier, so the implementation cannot reassign the
    /// caller's delegate variable.
    /// </summary>
    public delegate string DelegateWriteToCaller(string a_szData);
  }
}
