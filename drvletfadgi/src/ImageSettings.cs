/*
 * Edits scanner task XML before it reaches one of two back ends, the device manager path
 * (PreDriverext/PostDriverext) or the Lexexe path (PreLexexe), so that a scan also produces FADGI
 * images. Both Pre entry points pass the task to Pre, which dispatches on the task command. A
 * setupbegin resets the per-setup state and reloads the mapping rules from an embedded settings
 * document; later setconfig, stampconfig, createcamera and windowadd tasks are edited by those
 * rules, and setwindoworder is rebuilt to place the extra FADGI windows. PostDriverext reads
 * device replies to record FADGI capability and to reject setup when the device has not enabled
 * it. The camera records, flags and unsupported-feature list persist across calls, so tasks must
 * arrive in session order: querysupport, then setupbegin, createcamera before that camera's
 * windowadd, windowadd before setwindoworder, then setupend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Oslib = drvletcore.Oslib;
using _Driverext = drvletcore.Driverext; // _ = alias (here to differentiate from partial)
using _Lexexe = drvletcore.Lexexe; // _ = alias (here to differentiate from partial)
using MessageBox = drvletcore.MessageBox;

namespace drvlet
{
    /// <summary>
    /// State is held in instance properties and carried from one call to the next, so a single
    /// instance must see a whole session's tasks in order; a second instance with its own log label
    /// keeps fully separate state.
    /// </summary>
    internal class ImageSettings
    {
        /// <summary>
        /// Set only when the querysupport reply reports F2; while it is true, PostDriverext
        /// requires the setupbegin reply to carry the F:1 override flag. Every sessionbegin clears
        /// it.
        /// </summary>
        private bool CheckRequestOverrides { get; set; }
        /// <summary>
        /// Set by a sessionbegin made on the flatbed path and cleared by sessionend; while set, a
        /// device manager getconfig for paperdetected is answered locally with true.
        /// </summary>
        private bool FlatbedAccConnected { get; set; }
        /// <summary>
        /// True from the start of setupbegin until setupend or a failure; setupend runs
        /// ProcessSetupEnd only while it is set, so a second setupend does not prompt again.
        /// </summary>
        private bool SetupBegin { get; set; }
        /// <summary>
        /// Once set, later setconfig, stampconfig, createcamera, windowadd and setwindoworder tasks
        /// pass through unedited and report success until the next setupbegin clears it.
        /// </summary>
        private bool SetupError { get; set; }
        /// <summary>
        /// Set when setconfig has a patchtogglemode other than none; in two-images-per-side mode it
        /// makes ProcessWindowAdd keep several windows per camera instead of dropping the extra
        /// ones.
        /// </summary>
        private bool IsTogglePatch { get; set; }
        /// <summary>
        /// Set by CheckPaperSource when papersource names flatbed alongside another source;
        /// afterwards flatbed is stripped from setconfig and paperdetected is reported as true.
        /// </summary>
        private bool FlatbedTurnedOff { get; set; }
        /// <summary>
        /// Ids of the FADGI windows made in the current setup, in creation order; they are cleared
        /// at each non-flatbed setupbegin.
        /// </summary>
        public List<string> FadgiWindowIds { get; set; } = new();
        private string LogLabel { get; set; } = "";
        /// <summary>
        /// Distinct user-facing texts, in first-seen order, describing settings that were turned
        /// off or refused; ProcessSetupEnd shows them and asks whether to continue.
        /// </summary>
        private List<string> UnsupportedFeatures { get; set; } = new();
        /// <summary>
        /// The constructor argument marks the front record; no code path here sets Flatbed to true
        /// on either record.
        /// </summary>
        private CameraInfo CameraFront { get; set; } = new(true);
        private CameraInfo CameraRear { get; set; } = new(false);
        /// <summary>
        /// Raw content of each accepted createcamera element. It is used to reject a repeated
        /// camera id and, in GetCameraType, to map a window's camera id to its camera type.
        /// </summary>
        private List<string> CreateCamera { get; set; } = new();
        /// <summary>
        /// Each of these four lists holds the rules from one section of the settings document,
        /// filled by GetFadgiSettings and applied by UpdateXml.
        /// </summary>
        private List<Mapping> MappingSetConfig { get; set; } = new();
        private List<Mapping> MappingStampConfig { get; set; } = new();
        private List<Mapping> MappingCreateCamera { get; set; } = new();
        private List<Mapping> MappingWindowAdd { get; set; } = new();

        /// <summary>
        /// Per-side bookkeeping that ProcessWindowAdd fills and ProcessSetWindowOrder consumes.
        /// </summary>
        private class CameraInfo
        {
            public CameraInfo(bool a_blFront, bool a_blFlatbed = false)
            {
                Front = a_blFront;
                Flatbed = a_blFlatbed;
                WindowIds = new();
                WindowIdsKeep = new();
                WindowIdOrig = "";
                WindowIdFadgi = "";
            }
            /// <summary>
            /// Clears everything that belongs to one setup but keeps Front and Flatbed, which are
            /// fixed when the record is built.
            /// </summary>
            public void Reset()
            {
                InSetwindoworder = false;
                IsAcd = false;
                Windows = 0;
                WindowIds.Clear();
                WindowIdsKeep.Clear();
                WindowIdOrig = "";
                WindowIdFadgi = "";
            }
            public bool Front { get; set; }
            public bool Flatbed { get; set; }
            /// <summary>
            /// Marks that this camera's FADGI window has already been written into the rebuilt
            /// setwindoworder list, so it is inserted only once.
            /// </summary>
            public bool InSetwindoworder { get; set; }
            /// <summary>
            /// Set when this camera's createcamera has autocolordetect set to anything other than
            /// off.
            /// </summary>
            public bool IsAcd { get; set; }
            /// <summary>
            /// Count of windowadd tasks seen for this camera, including windows that were dropped;
            /// zero identifies the first window.
            /// </summary>
            public int Windows { get; set; }
            /// <summary>
            /// Every window id added for this camera; ProcessSetWindowOrder uses it to find which
            /// camera an id belongs to.
            /// </summary>
            public List<string> WindowIds { get; set; }
            /// <summary>
            /// Ids of windows actually forwarded to the device manager; ProcessSetWindowOrder
            /// removes each one as it places it.
            /// </summary>
            public List<string> WindowIdsKeep { get; set; }
            /// <summary>
            /// The window id from which the FADGI window was made; the FADGI id is either the same
            /// id or that id followed by "f".
            /// </summary>
            public string WindowIdOrig { get; set; }
            public string WindowIdFadgi { get; set; }
        }

        /// <summary>
        /// One rule line from the settings document, with its columns kept in file order.
        /// </summary>
        private class Mapping
        {
            public Mapping(string a_szId, string a_szDocTarget, string a_szAction,
                           string a_szValue, string a_szDefault, string a_szTypes,
                           string a_szResource)
            {
                Id = a_szId;
                DocTarget = a_szDocTarget;
                Action = a_szAction;
                Value = a_szValue;
                Default = a_szDefault;
                // A trailing ";" lets every type token, including the last one, be matched as
                // "X;". For example, "F1;I2" becomes "F1;I2;", which UpdateXml matches with "I2;",
                // and "all" becomes exactly "all;".
                Types = a_szTypes + ";";
                Resource = a_szResource;
            }
            public string Id { get; set; }
            public string DocTarget { get; set; }
            public string Action { get; set; }
            public string Value { get; set; }
            public string Default { get; set; }
            public string Types { get; set; }
            public string Resource { get; set; }
        }

        /// <summary>
        /// A label such as "rear" becomes " [rear] " and is appended to the log messages; a null or
        /// empty label leaves the suffix empty.
        /// </summary>
        public ImageSettings(string a_szLogLabel = null)
        {
            if (!string.IsNullOrEmpty(a_szLogLabel))
                LogLabel = " [" + a_szLogLabel + "] ";
        }

        /// <summary>
        /// Returns "" to tell the caller to forward the task, which may have been rewritten through
        /// a_szTask, to the device manager. A non-empty return is the reply to use instead: a fail
        /// status when Pre fails, or a locally built reply from getconfig or a dropped windowadd.
        /// </summary>
        public string PreDriverext(ref string a_szTask, bool a_blFlatbed, bool a_blSkipPrompt)
        {
            if (!Pre(ref a_szTask, a_blFlatbed, false, a_blSkipPrompt, out string szReply))
            {
                string szStatus = "fail";
                string szErrorMessage = null;
                string szErrorCode = null;
                return Oslib.XmlTaskGenerateReportStatus(ref szStatus,
                                                         ref szErrorMessage,
                                                         ref szErrorCode,
                                                         true);
            }
            if (!string.IsNullOrEmpty(szReply))
            {
                string szStr = "this is not going to devicemanager: " + a_szTask;
                Oslib.LogDebug(ref szStr);
                return szReply;
            }
            return "";
        }

        /// <summary>
        /// Works like PreDriverext for the Lexexe back end, but always suppresses dialogs and
        /// passes the Lexexe flag, which changes how windows and window order are rewritten.
        /// </summary>
        public string PreLexexe(ref string a_szTask, bool a_blFlatbed)
        {
            if (!Pre(ref a_szTask, a_blFlatbed, true, true, out string szReply))
            {
                string szStatus = "fail";
                string szErrorMessage = null;
                string szErrorCode = null;
                return Oslib.XmlTaskGenerateReportStatus(ref szStatus,
                                                         ref szErrorMessage,
                                                         ref szErrorCode,
                                                         true);
            }
            if (!string.IsNullOrEmpty(szReply))
            {
                string szStr = "this is not going to hippo: " + a_szTask;
                Oslib.LogDebug(ref szStr);
                return szReply;
            }
            return "";
        }

        /// <summary>
        /// Flatbed replies are returned unchanged. Otherwise the reply is inspected, and any reply
        /// not replaced by a fail status is returned as received.
        /// </summary>
        public string PostDriverext(string a_szTask, string a_szReply, bool a_blFlatbed, bool a_blSkipPrompt)
        {
            if (a_blFlatbed)
                return a_szReply;

            string szCommand = Oslib.XmlTaskGetCommand(ref a_szTask);
            switch (szCommand)
            {
                case "querysupport":
                    // F1 is tested first, so a reply that lists both F1 and F2 is treated as F1.
                    // Only F2 turns on dual streams and the override check. With neither flag,
                    // FadgiType is "", and UpdateXml then never matches a rule on the FADGI type.
                    string[] lszFlags = _Driverext.DrvletDevicemanagerInquiryFlags(a_szReply);
                    if (lszFlags.Contains("F1"))
                    {
                        SettingsDriverext.FadgiType.Value = "F1";
                        SettingsDriverext.FadgiStreamDual.Value = false;
                        SettingsDriverext.FadgiStreamMulti.Value = false;
                        CheckRequestOverrides = false;
                    }
                    else if (lszFlags.Contains("F2"))
                    {
                        SettingsDriverext.FadgiType.Value = "F2";
                        SettingsDriverext.FadgiStreamDual.Value = true;
                        SettingsDriverext.FadgiStreamMulti.Value = false;
                        CheckRequestOverrides = true;
                    }
                    else
                    {
                        SettingsDriverext.FadgiType.Value = "";
                        SettingsDriverext.FadgiStreamDual.Value = false;
                        SettingsDriverext.FadgiStreamMulti.Value = false;
                        CheckRequestOverrides = false;
                    }
                    string szStr = "FADGI support: <" +
                                   SettingsDriverext.FadgiType.Value +
                                   "> " +
                                   SettingsDriverext.FadgiStreamDual.Value +
                                   " " +
                                   SettingsDriverext.FadgiStreamMulti.Value;
                    Oslib.LogDebug(ref szStr);
                    break;
                case "setupbegin":
                    // For F2 devices only, the setupbegin reply must list F:1 among its override
                    // flags. If it does not, the reply becomes a fail status and setup is marked
                    // failed, so the tasks that follow pass through unedited.
                    if (CheckRequestOverrides)
                    {
                        lszFlags = _Driverext.DrvletDevicemanagerOverrideFlags(a_szReply);
                        if (!lszFlags.Contains("F:1"))
                        {
                            szStr = "FADGI not enabled on scanner";
                            if (!a_blSkipPrompt)
                            {
                                MessageBox.ShowErrorScan(Resources.Strings.SettingsErrorFadgiNotAllowed,
                                                         MessageBox.ExitButton.Cancel,
                                                         szStr,
                                                         null);
                            }
                            Oslib.LogError(ref szStr);
                            SetupError = true;
                            SetupBegin = false;
                            szStr = "fail";
                            string szErrorMessage = null;
                            string szErrorCode = null;
                            return Oslib.XmlTaskGenerateReportStatus(ref szStr,
                                                                     ref szErrorMessage,
                                                                     ref szErrorCode,
                                                                     true);
                        }
                    }
                    break;
                default:
                    break;
            }
            return a_szReply;
        }

        //====================================================================================
        // PRIVATE
        private bool Pre(ref string a_szTask, bool a_blFlatbed, bool a_blLexexe,
                         bool a_blSkipPrompt, out string a_szReply)
        {
            a_szReply = "";
            // Returning false makes the caller send a fail status, and a non-empty a_szReply is
            // sent in place of the task. After a failure, setup commands are skipped but still
            // return true. Flatbed calls are never edited here; only the session flags and the
            // setupbegin paper-source check apply to them.
            string szCommand = Oslib.XmlTaskGetCommand(ref a_szTask);
            switch (szCommand)
            {
                case "sessionbegin":
                    // The override check stays off until PostDriverext sees F2 in this session's
                    // querysupport reply.
                    if (a_blFlatbed)
                        FlatbedAccConnected = true;
                    CheckRequestOverrides = false;
                    break;
                case "sessionend":
                    FlatbedAccConnected = false;
                    break;
                case "setupbegin":
                    // The flags are set before processing so that a failure inside
                    // ProcessSetupBegin leaves SetupError set and SetupBegin cleared.
                    SetupError = false;
                    SetupBegin = true;
                    if (!ProcessSetupBegin(ref a_szTask, a_blFlatbed, a_blLexexe, a_blSkipPrompt))
                    {
                        SetupError = true;
                        SetupBegin = false;
                        return false;
                    }
                    break;
                case "setconfig":
                    if (!SetupError && !a_blFlatbed && !ProcessSetConfig(ref a_szTask, a_blLexexe, a_blSkipPrompt))
                    {
                        SetupError = true;
                        return false;
                    }
                    break;
                case "stampconfig":
                    if (!SetupError && !a_blFlatbed && !ProcessStampConfig(ref a_szTask, a_blLexexe))
                    {
                        SetupError = true;
                        return false;
                    }
                    break;
                case "createcamera":
                    if (!SetupError && !a_blFlatbed && !ProcessCreateCamera(ref a_szTask, a_blLexexe, a_blSkipPrompt))
                    {
                        SetupError = true;
                        return false;
                    }
                    break;
                case "windowadd":
                    if (!SetupError && !a_blFlatbed && !ProcessWindowAdd(ref a_szTask, a_blLexexe, out a_szReply))
                    {
                        SetupError = true;
                        return false;
                    }
                    break;
                case "setwindoworder":
                    if (!SetupError && !a_blFlatbed && !ProcessSetWindowOrder(ref a_szTask, a_blLexexe))
                    {
                        SetupError = true;
                        return false;
                    }
                    break;
                case "setupend":
                    // Without a preceding setupbegin, or on the flatbed path, setupend simply
                    // succeeds. Otherwise the user's answer in ProcessSetupEnd decides the result,
                    // and SetupBegin is cleared either way.
                    bool blSuccess = true;
                    if (SetupBegin && !a_blFlatbed)
                    {
                        blSuccess = ProcessSetupEnd(a_blLexexe, a_blSkipPrompt);
                        SetupBegin = false;
                    }
                    return blSuccess;
                case "getconfig":
                    // a_szReply stays "" unless ProcessGetConfig builds a local paperdetected
                    // answer.
                    if (!a_blFlatbed)
                        a_szReply = ProcessGetConfig(ref a_szTask, a_blLexexe);
                    break;
                default:
                    break;
            }
            return true;
        }

        private bool ProcessSetupBegin(ref string a_szTask, bool a_blFlatbed,
                                       bool a_blLexexe, bool a_blSkipPrompt)
        {
            string szStr = "process <setupbegin>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            // A flatbed setupbegin keeps the current state and mappings and only checks the paper
            // source. A non-flatbed one starts a fresh setup, and if the mapping rules cannot be
            // loaded, setup fails.
            if (!a_blFlatbed)
            {
                IsTogglePatch = false;
                FlatbedTurnedOff = false;
                CameraFront.Reset();
                CameraRear.Reset();
                CreateCamera.Clear();
                FadgiWindowIds.Clear();
                UnsupportedFeatures.Clear();
                if (!GetFadgiSettings())
                    return false;
            }

            string szPapersource = Oslib.XmlGetContent(ref a_szTask, "papersource");
            if (!CheckPaperSource(szPapersource, a_blLexexe, a_blSkipPrompt))
                return false;

            return true;
        }

        private bool ProcessSetConfig(ref string a_szTask, bool a_blLexexe, bool a_blSkipPrompt)
        {
            string szStr = "process <setconfig>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            string szSetconfig = Oslib.XmlGetContent(ref a_szTask, "setconfig");
            if (string.IsNullOrEmpty(szSetconfig))
            {
                szStr = "task missing <setconfig>: " + a_szTask;
                Oslib.LogError(ref szStr);
                return false;
            }

            string szPapersource = Oslib.XmlGetContent(ref szSetconfig, "papersource");
            if (!CheckPaperSource(szPapersource, a_blLexexe, a_blSkipPrompt))
                return false;
            // Once flatbed has been turned off, in this call or an earlier one, the text "flatbed"
            // is removed from papersource and the edited value is written back into setconfig and
            // then into the task, leaving only the other sources.
            if (FlatbedTurnedOff)
            {
                szStr = "strip flatbed from papersource";
                Oslib.LogDebug(ref szStr);
                szPapersource = szPapersource.Replace("flatbed", "");
                szSetconfig = Oslib.XmlReplaceContent(szSetconfig, "papersource", szPapersource, false);
                a_szTask = Oslib.XmlReplaceContent(a_szTask, "setconfig", szSetconfig, false);
            }

            // When patchtogglemode is absent it counts as "none", so IsTogglePatch stays
            // unchanged; nothing in this method clears it.
            if (Oslib.XmlGetContent(ref szSetconfig, "patchtogglemode", "none") != "none")
                IsTogglePatch = true;

            // Applies the [setconfig] rules to the task's setconfig element, targeting "D" or "T"
            // according to the Document setting.
            if (!UpdateXml(ref a_szTask, a_blLexexe, MappingSetConfig, "setconfig"))
                return false;

            szStr = "<setconfig> processed" + LogLabel;
            Oslib.LogDebug(ref szStr);
            return true;
        }

        private bool ProcessStampConfig(ref string a_szTask, bool a_blLexexe)
        {
            string szStr = "process <stampconfig>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            string szStampconfig = Oslib.XmlGetContent(ref a_szTask, "stampconfig");
            if (string.IsNullOrEmpty(szStampconfig))
            {
                szStr = "task missing <stampconfig>: " + a_szTask;
                Oslib.LogError(ref szStr);
                return false;
            }

            if (!UpdateXml(ref a_szTask, a_blLexexe, MappingStampConfig, "stampconfig"))
                return false;

            szStr = "<stampconfig> processed" + LogLabel;
            Oslib.LogDebug(ref szStr);
            return true;
        }

        private bool ProcessCreateCamera(ref string a_szTask, bool a_blLexexe, bool a_blSkipPrompt)
        {
            string szStr = "process <createcamera>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            string szCreateCamera = Oslib.XmlGetContent(ref a_szTask, "createcamera");
            if (string.IsNullOrEmpty(szCreateCamera))
            {
                szStr = "task missing <createcamera>: " + a_szTask;
                Oslib.LogError(ref szStr);
                return false;
            }

            string szCameraId = Oslib.XmlGetContent(ref szCreateCamera, "cameraid");
            string szCameraType = Oslib.XmlGetContent(ref szCreateCamera, "cameratype");
            CameraInfo cameraInfo;
            // The camera type chooses which record receives this camera's data. A flatbed camera
            // is refused, with a dialog only on the device manager path when prompts are allowed,
            // and any other type fails.
            switch (szCameraType)
            {
                case "front":
                    cameraInfo = CameraFront;
                    break;
                case "rear":
                    cameraInfo = CameraRear;
                    break;
                case "flatbed":
                    string szMsg = "FADGI not allowed for flatbed camera";
                    if (!a_blSkipPrompt && !a_blLexexe)
                    {
                        MessageBox.ShowErrorScan(Resources.Strings.ScanErrorFlatbedOnly,
                                                 MessageBox.ExitButton.Cancel,
                                                 szMsg,
                                                 null);
                    }
                    Oslib.LogError(ref szMsg);
                    return false;
                default:
                    szStr = "not a supported cameraid: " + szCreateCamera;
                    Oslib.LogError(ref szStr);
                    return false;
            }
            // Each stored createcamera is checked for the same cameraid; a repeated id fails the
            // task instead of replacing the earlier camera.
            foreach (string szCarNow in CreateCamera)
            {
                string szCarTwo = szCarNow;
                if (szCameraId == Oslib.XmlGetContent(ref szCarTwo, "cameraid"))
                {
                    szStr = "we already have camera: " + szCameraId;
                    Oslib.LogError(ref szStr);
                    return false;
                }
            }

            // The unedited element is stored, and IsAcd is read from it, before UpdateXml rewrites
            // the task copy.
            CreateCamera.Add(szCreateCamera);

            // When autocolordetect is absent it counts as "off", so the flag is not set.
            if (Oslib.XmlGetContent(ref szCreateCamera, "autocolordetect", "off") != "off")
                cameraInfo.IsAcd = true;

            if (!UpdateXml(ref a_szTask, a_blLexexe, MappingCreateCamera, "createcamera"))
                return false;

            szStr = "<createcamera> processed" + LogLabel;
            Oslib.LogDebug(ref szStr);
            return true;
        }

        private bool ProcessWindowAdd(ref string a_szTask, bool a_blLexexe, out string a_szReply)
        {
            string szStr = "process <windowadd>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            a_szReply = "";

            string szWindowAdd = Oslib.XmlGetContent(ref a_szTask, "windowadd");
            if (string.IsNullOrEmpty(szWindowAdd))
            {
                szStr = "task missing <windowadd>: " + a_szTask;
                Oslib.LogError(ref szStr);
                return false;
            }

            string szWindowId = Oslib.XmlGetContent(ref szWindowAdd, "windowid");

            string szCameraId = Oslib.XmlGetContent(ref szWindowAdd, "cameraid");
            string szCameraType = GetCameraType(szCameraId);
            string szWindowType = Oslib.XmlGetContent(ref szWindowAdd, "windowtype");

            CameraInfo cameraInfo;
            // GetCameraType returns "" for a camera id that no createcamera declared, and that
            // case fails here through the default branch.
            switch (szCameraType)
            {
                case "front":
                    cameraInfo = CameraFront;
                    break;
                case "rear":
                    cameraInfo = CameraRear;
                    break;
                case "flatbed":
                    szStr = "FADGI not allowed for flatbed";
                    Oslib.LogError(ref szStr);
                    return false;
                default:
                    szStr = "not a supported cameratype: " + szCameraType;
                    Oslib.LogError(ref szStr);
                    return false;
            }

            bool wIsColor;
            // Only color and bitonal windows are accepted; any other type fails before the window
            // is counted.
            switch (szWindowType)
            {
                case "color":
                    wIsColor = true;
                    break;
                case "bitonal":
                    wIsColor = false;
                    break;
                default:
                    szStr = "not a supported windowtype: " + szWindowAdd;
                    Oslib.LogError(ref szStr);
                    return false;
            }

            bool blAddWindow = false;
            bool blToBecomeFadgi = false;
            bool blSend;
            bool blSendLexexe;
            // Decision table by images per side. One: the first window per camera becomes the
            // FADGI window itself and is sent, while later windows are dropped. Two, without
            // autocolordetect or toggle patch: the first window is kept and gets an extra FADGI
            // copy, while later windows are dropped and recorded as unsupported. Two, with either:
            // the first window gets a copy, and color windows are forwarded while bitonal ones are
            // dropped. Multi: the first window gets a copy and every window is forwarded.
            if (ImagesPerSideIsOne())
            {
                if (cameraInfo.Windows == 0)
                {
                    blAddWindow = false;
                    blToBecomeFadgi = true;
                    blSend = true;
                    blSendLexexe = true;
                }
                else
                {
                    blSend = false;
                    blSendLexexe = false;
                }
            }
            else if (ImagesPerSideIsTwo())
            {
                if (!cameraInfo.IsAcd && !IsTogglePatch)
                {
                    if (cameraInfo.Windows == 0)
                    {
                        blAddWindow = true;
                        blSend = true;
                        blSendLexexe = false;
                    }
                    else
                    {
                        blSend = false;
                        blSendLexexe = false;
                        UpdateUnsupportedFeature(Resources.Strings.UnsupportedMultiple);
                    }
                }
                else if (cameraInfo.Windows == 0)
                {
                    blAddWindow = true;
                    blSend = wIsColor;
                    blSendLexexe = false;
                }
                else
                {
                    blSend = wIsColor;
                    blSendLexexe = false;
                }
            }
            else if (ImagesPerSideIsMulti())
            {
                if (cameraInfo.Windows == 0)
                {
                    blAddWindow = true;
                    blSend = true;
                    blSendLexexe = false;
                }
                else
                {
                    blSend = true;
                    blSendLexexe = false;
                }
            }
            else
            {
                // An images-per-side value outside 0..4 leaves the window unedited and uncounted
                // and answers success locally instead of forwarding it.
                szStr = "<windowadd> processed - unsupported Images per side: " + szWindowId;
                Oslib.LogError(ref szStr);
                szStr = "success";
                a_szReply = Oslib.XmlTaskGenerateReportStatus(ref szStr);
                return true;
            }

            // Dropped windows are counted too, so Windows is zero only for the first windowadd of
            // each camera.
            cameraInfo.Windows++;
            cameraInfo.WindowIds.Add(szWindowId);

            if ((blAddWindow || blToBecomeFadgi))
            {
                // The rules run on the windowadd content itself, with no tag. Because the target
                // comes from the Document setting rather than "N", the resolution, and on the
                // Lexexe path the compression, are also forced.
                if (!UpdateXml(ref szWindowAdd,
                               a_blLexexe,
                               MappingWindowAdd))
                    return false;

                string szWindowIdCopy;
                if (blToBecomeFadgi)
                {
                    szStr = "changed to become FADGI window: " + szWindowId;
                    Oslib.LogDebug(ref szStr);
                    // In one-image mode the task's own windowadd is replaced by the FADGI-edited
                    // content and keeps its original id.
                    a_szTask = Oslib.XmlReplaceContent(a_szTask, "windowadd", szWindowAdd, false);
                    szWindowIdCopy = szWindowId;
                }
                else
                {
                    // The copy's id is the original id followed by "f", so window "2" yields "2f".
                    // The copy is sent at once as its own task to the same back end, and a reply
                    // without success status fails the original windowadd.
                    szWindowIdCopy = szWindowId + "f";
                    szWindowAdd = Oslib.XmlReplaceContent(szWindowAdd, "windowid",szWindowIdCopy, false);
                    szStr = "added FADGI window: " + szWindowIdCopy;
                    Oslib.LogDebug(ref szStr);
                    string szTaskAdd = (Oslib.XmlTaskBegin() +
                                        "\t<windowadd>" + szWindowAdd + "</windowadd>\n" +
                                        Oslib.XmlTaskEnd());
                    szStr = "this extra window is going to " + (a_blLexexe ? "hippo" : "devman");
                    szStr += ": " + szTaskAdd;
                    Oslib.LogDebug(ref szStr);
                    string szReplyAdd = a_blLexexe ?
                            _Lexexe.HipEntry(szTaskAdd) :
                            _Driverext.DevicemanagerentryAdf(ref szTaskAdd);
                    if (!Oslib.XmlIsStatusSuccess(ref szReplyAdd))
                    {
                        szStr = "unable to send window: " + szWindowIdCopy;
                        Oslib.LogError(ref szStr);
                        return false;
                    }
                }

                // These ids are recorded only for the first window of each camera, which is the
                // only one given a FADGI window; ProcessSetWindowOrder uses them to place that
                // window.
                cameraInfo.WindowIdOrig = szWindowId;
                cameraInfo.WindowIdFadgi = szWindowIdCopy;
                FadgiWindowIds.Add(szWindowIdCopy);
            }

            // On the Lexexe path, only the in-place FADGI window from one-image mode is forwarded;
            // every other windowadd, including the original behind a copy, is answered with
            // success locally.
            if (a_blLexexe)
            {
                if (!blSendLexexe)
                {
                    szStr = "<windowadd> processed - skipped, doesn't go to hippo: " +
                            szWindowId;
                    Oslib.LogDebug(ref szStr);
                    szStr = "success";
                    a_szReply = Oslib.XmlTaskGenerateReportStatus(ref szStr);
                    return true;
                }
            }
            else
            {
                if (!blSend)
                {
                    szStr = "<windowadd> processed - skipped, doesn't go to hippo: " +
                            szWindowId;
                    Oslib.LogDebug(ref szStr);
                    szStr = "success";
                    a_szReply = Oslib.XmlTaskGenerateReportStatus(ref szStr);
                    return true;
                }
                // Records the windows that actually reach the device manager, so that
                // setwindoworder can leave out the ones that were dropped.
                cameraInfo.WindowIdsKeep.Add(szWindowId);
            }

            // Forwarded windows that are not themselves FADGI windows get only the rules whose
            // DocTarget contains "N". "N" also skips the forced resolution and compression in
            // UpdateXml.
            if (!blToBecomeFadgi)
            {
                if (!UpdateXml(ref a_szTask, a_blLexexe, MappingWindowAdd, "windowadd", "N"))
                    return false;
            }

            szStr = "<windowadd> processed - ok to send: " + szWindowId + LogLabel;
            Oslib.LogDebug(ref szStr);
            return true;
        }

        private bool ProcessSetWindowOrder(ref string a_szTask, bool a_blLexexe)
        {
            string szStr = "process <setwindoworder>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            string szSetwindoworder = Oslib.XmlGetContent(ref a_szTask, "setwindoworder");
            if (string.IsNullOrEmpty(szSetwindoworder))
            {
                szStr = "task missing <setwindoworder>: " + a_szTask;
                Oslib.LogError(ref szStr);
                return false;
            }

            string szSetwindoworderTaskNew = "";

            bool blFadgiBefore = ImagesPerSideIsFadgiBefore();
            bool blFadgiAfter = ImagesPerSideIsFadgiAfter();
            // Every id in the incoming order must belong to a front or rear window added in this
            // setup; an unknown id fails the whole task.
            foreach (string szWindowIdOrig in Oslib.XmlGetListItems(ref a_szTask, "setwindoworder", "windowid"))
            {
                CameraInfo cameraInfo;
                if (CameraFront.WindowIds.Contains(szWindowIdOrig))
                {
                    cameraInfo = CameraFront;
                }
                else if (CameraRear.WindowIds.Contains(szWindowIdOrig))
                {
                    cameraInfo = CameraRear;
                }
                else
                {
                    szStr = "windowid not found: " + szWindowIdOrig;
                    Oslib.LogError(ref szStr);
                    return false;
                }

                // On the Lexexe path, the list keeps only each camera's FADGI window, placed where
                // its original window was listed, and leaves out every other id.
                if (a_blLexexe)
                {
                    if (cameraInfo.WindowIdOrig == szWindowIdOrig)
                        szSetwindoworderTaskNew += "\t<windowid>" + cameraInfo.WindowIdFadgi + "</windowid>\n\t";
                }
                else
                {
                    // On the device manager path, windows that were dropped at windowadd are left
                    // out of the new order.
                    if (!cameraInfo.WindowIdsKeep.Contains(szWindowIdOrig))
                    {
                        szStr = "<setwindoworder> skipping window" + szWindowIdOrig;
                        Oslib.LogDebug(ref szStr);
                        continue;
                    }

                    // With images-per-side 1 or 3, the FADGI window goes just before the camera's
                    // first listed kept window. With 2 or 4, it goes after the last one, when
                    // WindowIdsKeep becomes empty. For example, kept front windows 1 and 2 with
                    // the value 2 turn the order 1, 2 into 1, 2, 1f.
                    if (blFadgiBefore && !cameraInfo.InSetwindoworder)
                    {
                        szSetwindoworderTaskNew += "\t<windowid>" + cameraInfo.WindowIdFadgi + "</windowid>\n\t";
                        cameraInfo.InSetwindoworder = true;
                    }

                    szSetwindoworderTaskNew += "\t<windowid>" + szWindowIdOrig + "</windowid>\n\t";

                    cameraInfo.WindowIdsKeep.Remove(szWindowIdOrig);

                    if (blFadgiAfter && !cameraInfo.InSetwindoworder && cameraInfo.WindowIdsKeep.Count == 0)
                    {
                        szSetwindoworderTaskNew += "\t<windowid>" + cameraInfo.WindowIdFadgi + "</windowid>\n\t";
                        cameraInfo.InSetwindoworder = true;
                    }
                }
            }

            // The leading newline and tab keep the rebuilt list indented inside the element; for
            // value 0 neither insertion applies, and the list keeps only the kept original ids.
            a_szTask = Oslib.XmlReplaceContent(a_szTask, "setwindoworder", ("\n\t" + szSetwindoworderTaskNew), false);
            szStr = "<setwindoworder> processed - added window" + LogLabel;
            Oslib.LogDebug(ref szStr);
            return true;
        }

        private bool ProcessSetupEnd(bool a_blLexexe, bool a_blSkipPrompt)
        {
            string szStr = "process <setupend>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            // A setup that already failed ends without prompting and reports success.
            if (SetupError)
                return true;

            // Each feature becomes a " - text" line with CRLF, and the lines are inserted into the
            // localized warning. Any answer but Yes fails setupend. When prompts are skipped or
            // the call is on the Lexexe path, setup continues and the continuation is logged.
            if (UnsupportedFeatures.Count > 0)
            {
                string szFeatures = "";
                foreach (string szFeature in UnsupportedFeatures)
                    szFeatures += " - " + szFeature + "\r\n";

                string szMessage = string.Format(Resources.Strings.ScanErrorSettings, szFeatures);
                szStr = "user did not want to turn off image settings";
                if (!a_blSkipPrompt && !a_blLexexe)
                {
                    if (MessageBox.ShowYesNoWarning(szMessage,
                                                    MessageBox.ExitButton.No,
                                                    szStr,
                                                    null) != System.Windows.Forms.DialogResult.Yes)
                    {
                        Oslib.LogInfo(ref szStr);
                        return false;
                    }
                }
                szStr = "user continued with features turned off";
                Oslib.LogInfo(ref szStr);
            }
            return true;
        }

        private string ProcessGetConfig(ref string a_szTask, bool a_blLexexe)
        {
            string szStr = "process <getconfig>" + LogLabel;
            Oslib.LogDebug(ref szStr);

            // Only a device manager getconfig for paperdetected is answered here, and only when
            // flatbed is off or the flatbed accessory is connected. The built reply wraps a
            // success status and paperdetected true in a full task. Every other case returns "",
            // so the task is forwarded.
            if (!a_blLexexe)
            {
                if (Oslib.XmlGetContent(ref a_szTask, "id") == "paperdetected")
                {
                    if (FlatbedTurnedOff || FlatbedAccConnected)
                    {
                        szStr = "lie and always say there is paper in the ADF";
                        Oslib.LogDebug(ref szStr);
                        szStr = "success";
                        return (Oslib.XmlTaskBegin() +
                                Oslib.XmlTaskGenerateReportStatus(ref szStr, null, null, false) +
                                "\t<reportconfig>" +
                                    "\t\t<paperdetected>" + "true" + "</paperdetected>\n" +
                                "\t</reportconfig>\n" +
                                Oslib.XmlTaskEnd());
                    }
                }
            }

            return "";
        }

        private bool CheckPaperSource(string a_szPapersource, bool a_blLexexe, bool a_blSkipPrompt)
        {
            string szStr;
            // Three outcomes. After flatbed has been turned off, every later check passes. A
            // papersource of exactly "flatbed" fails, showing a dialog only on the device manager
            // path when prompts are allowed. A papersource containing flatbed with another source
            // turns flatbed off and records it as unsupported.
            if (FlatbedTurnedOff)
            {
                szStr = "flatbed already turned off";
                Oslib.LogDebug(ref szStr);
                return true;
            }
            if (!a_szPapersource.Contains("flatbed"))
            {
                szStr = "no flatbed in papersource, so nothing to check";
                Oslib.LogDebug(ref szStr);
                return true;
            }

            if (a_szPapersource == "flatbed")
            {
                szStr = "FADGI not allowed for flatbed only" + LogLabel;
                if (!a_blSkipPrompt && !a_blLexexe)
                {
                    MessageBox.ShowErrorScan(Resources.Strings.ScanErrorFlatbedOnly,
                                             MessageBox.ExitButton.Cancel,
                                             szStr,
                                             null);
                }
                Oslib.LogError(ref szStr);
                return false;
            }

            szStr = "TURNING OFF flatbed" + LogLabel;
            Oslib.LogDebug(ref szStr);
            UpdateUnsupportedFeature(Resources.Strings.UnsupportedFlatbed);
            FlatbedTurnedOff = true;
            return true;
        }

        private string GetCameraType(string a_szCameraId)
        {
            // Returns the cameratype of the first stored createcamera with a matching cameraid, or
            // "" after logging when none matches.
            foreach (string szCarNow in CreateCamera)
            {
                string szCarTwo = szCarNow;
                if (a_szCameraId == Oslib.XmlGetContent(ref szCarTwo, "cameraid"))
                {
                    return Oslib.XmlGetContent(ref szCarTwo, "cameratype");
                }
            }
            string szStr = "cameraid not found: " + a_szCameraId;
            Oslib.LogError(ref szStr);
            return "";
        }

        private bool GetFadgiSettings()
        {
            string szStr = "read mappings"+ LogLabel;
            Oslib.LogDebug(ref szStr);
            // The lists are cleared before parsing, so each setupbegin starts from the document
            // alone. A parse failure returns false with the lists only partly filled.
            MappingSetConfig.Clear();
            MappingStampConfig.Clear();
            MappingCreateCamera.Clear();
            MappingWindowAdd.Clear();

            List<Mapping> lmapping = null;

            string szSettings = Properties.Resources.SettingsDocument;
            if (szSettings == null)
            {
                szStr = "Settings file not found";
                Oslib.LogError(ref szStr);
                return false;
            }

            using (var sr = new StringReader(szSettings))
            {
                string szLine;
                while ((szLine = sr.ReadLine()) != null)
                {
                    // Whole-line comments start with ';' or "//". Text after "//" on a data line
                    // is cut off, so a value cannot contain "//".
                    szLine = szLine.Trim();
                    if (szLine == "" || szLine.StartsWith(';') || szLine.StartsWith("//"))
                        continue;
                    szLine = szLine.Split("//", StringSplitOptions.None)[0].TrimEnd();
                    // A bracketed line chooses the list that the following lines fill, and an
                    // unknown section name fails the load.
                    if (szLine.StartsWith('[') && szLine.EndsWith(']'))
                    {
                        switch (szLine)
                        {
                            case "[setconfig]":
                                lmapping = MappingSetConfig;
                                continue;
                            case "[stampconfig]":
                                lmapping = MappingStampConfig;
                                continue;
                            case "[createcamera]":
                                lmapping = MappingCreateCamera;
                                continue;
                            case "[windowadd]":
                                lmapping = MappingWindowAdd;
                                continue;
                            default:
                                szStr = "unsupported section: " + szLine;
                                Oslib.LogError(ref szStr);
                                return false;
                        }
                    }
                    if (lmapping == null)
                    {
                        szStr = "no section at beginning of data";
                        Oslib.LogError(ref szStr);
                        return false;
                    }

                    // Columns are split on whitespace, so no value can contain a space. For
                    // example, the six-column line "a DT set x y all" becomes Id a, DocTarget DT,
                    // Action set, Value x, Default y, Types "all;" and an empty Resource.
                    char[] separators = {' ', '\t', '\r', '\n'};
                    string[] lszCell = szLine.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    if (lszCell.Length == 7)
                    {
                        lmapping.Add(new Mapping(lszCell[0],
                                                 lszCell[1],
                                                 lszCell[2],
                                                 lszCell[3],
                                                 lszCell[4],
                                                 lszCell[5],
                                                 lszCell[6]));
                    }
                    else if (lszCell.Length == 6)
                    {
                        lmapping.Add(new Mapping(lszCell[0],
                                                 lszCell[1],
                                                 lszCell[2],
                                                 lszCell[3],
                                                 lszCell[4],
                                                 lszCell[5],
                                                 ""));
                    }
                    else
                    {
                        szStr = "invalid mapping line: " + szLine;
                        Oslib.LogError(ref szStr);
                        return false;
                    }
                }
            }

            szStr = "mappings have been read";
            Oslib.LogDebug(ref szStr);
            return true;
        }

        /// <summary>
        /// ImagesPerSide values 2 and 4 put the FADGI window after a camera's kept windows in
        /// setwindoworder.
        /// </summary>
        static private bool ImagesPerSideIsFadgiAfter()
        {
            if (SettingsConfig.ImagesPerSide.Value == 2)
                return true;
            if (SettingsConfig.ImagesPerSide.Value == 4)
                return true;
            return false;
        }

        /// <summary>
        /// ImagesPerSide values 1 and 3 put the FADGI window before a camera's kept windows in
        /// setwindoworder.
        /// </summary>
        static private bool ImagesPerSideIsFadgiBefore()
        {
            if (SettingsConfig.ImagesPerSide.Value == 1)
                return true;
            if (SettingsConfig.ImagesPerSide.Value == 3)
                return true;
            return false;
        }

        /// <summary>
        /// ImagesPerSide value 0 is the one-image mode, which matches rules typed "I1".
        /// </summary>
        static private bool ImagesPerSideIsOne()
        {
            if (SettingsConfig.ImagesPerSide.Value == 0)
                return true;
            return false;
        }

        /// <summary>
        /// ImagesPerSide values 1 and 2 are the two-image mode, which matches rules typed "I2".
        /// </summary>
        static private bool ImagesPerSideIsTwo()
        {
            if (SettingsConfig.ImagesPerSide.Value == 1)
                return true;
            if (SettingsConfig.ImagesPerSide.Value == 2)
                return true;
            return false;
        }

        /// <summary>
        /// ImagesPerSide values 3 and 4 are the multi-image mode, which matches rules typed "IM".
        /// </summary>
        static private bool ImagesPerSideIsMulti()
        {
            if (SettingsConfig.ImagesPerSide.Value == 3)
                return true;
            if (SettingsConfig.ImagesPerSide.Value == 4)
                return true;
            return false;
        }

        private bool UpdateXml(ref string a_szXml, bool a_blLexexe, List<Mapping> a_lmapping,
                               string a_szXmlTag = "", string a_szDocTarget = "")
        {
            // An empty rule list leaves the XML untouched and succeeds.
            if (a_lmapping.Count < 1)
                return true;

            string szXmlFocus;
            // With a tag, the rules work on that element's content, and the result is written back
            // into a_szXml. Without a tag, a_szXml is itself the content that is edited.
            if (string.IsNullOrEmpty(a_szXmlTag))
            {
                szXmlFocus = a_szXml;
            }
            else
            {
                szXmlFocus = Oslib.XmlGetContent(ref a_szXml, a_szXmlTag);
                if (string.IsNullOrEmpty(szXmlFocus))
                {
                    string szStr = "missing tag: " + a_szXmlTag;
                    Oslib.LogError(ref szStr);
                    return false;
                }
            }

            string szTarget = a_szDocTarget;
            // The target is one letter: an explicit value such as "N", or "D" or "T" according to
            // the Document setting. A rule applies only when its DocTarget column contains that
            // letter.
            if (string.IsNullOrEmpty(szTarget))
                szTarget = (SettingsConfig.Document.Value ? "D" : "T");

            string szFadgiType = SettingsDriverext.FadgiType.Value;

            bool bFadgiTypeF1I1 = ImagesPerSideIsOne();
            bool bFadgiTypeF2I2 = ImagesPerSideIsTwo();
            bool bFadgiTypeF2IM = ImagesPerSideIsMulti();

            foreach (var mapping in a_lmapping)
            {
                string szDebugId = (mapping.Id + " (" + szTarget + ": " + mapping.Types + ")");
                string szDebug;
                if (!mapping.DocTarget.Contains(szTarget))
                {
                    szDebug = "skipping " + szDebugId + " - does not apply to what is being scanned";
                    Oslib.LogDebug(ref szDebug);
                    continue;
                }

                // A rule's Types match on "all", the device's FADGI type, the current
                // images-per-side class, or "h" on the Lexexe path. For example, "F2;I2;" on an F1
                // device with ImagesPerSide 1 matches through "I2;".
                bool bNow = false;
                if (mapping.Types == "all;")
                {
                    bNow = true;
                }
                else if (szFadgiType != "" && mapping.Types.Contains(szFadgiType + ";"))
                {
                    bNow = true;
                }
                else if (bFadgiTypeF1I1 && mapping.Types.Contains("I1;"))
                {
                    bNow = true;
                }
                else if (bFadgiTypeF2I2 && mapping.Types.Contains("I2;"))
                {
                    bNow = true;
                }
                else if (bFadgiTypeF2IM && mapping.Types.Contains("IM;"))
                {
                    bNow = true;
                }
                else if (a_blLexexe && mapping.Types.Contains("h;"))
                {
                    bNow = true;
                }
                if (!bNow)
                {
                    szDebug = "skipping " + szDebugId + " - does not apply to this scanner";
                    Oslib.LogDebug(ref szDebug);
                    continue;
                }

                switch (mapping.Action)
                {
                    case "NOT":
                        // NOT never edits the XML. When the current value, or the default if the
                        // element is absent, equals the forbidden value, it only records the
                        // rule's feature text.
                        if (Oslib.XmlGetContent(ref szXmlFocus, mapping.Id, mapping.Default) != mapping.Value)
                            continue;
                        szDebug = "NEED to change " + szDebugId + ", it is not allowed to be " + mapping.Value;
                        Oslib.LogDebug(ref szDebug);
                        UpdateUnsupportedFeature(mapping);
                        continue;
                    case "set":
                        string szValue = mapping.Value;
                        // Ids that start with "drvlet" and end with "data" collect values instead
                        // of replacing them: an existing "a" plus rule value "b" gives "a;b", and
                        // the value is always written.
                        if (mapping.Id.StartsWith("drvlet") && mapping.Id.EndsWith("data"))
                        {
                            string szMultivalue = Oslib.XmlGetContent(ref szXmlFocus, mapping.Id);
                            if (!string.IsNullOrEmpty(szMultivalue))
                                szMultivalue += ";";
                            szMultivalue += mapping.Value;
                            szValue = szMultivalue;
                        }
                        else
                        {
                            // For other ids, the rule is skipped when the value already matches,
                            // with an absent element counting as the default. When the value is
                            // changed and the rule names a resource, that change is recorded as an
                            // unsupported feature.
                            if (Oslib.XmlGetContent(ref szXmlFocus, mapping.Id, mapping.Default) == mapping.Value)
                            {
                                szDebug = "skipping " + szDebugId + " - already " + mapping.Value;
                                Oslib.LogDebug(ref szDebug);
                                continue;
                            }
                        }
                        szDebug = "TURNING OFF/CHANGING " + szDebugId + " to " + mapping.Value;
                        Oslib.LogDebug(ref szDebug);
                        szXmlFocus = Oslib.XmlUpdateContent(ref szXmlFocus, mapping.Id, szValue);
                        if (!string.IsNullOrEmpty(mapping.Resource))
                            UpdateUnsupportedFeature(mapping);
                        continue;
                    default:
                        szDebug = "programmer error - unsupported mapping action: " + mapping.Action;
                        Oslib.LogError(ref szDebug);
                        return false;
                }
            }

            // Rules for windows other than "N" then force the resolution from the Resolution
            // setting, for example 300 becomes "300_dpi". On the Lexexe path they also force JPEG
            // with good quality when compression is on, or no compression when it is off.
            if (a_lmapping == MappingWindowAdd && szTarget != "N")
            {
                string sz = SettingsConfig.Resolution.Value.ToString();
                szXmlFocus = Oslib.XmlReplaceContent(szXmlFocus, "imageresolutionx", (sz + "_dpi"), false);
                string szDebug = ("FORCING imageresolutionx to " + sz);
                Oslib.LogDebug(ref szDebug);
                if (a_blLexexe)
                {
                    if (SettingsConfig.Compressed.Value)
                    {
                        szXmlFocus = Oslib.XmlReplaceContent(szXmlFocus, "compressionmode", "jpeg", false);
                        szDebug = "FORCING compressionmode to jpeg";
                        Oslib.LogDebug(ref szDebug);
                        szXmlFocus = Oslib.XmlReplaceContent(szXmlFocus, "compressionjpegquality", "good", false);
                        szDebug = "FORCING compressionjpegquality to good";
                        Oslib.LogDebug(ref szDebug);

                    }
                    else
                    {
                        szXmlFocus = Oslib.XmlReplaceContent(szXmlFocus, "compressionmode", "none", false);
                        szDebug = "FORCING compressionmode to none";
                        Oslib.LogDebug(ref szDebug);
                    }
                }
            }

            if (string.IsNullOrEmpty(a_szXmlTag))
            {
                a_szXml = szXmlFocus;
            }
            else
            {
                a_szXml = Oslib.XmlReplaceContent(a_szXml, a_szXmlTag, szXmlFocus, false);
            }
            return true;
        }

        /// <summary>
        /// Looks up the rule's resource name in the localized string table. A missing name or an
        /// empty lookup result is logged, returns false and records nothing.
        /// </summary>
        private bool UpdateUnsupportedFeature(Mapping a_mapping)
        {
            string szStr;
            if (string.IsNullOrEmpty(a_mapping.Resource))
            {
                szStr = "programmer error - resource name not provided: " + a_mapping.Id;
                Oslib.LogError(ref szStr);
                return false;
            }

            string szFeature = Resources.Strings.ResourceManager.GetString(a_mapping.Resource);
            if (string.IsNullOrEmpty(szFeature))
            {
                szStr = "programmer error - resource name not found: " + a_mapping.Resource;
                Oslib.LogError(ref szStr);
                return false;
            }

            UpdateUnsupportedFeature(szFeature);
            return true;
        }

        private void UpdateUnsupportedFeature(string a_szText)
        {
            // Duplicate texts are dropped, so each feature is listed once, in the order first
            // seen.
            if (!UnsupportedFeatures.Contains(a_szText))
                UnsupportedFeatures.Add(a_szText);
        }
    }
}
