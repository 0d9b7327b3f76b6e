/*
 * Injects native-callable pointers for managed hooks into a task's cfgmgrdata and loads the
 * driver's DriverEntry export. Interfaceopen turns each supplied delegate into a function pointer
 * and writes the pointers as hex into up to three XML blocks under the driverext element. It then
 * puts the edited cfgmgrdata back into the task and also stores it in the drvlet configuration.
 * LoadDriverEntry keeps the loaded export in a field that FreeDriverEntry later releases. GetTask
 * and GetReply pass tasks and replies through untouched.
 */
using System.Runtime.InteropServices;

namespace drvletcore {
    public class DriverextNormal : IDriverext {
        /// <summary>
        /// Pointer filled by LexiconDllLoad for the DriverEntry export; zero means nothing is
        /// loaded. LoadDriverEntry wraps this value as a delegate, and FreeDriverEntry hands the
        /// same value to LexiconDllFree.
        /// </summary>
        private nint m_intptrDriverEntry = 0;

        /// <summary>
        /// Edits a_szTask in place and leaves it untouched on any early return. Each pointer
        /// written here stays callable only while its delegate object in a_delegatedata is
        /// reachable, so the caller must keep those delegates alive for as long as native code may
        /// call them.
        /// </summary>
        public void Interfaceopen(ref string a_szTask, ref IDriverext.DelegateData a_delegatedata, in IDriverext.DelegateWriteToCaller a_delegatewritetocaller) {
            // Only a driverext drvlet gets these hooks; for other drvlet types the task is left as
            // is.
            if (Oslib.GetCurrentDrvletType() != Oslib.DrvletType.driverext) {
                return;
            }

            // Without any pre or post device manager delegate nothing is wired up, so supplied
            // hippo and lexexe modifiers are skipped as well.
            if (a_delegatedata.DelegatePreDevicemanagerEntryAdf == null && a_delegatedata.DelegatePostDevicemanagerEntryAdf == null &&
                    a_delegatedata.DelegatePreDevicemanagerEntryFlatbed == null && a_delegatedata.DelegatePostDevicemanagerEntryFlatbed == null) {
                return;
            }
            
            // Empty or absent cfgmgrdata ends the call, because the blocks have nowhere to go.
            string szCfgmgrdata = Oslib.XmlGetContent(in a_szTask, "cfgmgrdata", "", true, "");
            if (string.IsNullOrEmpty(szCfgmgrdata)) {
                return;
            }

            // Each pointer stays 0 unless its delegate is present, and a 0 is written into the XML
            // as 0x0.
            ulong ulIntptrDrvletDevicemanagerEntryAdf = 0;
            ulong ulIntptrDrvletDevicemanagerEntryFlatbed = 0;
            ulong ulIntptrDrvletHippoPreModifierAdf = 0;
            ulong ulIntptrDrvletHippoPostModifierAdf = 0;
            ulong ulIntptrDrvletHippoPreModifierFlatbed = 0;
            ulong ulIntptrDrvletHippoPostModifierFlatbed = 0;
            ulong ulIntptrDrvletPreDrvletLexexeTaskModifierAdf = 0;
            ulong ulIntptrDrvletPostDrvletLexexeReplyModifierAdf = 0;
            ulong ulIntptrDrvletPreDrvletLexexeTaskModifierFlatbed = 0;
            ulong ulIntptrDrvletPostDrvletLexexeReplyModifierFlatbed = 0;
            string szDrvletDevicemanagerContent = "";
            string szDrvletHippoContent = "";
            string szDrvletLexexeContent = "";
            // A side's device manager entry pointer is made only when that side has a pre or post
            // delegate; a flatbed-only setup leaves drvletentryadf at 0x0.
            if (a_delegatedata.DelegatePreDevicemanagerEntryAdf != null || a_delegatedata.DelegatePostDevicemanagerEntryAdf != null) {
                if (a_delegatedata.DelegateDrvletDevicemanagerEntryAdfCs != null) {
                    ulIntptrDrvletDevicemanagerEntryAdf = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegateDrvletDevicemanagerEntry>(a_delegatedata.DelegateDrvletDevicemanagerEntryAdfCs);
                }
            }
            if (a_delegatedata.DelegatePreDevicemanagerEntryFlatbed != null || a_delegatedata.DelegatePostDevicemanagerEntryFlatbed != null) {
                if (a_delegatedata.DelegateDrvletDevicemanagerEntryFlatbedCs != null) {
                    ulIntptrDrvletDevicemanagerEntryFlatbed = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegateDrvletDevicemanagerEntry>(a_delegatedata.DelegateDrvletDevicemanagerEntryFlatbedCs);
                }
            }
            // This block is built even when both pointers are zero. A pointer of 0x7ff6a000
            // formatted with :x gives the text 0x7ff6a000, in lowercase and without padding.
            szDrvletDevicemanagerContent = $"\t\t\t\t<drvletdevicemanager>\n" +
                $"\t\t\t\t\t<drvletentryadf>0x{ulIntptrDrvletDevicemanagerEntryAdf:x}</drvletentryadf>\n" +
                $"\t\t\t\t\t<drvletentryflatbed>0x{ulIntptrDrvletDevicemanagerEntryFlatbed:x}</drvletentryflatbed>\n" +
                $"\t\t\t\t</drvletdevicemanager>\n";

            // A hippo modifier needs both the Cs delegate and its Intptr variant, but only the
            // Intptr variant becomes the native pointer.
            if (a_delegatedata.DelegatePreHippoTaskModifierAdfCs != null && a_delegatedata.DelegatePreHippoTaskModifierAdfCsIntptr != null) {
                ulIntptrDrvletHippoPreModifierAdf = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePreHippoTaskModifierIntptr>(a_delegatedata.DelegatePreHippoTaskModifierAdfCsIntptr);
            }
            if (a_delegatedata.DelegatePostHippoReplyModifierAdfCs != null && a_delegatedata.DelegatePostHippoReplyModifierAdfCsIntptr != null) {
                ulIntptrDrvletHippoPostModifierAdf = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePostHippoReplyModifierIntptr>(a_delegatedata.DelegatePostHippoReplyModifierAdfCsIntptr);
            }
            if (a_delegatedata.DelegatePreHippoTaskModifierFlatbedCs != null && a_delegatedata.DelegatePreHippoTaskModifierFlatbedCsIntptr != null) {
                ulIntptrDrvletHippoPreModifierFlatbed = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePreHippoTaskModifierIntptr>(a_delegatedata.DelegatePreHippoTaskModifierFlatbedCsIntptr);
            }
            if (a_delegatedata.DelegatePostHippoReplyModifierFlatbedCs != null && a_delegatedata.DelegatePostHippoReplyModifierFlatbedCsIntptr != null) {
                ulIntptrDrvletHippoPostModifierFlatbed = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePostHippoReplyModifierIntptr>(a_delegatedata.DelegatePostHippoReplyModifierFlatbedCsIntptr);
            }
            // The hippo block is built only when at least one of its four pointers is nonzero;
            // otherwise the empty string is inserted below.
            if (ulIntptrDrvletHippoPreModifierAdf != 0 || ulIntptrDrvletHippoPostModifierAdf != 0 || ulIntptrDrvletHippoPreModifierFlatbed != 0 || ulIntptrDrvletHippoPostModifierFlatbed != 0) {
                szDrvletHippoContent = $"\t\t\t\t<drvlethippo>\n" +
                    $"\t\t\t\t\t<drvletprehippotaskmodifieradfcs>0x{ulIntptrDrvletHippoPreModifierAdf:x}</drvletprehippotaskmodifieradfcs>\n" +
                    $"\t\t\t\t\t<drvletposthipporeplymodifieradfcs>0x{ulIntptrDrvletHippoPostModifierAdf:x}</drvletposthipporeplymodifieradfcs>\n" +
                    $"\t\t\t\t\t<drvletprehippotaskmodifierflatbedcs>0x{ulIntptrDrvletHippoPreModifierFlatbed:x}</drvletprehippotaskmodifierflatbedcs>\n" +
                    $"\t\t\t\t\t<drvletposthipporeplymodifierflatbedcs>0x{ulIntptrDrvletHippoPostModifierFlatbed:x}</drvletposthipporeplymodifierflatbedcs>\n" +
                    $"\t\t\t\t</drvlethippo>\n";
            }

            // Lexexe modifiers follow the same two-delegate rule and reuse the hippo pre and post
            // delegate types for marshalling.
            if (a_delegatedata.DelegatePreDrvletLexexeTaskModifierAdfCs != null && a_delegatedata.DelegatePreDrvletLexexeTaskModifierAdfCsIntptr != null) {
                ulIntptrDrvletPreDrvletLexexeTaskModifierAdf = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePreHippoTaskModifierIntptr>(a_delegatedata.DelegatePreDrvletLexexeTaskModifierAdfCsIntptr);
            }
            if (a_delegatedata.DelegatePostDrvletLexexeReplyModifierAdfCs != null && a_delegatedata.DelegatePostDrvletLexexeReplyModifierAdfCsIntptr != null) {
                ulIntptrDrvletPostDrvletLexexeReplyModifierAdf = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePostHippoReplyModifierIntptr>(a_delegatedata.DelegatePostDrvletLexexeReplyModifierAdfCsIntptr);
            }
            if (a_delegatedata.DelegatePreDrvletLexexeTaskModifierFlatbedCs != null && a_delegatedata.DelegatePreDrvletLexexeTaskModifierFlatbedCsIntptr != null) {
                ulIntptrDrvletPreDrvletLexexeTaskModifierFlatbed = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePreHippoTaskModifierIntptr>(a_delegatedata.DelegatePreDrvletLexexeTaskModifierFlatbedCsIntptr);
            }
            if (a_delegatedata.DelegatePostDrvletLexexeReplyModifierFlatbedCs != null && a_delegatedata.DelegatePostDrvletLexexeReplyModifierFlatbedCsIntptr != null) {
                ulIntptrDrvletPostDrvletLexexeReplyModifierFlatbed = (ulong)Marshal.GetFunctionPointerForDelegate<IDriverext.DelegatePostHippoReplyModifierIntptr>(a_delegatedata.DelegatePostDrvletLexexeReplyModifierFlatbedCsIntptr);
            }
            // As with hippo, the lexexe block stays empty unless some pointer is nonzero.
            if (ulIntptrDrvletPreDrvletLexexeTaskModifierAdf != 0 || ulIntptrDrvletPostDrvletLexexeReplyModifierAdf != 0 || 
                    ulIntptrDrvletPreDrvletLexexeTaskModifierFlatbed != 0 || ulIntptrDrvletPostDrvletLexexeReplyModifierFlatbed != 0) {
                szDrvletLexexeContent = $"\t\t\t\t<drvletlexexe>\n" +
                    $"\t\t\t\t\t<drvletpredrvletlexexetaskmodifieradfcs>0x{ulIntptrDrvletPreDrvletLexexeTaskModifierAdf:x}</drvletpredrvletlexexetaskmodifieradfcs>\n" +
                    $"\t\t\t\t\t<drvletpostdrvletlexexereplymodifieradfcs>0x{ulIntptrDrvletPostDrvletLexexeReplyModifierAdf:x}</drvletpostdrvletlexexereplymodifieradfcs>\n" +
                    $"\t\t\t\t\t<drvletpredrvletlexexetaskmodifierflatbedcs>0x{ulIntptrDrvletPreDrvletLexexeTaskModifierFlatbed:x}</drvletpredrvletlexexetaskmodifierflatbedcs>\n" +
                    $"\t\t\t\t\t<drvletpostdrvletlexexereplymodifierflatbedcs>0x{ulIntptrDrvletPostDrvletLexexeReplyModifierFlatbed:x}</drvletpostdrvletlexexereplymodifierflatbedcs>\n" +
                    $"\t\t\t\t</drvletlexexe>\n";
            }

            // All three blocks go in after the driverext opening tag. Lexexe is inserted first and
            // device manager last, so device manager ends up first if each insert lands directly
            // after that tag.
            szCfgmgrdata = Oslib.XmlInsertAfterOpenTag(in szCfgmgrdata, "driverext", in szDrvletLexexeContent, false);
            
            szCfgmgrdata = Oslib.XmlInsertAfterOpenTag(in szCfgmgrdata, "driverext", in szDrvletHippoContent, false);
            
            szCfgmgrdata = Oslib.XmlInsertAfterOpenTag(in szCfgmgrdata, "driverext", in szDrvletDevicemanagerContent, false);
            
            // The edited cfgmgrdata replaces the original inside the task, and the task attributes
            // are then refreshed with -1 as the task id.
            a_szTask = Oslib.XmlReplaceContent(a_szTask, "cfgmgrdata", in szCfgmgrdata, false);
            a_szTask = Oslib.XmlTaskUpdateAttributes(a_szTask, -1);

            Oslib.CfgDrvlet cfgdrvlet = Oslib.CfgDrvlet.cfgmgrdata;
            // The same cfgmgrdata is also saved as the drvlet's cfgmgrdata setting, so readers of
            // the configuration see the hook pointers too.
            Oslib.CfgSetDrvlet(in cfgdrvlet, in szCfgmgrdata);
        }

        /// <summary>
        /// Interfaceopen keeps nothing open, so closing has nothing to do.
        /// </summary>
        public void Interfaceclose() {
        }

        /// <summary>
        /// Loads the DriverEntry export from the DLL path in the drvlet configuration and wraps it
        /// as a delegate. On false the out delegate is null and the failure has been logged.
        /// </summary>
        public bool LoadDriverEntry(out AppDriverInterface.DelegateDriverEntry a_delegatedriverentry) {
            a_delegatedriverentry = null;
            string szPathdriverdll = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.pathdriverdll);
            Oslib.LexiconDllLoad(in szPathdriverdll, "DriverEntry", out m_intptrDriverEntry);
            if (m_intptrDriverEntry == 0) {
                Oslib.LogError($"failed to load driver dll...{szPathdriverdll}");
                return false;
            }
            a_delegatedriverentry = (AppDriverInterface.DelegateDriverEntry)Marshal.GetDelegateForFunctionPointer(m_intptrDriverEntry, typeof(AppDriverInterface.DelegateDriverEntry));
            if (a_delegatedriverentry == null) {
                Oslib.LogError($"GetDelegateForFunctionPointer failed...");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Releases what LoadDriverEntry loaded and zeroes the field.
        /// </summary>
        public void FreeDriverEntry() {
            Oslib.LexiconDllFree(in m_intptrDriverEntry);
            m_intptrDriverEntry = 0;
        }
        /// <summary>
        /// No wrapping happens on this path: the task passes unchanged, no per-task data is kept,
        /// and the method returns true.
        /// </summary>
        public bool GetTask(ref string a_szTask, out object a_objData) {
            a_objData = null;
            return true;
        }
        /// <summary>
        /// Replies pass through unchanged.
        /// </summary>
        public bool GetReply(ref string a_szReply, object a_objData) {
            return true;
        }
    }
} // drvletcore
