/*
 * Bridges a driver and a remote caller by wrapping tasks in a stackredirect XML envelope that has
 * a type and a data part. The DriverEntry delegate handed out by LoadDriverEntry sends each driver
 * task to the caller and blocks until GetTask receives a driverentry reply. GetTask unwraps
 * incoming envelopes and does one of three things: it stores that reply, serves a hook callback
 * from the delegates saved by Interfaceopen, or passes the inner task on and keeps the envelope so
 * GetReply can rewrap the answer. The volatile fields are shared between the waiting thread and
 * those threads.
 */
using System.Threading;

namespace drvletcore {
    public class DriverextStack : IDriverext {
        /// <summary>
        /// Starts as an empty set of delegates, so callback types that arrive before Interfaceopen
        /// find null delegates.
        /// </summary>
        private IDriverext.DelegateData m_delegate = new IDriverext.DelegateData();
        private IDriverext.DelegateWriteToCaller? m_delegatewritetocaller;
        /// <summary>
        /// Reply to the pending DriverEntry call, where null means none has arrived yet. It is
        /// volatile so the polling loop sees the value GetTask writes.
        /// </summary>
        private volatile string? mv_szDriverEntryReply;
        /// <summary>
        /// Set by Interfaceclose or FreeDriverEntry to stop a DriverEntry wait.
        /// </summary>
        private volatile bool mv_blInterfaceclose;

        public void Interfaceopen(ref string a_szTask, ref IDriverext.DelegateData a_delegatedata, in IDriverext.DelegateWriteToCaller a_delegatewritetocaller) {
            m_delegate = a_delegatedata;
            m_delegatewritetocaller = a_delegatewritetocaller;
            // Clears what an earlier session left behind, so a stale reply or close flag can't end
            // the next DriverEntry wait at once.
            mv_szDriverEntryReply = null;
            mv_blInterfaceclose = false;
        }

        public void Interfaceclose() {
            mv_blInterfaceclose = true;
        }

        /// <summary>
        /// No DLL is loaded here: the driver entry is this class's DriverEntry method, and the call
        /// always succeeds.
        /// </summary>
        public bool LoadDriverEntry(out AppDriverInterface.DelegateDriverEntry a_delegatedriverentry) {
            a_delegatedriverentry = DriverEntry;
            return true;
        }
        /// <summary>
        /// Only raises the close flag, which releases a DriverEntry call still waiting for its
        /// reply.
        /// </summary>
        public void FreeDriverEntry() {
            mv_blInterfaceclose = true;
        }
        /// <summary>
        /// Returns true when a_szTask now holds the unwrapped driver task and a_objData holds the
        /// original envelope for GetReply. Returns false when the envelope was consumed here. A
        /// malformed envelope returns true with the task unchanged and null data, so GetReply later
        /// logs and leaves that reply unwrapped.
        /// </summary>
        public bool GetTask(ref string a_szTask, out object a_objData) {
            if (!GetStackerTask(a_szTask, out string szType, out string szDriverTask)) {
                Oslib.LogError($"invalid stackredirect task: {a_szTask}");
                a_objData = null;
                return true;
            }
            // A driverentry envelope carries the answer to the task DriverEntry sent out, and
            // storing it ends that method's wait loop.
            if (szType == "driverentry") {
                mv_szDriverEntryReply = szDriverTask;
                a_objData = null;
                return false;
            }
            // Listed hook types are handled here and never reach the driver.
            if (IsDelegateCallback(a_szTask, szType, szDriverTask)) {
                a_objData = null;
                return false;
            }
            // The whole envelope is kept so GetReply can reuse its type and reply attributes.
            a_objData = (a_szTask ?? "");
            a_szTask = szDriverTask;
            return true;
        }
        public bool GetReply(ref string a_szReply, object a_objData) {
            // Null or non-string data means GetTask kept no envelope, and the reply is then left
            // as it is.
            if (a_objData is not string szStackerTask) {
                Oslib.LogError("no stackredirect task");
                return true;
            }
            CreateStackerReply(a_szReply, in szStackerTask, out string szStackerReply);
            a_szReply = szStackerReply;
            return true;
        }

        //write only:
        public static void CreateStackerTask(string a_szDriverTask, int a_iTaskId, in string a_szType, out string a_szStackerTask) {
            // Inner task tags are renamed so no task element appears inside the envelope's own
            // task. For example, <task a="1"></task> becomes <$TT$ a="1"></$TT$>, and GetTaskInfo
            // and GetStackerTask rename the tags back.
            a_szStackerTask = Oslib.XmlTaskBegin() +
                "\t<stackredirect>\n" +
                "\t\t<type>" + a_szType + "</type>\n" +
                "\t\t<data>" + a_szDriverTask.Replace("<task ", "<$TT$ ").Replace("</task>", "</$TT$>") + "</data>\n" +
                "\t</stackredirect>\n" +
                Oslib.XmlTaskEnd();
            // Stamps the envelope with the given task id.
            a_szStackerTask = Oslib.XmlTaskUpdateAttributes(a_szStackerTask, a_iTaskId);
        }
        public static void CreateStackerReply(string a_szDriverReply, in string a_szStackerTask, out string a_szStackerReply) {
            // The reply envelope takes its type from the request envelope, and its reply
            // attributes are then derived from that request.
            string szStackerTaskInfo = Oslib.XmlGetContent(in a_szStackerTask, "stackredirect", "", true, "");
            string szTaskType = Oslib.XmlGetContent(in szStackerTaskInfo, "type", "", true, "");
            a_szStackerReply = CreateTask(in a_szDriverReply, in szTaskType);
            Oslib.XmlTaskReplyUpdateAttributes(in a_szStackerTask, ref a_szStackerReply);
        }
        /// <summary>
        /// Builds the same envelope as CreateStackerTask but doesn't update the task attributes.
        /// </summary>
        public static string CreateTask(in string a_szData, in string a_szType) {
            return Oslib.XmlTaskBegin() +
                "\t<stackredirect>\n" +
                "\t\t<type>" + a_szType + "</type>\n" +
                "\t\t<data>" + a_szData.Replace("<task ", "<$TT$ ").Replace("</task>", "</$TT$>") + "</data>\n" +
                "\t</stackredirect>\n" +
                Oslib.XmlTaskEnd();
        }

        //read only:
        public static void GetTaskInfo(in string a_szStackerTask, out string a_szData, out string a_szType) {
            // Reads type and data back out of an envelope and undoes the tag renaming.
            string szStackerTaskInfo = Oslib.XmlGetContent(in a_szStackerTask, "stackredirect", "", true, "");
            a_szType = Oslib.XmlGetContent(in szStackerTaskInfo, "type", "", true, "");
            a_szData = Oslib.XmlGetContent(in szStackerTaskInfo, "data", "", true, "");
            a_szData = a_szData.Replace("<$TT$ ", "<task ").Replace("</$TT$>", "</task>");
        }

        /// <summary>
        /// Parses like GetTaskInfo, but rejects and logs an envelope whose data is empty after
        /// unwrapping, whatever its type.
        /// </summary>
        private static bool GetStackerTask(string a_szStackerTask, out string a_szType, out string a_szDriverTask) {
            string szStackerTaskInfo = Oslib.XmlGetContent(in a_szStackerTask, "stackredirect", "", true, "");
            a_szType = Oslib.XmlGetContent(in szStackerTaskInfo, "type", "", true, "");
            a_szDriverTask = Oslib.XmlGetContent(in szStackerTaskInfo, "data", "", true, "");
            a_szDriverTask = a_szDriverTask.Replace("<$TT$ ", "<task ").Replace("</$TT$>", "</task>");
            if (a_szDriverTask == "") {
                Oslib.LogError($"invalid stackredirect task: {a_szStackerTask}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false only for types not listed. Every listed type returns true even when its
        /// delegate is null, so GetTask drops the task rather than passing it on. The whole
        /// envelope, not just its data, is copied to native memory as the task argument.
        /// </summary>
        private bool IsDelegateCallback(string a_szStackerTask, string a_szType, string a_szDriverTask) {
            nint intptrTask = 0;
            nint intptrTask2 = 0;
            nint intptrReply = 0;
            string szReply = "";
            string szStatus = "";
            switch (a_szType) {
            default: return false;
            // Device manager types start with a success status reply, so the caller is answered
            // even without a delegate or when the delegate returns 0.
            case "delegatedrvletdevicemanagerentryadf":
                szReply = Oslib.XmlTaskGenerateReportStatus("success", null, null);
                if (m_delegate.DelegateDrvletDevicemanagerEntryAdfCs != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrReply = m_delegate.DelegateDrvletDevicemanagerEntryAdfCs.Invoke(intptrTask);
                }
                break;
            case "delegatedrvletdevicemanagerentryflatbed":
                szReply = Oslib.XmlTaskGenerateReportStatus("success", null, null);
                if (m_delegate.DelegateDrvletDevicemanagerEntryFlatbedCs != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrReply = m_delegate.DelegateDrvletDevicemanagerEntryFlatbedCs.Invoke(intptrTask);
                }
                break;
            // Modifier types have no default reply; the caller gets one only if the delegate
            // returns a nonzero pointer.
            case "delegateprehippotaskmodifieradf":
                if (m_delegate.DelegatePreHippoTaskModifierAdfCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrReply = m_delegate.DelegatePreHippoTaskModifierAdfCsIntptr.Invoke(intptrTask);
                }
                break;
            case "delegateprehippotaskmodifierflatbed":
                if (m_delegate.DelegatePreHippoTaskModifierFlatbedCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrReply = m_delegate.DelegatePreHippoTaskModifierFlatbedCsIntptr.Invoke(intptrTask);
                }
                break;
            case "posthipporeplymodifieradf":
                if (m_delegate.DelegatePostHippoReplyModifierAdfCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrTask2 = Oslib.GetIntPtrFromString(in szStatus, false);
                    intptrReply = m_delegate.DelegatePostHippoReplyModifierAdfCsIntptr.Invoke(intptrTask, intptrTask2);
                }
                break;
            case "posthipporeplymodifierflatbed":
                if (m_delegate.DelegatePostHippoReplyModifierFlatbedCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrTask2 = Oslib.GetIntPtrFromString(in szStatus, false);
                    intptrReply = m_delegate.DelegatePostHippoReplyModifierFlatbedCsIntptr.Invoke(intptrTask, intptrTask2);
                }
                break;
            case "delegatepredrvletlexexetaskmodifieradf":
                if (m_delegate.DelegatePreDrvletLexexeTaskModifierAdfCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrReply = m_delegate.DelegatePreDrvletLexexeTaskModifierAdfCsIntptr.Invoke(intptrTask);
                }
                break;
            case "delegatepredrvletlexexetaskmodifierflatbed":
                if (m_delegate.DelegatePreDrvletLexexeTaskModifierFlatbedCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrReply = m_delegate.DelegatePreDrvletLexexeTaskModifierFlatbedCsIntptr.Invoke(intptrTask);
                }
                break;
            case "delegatepostdrvletlexexereplymodifieradf":
                if (m_delegate.DelegatePostDrvletLexexeReplyModifierAdfCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrTask2 = Oslib.GetIntPtrFromString(in szStatus, false);
                    intptrReply = m_delegate.DelegatePostDrvletLexexeReplyModifierAdfCsIntptr.Invoke(intptrTask, intptrTask2);
                }
                break;
            case "delegatepostdrvletlexexereplymodifierflatbed":
                if (m_delegate.DelegatePostDrvletLexexeReplyModifierFlatbedCsIntptr != null) {
                    intptrTask = Oslib.GetIntPtrFromString(in a_szStackerTask, false);
                    intptrTask2 = Oslib.GetIntPtrFromString(in szStatus, false);
                    intptrReply = m_delegate.DelegatePostDrvletLexexeReplyModifierFlatbedCsIntptr.Invoke(intptrTask, intptrTask2);
                }
                break;
            }
            // A nonzero pointer from the delegate replaces the default reply.
            if (intptrReply != 0) {
                szReply = Oslib.GetStringFromIntptr(ref intptrReply);
            }
            // All three native buffers are freed here, including the one the delegate returned.
            Oslib.FreeIntptr(ref intptrTask);
            Oslib.FreeIntptr(ref intptrTask2);
            Oslib.FreeIntptr(ref intptrReply);
            // The reply goes back only when it has text and there is a writer to send it through.
            if (!string.IsNullOrEmpty(szReply) && m_delegatewritetocaller != null) {
                // a_szStackerTask is passed in as the stored wrapper, so GetReply wraps the reply
                // using the type and reply attributes of the request.
                if (GetReply(ref szReply, a_szStackerTask)) {
                    m_delegatewritetocaller.Invoke(szReply);
                }
            }
            return true;
        }

        /// <summary>
        /// Blocking entry handed to the driver: it sends the task to the caller, then polls every
        /// 20 ms until GetTask stores a driverentry reply or the interface closes. For example, a
        /// driverentry envelope whose data is &lt;task ...&gt;...&lt;/task&gt; is unwrapped by
        /// GetTask, ends the loop, and returns to the driver as a native string.
        /// </summary>
        private nint DriverEntry(nint a_intptrTask) {
            string szTask = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szTask)) {
                return 0;
            }
            // The reply is cleared before sending rather than after, so a quick reply isn't erased
            // and an older reply isn't taken as this task's answer.
            mv_szDriverEntryReply = null;
            if (m_delegatewritetocaller == null) {
                Oslib.LogError($"no write socket to call");
                return 0;
            }
            m_delegatewritetocaller.Invoke(szTask);
            while (mv_szDriverEntryReply == null && !mv_blInterfaceclose) {
                Thread.Sleep(20);
            }
            // Close wins: a reply that arrived along with the close flag is dropped and 0 is
            // returned.
            if (mv_blInterfaceclose) {
                Oslib.LogDebug($"got interfaceclose before the reply, so bail");
                return 0;
            }
            if (string.IsNullOrEmpty(mv_szDriverEntryReply)) {
                Oslib.LogDebug($"no reply");
                return 0;
            }
            return Oslib.GetIntPtrFromString(in mv_szDriverEntryReply, true);
        }
    }
} // drvletcore
