using System;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// drvletCore class.
    /// </summary>
    /// 
    public class Core
    {
        /// <summary>
        /// UiModes enumeration.
        /// </summary>
        public enum UiModes
        {
            /// <summary>
            /// unknown.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// plugin.
            /// </summary>
            Plugin,
            /// <summary>
            /// app.
            /// </summary>
            App,
            /// <summary>
            /// drivlet scanner.
            /// </summary>
            DriverScan,
            /// <summary>
            /// drivlet setup.
            /// </summary>
            DriverSetup,
            /// <summary>
            /// scan service.
            /// </summary>
            ScanService,
            /// <summary>
            /// oem.
            /// </summary>
            Oem,
            /// <summary>
            /// start, before a caller set a mode.
            /// </summary>
            Start,
            /// <summary>
            /// preview.
            /// </summary>
            Preview,
            /// <summary>
            /// lexexe.
            /// </summary>
            LexExe,
            /// <summary>
            /// undefined: the drvlets' name of unknown.
            /// </summary>
            Undefined = Unknown
        };

        /// <summary>
        /// Status enumeration.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// success.
            /// </summary>
            Success = 0,
            /// <summary>
            /// failure.
            /// </summary>
            Failure,
            /// <summary>
            /// already exists.
            /// </summary>
            AlreadyExists,
            /// <summary>
            /// busy.
            /// </summary>
            Busy,
            /// <summary>
            /// invalid.
            /// </summary>
            Invalid,
            /// <summary>
            /// disabled: the store does not allow it here.
            /// </summary>
            Disabled
        };

        /// <summary>
        /// Get status from reply.
        /// </summary>
        /// <param name="a_szReply">reply.</param>
        /// <returns>status.</returns>
        public static Status StatusFromReply(
            string a_szReply
            )
        {
            String szStatus;

            // A success reply maps to Success first, so the busy and alreadyexists checks only
            // apply to failed replies.
            if (Oslib.XmlIsStatusSuccess(a_szReply))
            {
                return Status.Success;
            }

            szStatus = Oslib.XmlGetStatus(a_szReply);
            // Busy comes from the reply's status value itself, and is checked before statusinfo,
            // so a busy reply is reported as Busy whatever its statusinfo says.
            if (szStatus == "busy")
            {
                return Status.Busy;
            }

            // AlreadyExists is carried in the statusinfo element, not in the status value.
            if (Oslib.XmlGetContent(a_szReply, "statusinfo", "", true, "") == "alreadyexists")
            {
                return Status.AlreadyExists;
            }

            // Disabled is carried in the statusinfo element too.
            if (Oslib.XmlGetContent(a_szReply, "statusinfo", "", true, "") == "disabled")
            {
                return Status.Disabled;
            }

            // Any other failed reply, including an unrecognised status, becomes Failure; Invalid
            // is never produced here.
            return Status.Failure;
        }
    }// class
}// namespace
