/*
 * Keeps an in-memory list of ActionInfo entries built from the scanner configurations that
 * CfgmgrCore reports for a model directory, and counts how many have a button assigned. Refresh
 * rebuilds both from scratch. Move asks CfgmgrCore to reorder configurations by list position,
 * then rebuilds. Close empties both. Callers read entries through the indexer or with foreach.
 */
using System;
using System.Collections.Generic;
using drvletcore;

namespace ixtadex
{
    public class  ActionInfoList
    {
        /// <summary>
        /// Counts configurations with ButtonAllowed true and a Button other than eBTN.BTN_FIRST;
        /// recomputed by Refresh and reset to 0 by Close.
        /// </summary>
        public int Buttons { get; private set; } = 0;
        public int Count { get { return m_lactioninfo.Count; } }

        readonly List<ActionInfo> m_lactioninfo = new();

        public void Close() {
            string szLogMessage = "closing list";
            string szLogFilepath = @"U:\P4Build\sw-host_w_dev\ixtadex\source\ActionInfoList.cs"; int iLogLine = 30;
            Oslib.LogDebug(ref szLogMessage, ref szLogFilepath, ref iLogLine);
            m_lactioninfo.Clear();
            Buttons = 0;
        }

        public void Refresh(string a_szModelDir)
        {
            string szLogMessage = "refresh list of actions: " + a_szModelDir; string szLogFilepath = @"U:\P4Build\sw-host_w_dev\ixtadex\source\ActionInfoList.cs"; int iLogLine = 42;
            Oslib.LogDebug(ref szLogMessage, ref szLogFilepath, ref iLogLine);
            m_lactioninfo.Clear();
            Buttons = 0;
            // Each configuration becomes one ActionInfo in the same order, so list indexes match
            // the positions Move passes back to CfgmgrCore.
            CfgmgrDataConfig[] atycfgmgrdataconfigs = CfgmgrCore.ScannerConfigs(a_szModelDir).ToArray();
            foreach (CfgmgrDataConfig tyCfgmgrDataConfig in atycfgmgrdataconfigs) {
                m_lactioninfo.Add(new ActionInfo(a_szModelDir, tyCfgmgrDataConfig));
                if (tyCfgmgrDataConfig.ButtonAllowed == true) {
                    if (tyCfgmgrDataConfig.Button != eBTN.BTN_FIRST)
                        Buttons++;
                }
            }
        }

        public bool Move(string a_szModelDir, ActionInfo a_actioninfoFrom, ActionInfo a_actioninfoTo) {
            bool bResult = true;
            // IndexOf gives -1 for an entry not in the list, and that -1 is passed on to
            // ScannerConfigMove unchanged.
            int iIndexFrom = m_lactioninfo.IndexOf(a_actioninfoFrom);
            int iIndexTo = m_lactioninfo.IndexOf(a_actioninfoTo);
            if (CfgmgrCore.ScannerConfigMove(a_szModelDir, iIndexFrom, iIndexTo) == false) {
                bResult = false;
            }
            // Refresh runs even when the move fails, so the list always matches what CfgmgrCore
            // reports afterwards.
            Refresh(a_szModelDir);

            return bResult;
        }

        /// <summary>
        /// A public GetEnumerator is enough for foreach, even though the class does not implement
        /// IEnumerable.
        /// </summary>
        public IEnumerator<ActionInfo> GetEnumerator()
        {
            foreach (ActionInfo element in m_lactioninfo)
            {
                yield return element;
            }

        }


        /// <summary>
        /// A get outside 0..Count-1 returns null instead of throwing; an out-of-range or null set
        /// is ignored.
        /// </summary>
        public ActionInfo this[int a_iIndex]
        {
            get
            {
                if ((a_iIndex < 0) || (a_iIndex >= Count))
                    return null;
                return m_lactioninfo[a_iIndex];
            }
            set
            {
                if ((a_iIndex < 0) || (a_iIndex >= Count))
                    return;
                if (value == null)
                    return;
                m_lactioninfo[a_iIndex] = value;
            }
        }
    }
}
