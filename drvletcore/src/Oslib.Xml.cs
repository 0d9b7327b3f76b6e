using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace drvletcore
{
    /// <summary>
    /// The XML helpers of the task and reply format: plain string parsers, so that a fragment
    /// (several elements side by side, CDATA, tags such as &lt;1&gt;) is read as it is written.
    /// </summary>
    public sealed partial class Oslib
    {
        private const string CdataBegin = "<![CDATA[";
        private const string CdataEnd = "]]>";

        /// <summary>
        /// Finds the first element a_szTag at or after a_iFrom, by its text: a tag inside a CDATA
        /// section counts too (ixtadex's IPC reads its fields so). Nested elements of the same name
        /// are counted. Returns false when there is none.
        /// </summary>
        private static bool XmlFind(string a_szXml, string a_szTag, int a_iFrom, out int a_iOpen, out int a_iContent, out int a_iContentEnd, out int a_iEnd)
        {
            a_iOpen = a_iContent = a_iContentEnd = a_iEnd = -1;
            if (string.IsNullOrEmpty(a_szXml) || string.IsNullOrEmpty(a_szTag))
            {
                return false;
            }
            int iDepth = 0;
            int i = a_iFrom;
            while ((i = a_szXml.IndexOf('<', i)) >= 0)
            {
                bool blClose = (i + 1 < a_szXml.Length) && a_szXml[i + 1] == '/';
                int iName = i + (blClose ? 2 : 1);
                int iGt = a_szXml.IndexOf('>', iName);
                if (iGt < 0)
                {
                    return false;
                }
                bool blMatch = string.CompareOrdinal(a_szXml, iName, a_szTag, 0, a_szTag.Length) == 0
                    && (iName + a_szTag.Length < a_szXml.Length)
                    && " \t\r\n/>".IndexOf(a_szXml[iName + a_szTag.Length]) >= 0;
                if (blMatch)
                {
                    bool blSelfClosing = !blClose && a_szXml[iGt - 1] == '/';
                    if (!blClose && iDepth == 0)
                    {
                        a_iOpen = i;
                        a_iContent = iGt + 1;
                        if (blSelfClosing)
                        {
                            a_iContentEnd = a_iContent;
                            a_iEnd = a_iContent;
                            return true;
                        }
                        iDepth = 1;
                    }
                    else if (!blClose && !blSelfClosing)
                    {
                        iDepth++;
                    }
                    else if (blClose && iDepth > 0 && --iDepth == 0)
                    {
                        a_iContentEnd = i;
                        a_iEnd = iGt + 1;
                        return true;
                    }
                }
                i = iGt + 1;
            }
            return false;
        }

        /// <summary>
        /// The content of the first element a_szTag (inside a_szParent when one is named), or the
        /// default when there is none (or, with a_blEmptyIsDefault, when it is empty). Content
        /// that is one CDATA section comes back without its wrapper.
        /// </summary>
        public static string XmlGetContent(in string a_szXml, in string a_szTag, in string a_szDefault = "", in bool a_blEmptyIsDefault = false, in string a_szParent = "")
        {
            string szXml = a_szXml;
            if (!string.IsNullOrEmpty(a_szParent))
            {
                szXml = XmlGetContent(a_szXml, a_szParent, null);
            }
            if (szXml == null || !XmlFind(szXml, a_szTag, 0, out _, out int iContent, out int iContentEnd, out _))
            {
                return a_szDefault;
            }
            string szContent = szXml.Substring(iContent, iContentEnd - iContent);
            string szTrim = szContent.Trim();
            if (szTrim.StartsWith(CdataBegin, StringComparison.Ordinal) && szTrim.EndsWith(CdataEnd, StringComparison.Ordinal)
                && szTrim.IndexOf(CdataEnd, StringComparison.Ordinal) == szTrim.Length - CdataEnd.Length)
            {
                szContent = szTrim.Substring(CdataBegin.Length, szTrim.Length - CdataBegin.Length - CdataEnd.Length);
            }
            if (a_blEmptyIsDefault && szContent.Trim() == "")
            {
                return a_szDefault;
            }
            return szContent;
        }

        public static bool XmlGetContentBool(in string a_szXml, in string a_szTag, in bool a_blDefault)
        {
            return XmlGetContentBool(a_szXml, a_szTag) ?? a_blDefault;
        }

        /// <summary>
        /// true or false from the element's text; null when the element is missing or holds neither.
        /// </summary>
        public static bool? XmlGetContentBool(in string a_szXml, in string a_szTag)
        {
            switch (XmlGetContent(a_szXml, a_szTag, null)?.Trim().ToLowerInvariant())
            {
                case "true":
                case "1":
                    return true;
                case "false":
                case "0":
                    return false;
                default:
                    return null;
            }
        }

        public static string XmlGetAttribute(in string a_szXml, in string a_szTag, in string a_szAttribute)
        {
            if (!XmlFind(a_szXml, a_szTag, 0, out int iOpen, out int iContent, out _, out _))
            {
                return "";
            }
            Match match = Regex.Match(a_szXml.Substring(iOpen, iContent - iOpen), "\\s" + Regex.Escape(a_szAttribute) + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')");
            return match.Success ? match.Groups[2].Value + match.Groups[3].Value : "";
        }

        /// <summary>
        /// The content of every a_szItemTag inside the first a_szListTag (the whole XML when the
        /// list tag is empty).
        /// </summary>
        public static List<string> XmlGetListItems(in string a_szXml, in string a_szListTag, in string a_szItemTag)
        {
            List<string> lszItems = new List<string>();
            string szList = string.IsNullOrEmpty(a_szListTag) ? a_szXml : XmlGetContent(a_szXml, a_szListTag, null);
            int iFrom = 0;
            while (szList != null && XmlFind(szList, a_szItemTag, iFrom, out _, out int iContent, out int iContentEnd, out int iEnd))
            {
                lszItems.Add(szList.Substring(iContent, iContentEnd - iContent));
                iFrom = iEnd;
            }
            return lszItems;
        }

        public static string XmlGetStatus(in string a_szReply)
        {
            return XmlGetContent(a_szReply, "status").Trim();
        }

        public static string XmlGetStatusInfo(in string a_szReply)
        {
            return XmlGetContent(a_szReply, "statusinfo").Trim();
        }

        public static bool XmlIsStatusSuccess(in string a_szReply)
        {
            return XmlGetStatus(a_szReply) == "success";
        }

        private static string XmlInsert(string a_szXml, string a_szTag, string a_szInsert, bool a_blAll, bool a_blAfterClosing)
        {
            string szXml = a_szXml ?? "";
            int iFrom = 0;
            while (XmlFind(szXml, a_szTag, iFrom, out _, out int iContent, out _, out int iEnd))
            {
                int iAt = a_blAfterClosing ? iEnd : iContent;
                szXml = szXml.Insert(iAt, a_szInsert ?? "");
                iFrom = iEnd + (a_szInsert ?? "").Length;
                if (!a_blAll)
                {
                    break;
                }
            }
            return szXml;
        }

        /// <summary>
        /// Inserts the text right after the first &lt;/tag&gt; (every one with a_blAll).
        /// </summary>
        public static string XmlInsertAfterClosingTag(in string a_szXml, in string a_szTag, in string a_szInsert, in bool a_blAll = false)
        {
            return XmlInsert(a_szXml, a_szTag, a_szInsert, a_blAll, true);
        }

        /// <summary>
        /// Inserts the text right after the first &lt;tag&gt; (every one with a_blAll).
        /// </summary>
        public static string XmlInsertAfterOpenTag(in string a_szXml, in string a_szTag, in string a_szInsert, in bool a_blAll = false)
        {
            return XmlInsert(a_szXml, a_szTag, a_szInsert, a_blAll, false);
        }

        /// <summary>
        /// Replaces the content of the first element a_szTag (every one with a_blAll); the XML
        /// stays as it is when there is none.
        /// </summary>
        public static string XmlReplaceContent(in string a_szXml, in string a_szTag, in string a_szValue, in bool a_blAll = false)
        {
            string szXml = a_szXml ?? "";
            string szValue = a_szValue ?? "";
            int iFrom = 0;
            while (XmlFind(szXml, a_szTag, iFrom, out int iOpen, out int iContent, out int iContentEnd, out int iEnd))
            {
                if (iContentEnd == iEnd)
                {
                    // <tag/> becomes <tag>value</tag>
                    string szOpen = szXml.Substring(iOpen, iContent - iOpen - 2).TrimEnd() + ">";
                    szXml = szXml.Substring(0, iOpen) + szOpen + szValue + "</" + a_szTag + ">" + szXml.Substring(iEnd);
                    iFrom = iOpen + szOpen.Length + szValue.Length;
                }
                else
                {
                    szXml = szXml.Substring(0, iContent) + szValue + szXml.Substring(iContentEnd);
                    iFrom = iContent + szValue.Length;
                }
                if (!a_blAll)
                {
                    break;
                }
            }
            return szXml;
        }

        /// <summary>
        /// Replaces the content of a_szTag, inside a_szParent when one is named, or adds the element
        /// at the start of the parent when it is missing. An empty value is written as a_szEmpty.
        /// </summary>
        public static string XmlUpdateContent(in string a_szXml, in string a_szTag, in string a_szValue, in string a_szParent = "", in bool a_blAll = false, in string a_szEmpty = "")
        {
            string szXml = a_szXml ?? "";
            string szValue = string.IsNullOrEmpty(a_szValue) ? (a_szEmpty ?? "") : a_szValue;
            if (!string.IsNullOrEmpty(a_szParent))
            {
                if (!XmlFind(szXml, a_szParent, 0, out _, out int iContent, out int iContentEnd, out int iEnd) || iContentEnd == iEnd && iContent == iEnd)
                {
                    return szXml;
                }
                string szParent = szXml.Substring(iContent, iContentEnd - iContent);
                string szParentNew = XmlUpdateContent(szParent, a_szTag, szValue, "", a_blAll, "");
                return szXml.Substring(0, iContent) + szParentNew + szXml.Substring(iContentEnd);
            }
            if (XmlFind(szXml, a_szTag, 0, out _, out _, out _, out _))
            {
                return XmlReplaceContent(szXml, a_szTag, szValue, a_blAll);
            }
            return "<" + a_szTag + ">" + szValue + "</" + a_szTag + ">" + szXml;
        }

        /// <summary>
        /// The inquiry item of a reply with the id: &lt;inquiryitem&gt;&lt;id&gt;…&lt;/id&gt;…&lt;/inquiryitem&gt;.
        /// </summary>
        private static string XmlReportInquiryItem(string a_szReply, string a_szId)
        {
            foreach (string szItem in XmlGetListItems(a_szReply, "", "inquiryitem"))
            {
                if (XmlGetContent(szItem, "id").Trim() == a_szId)
                {
                    return szItem;
                }
            }
            return null;
        }

        /// <summary>
        /// The values (&lt;values&gt;&lt;value&gt;…) of the inquiry item a_szId.
        /// </summary>
        public static bool XmlReportInquiryEnum(in string a_szReply, in string a_szId, ref List<string> a_lszValues)
        {
            string szItem = XmlReportInquiryItem(a_szReply, a_szId);
            a_lszValues = (szItem == null) ? new List<string>() : XmlGetListItems(szItem, "values", "value");
            return szItem != null;
        }

        /// <summary>
        /// The value (&lt;value&gt;) of the inquiry item a_szId.
        /// </summary>
        public static bool XmlReportInquiryString(in string a_szReply, in string a_szId, out string a_szValue)
        {
            string szItem = XmlReportInquiryItem(a_szReply, a_szId);
            a_szValue = (szItem == null) ? "" : XmlGetContent(szItem, "value");
            return szItem != null;
        }

        /// <summary>
        /// The opening line of a task; its id is -1 until XmlTaskUpdateAttributes sets one.
        /// </summary>
        public static string XmlTaskBegin()
        {
            return "<task id=\"-1\">\n";
        }

        /// <summary>
        /// The text that ends every task; socket streams are cut into tasks on it.
        /// </summary>
        public static string XmlTaskEnd()
        {
            return "</task>\n";
        }

        /// <summary>
        /// A reply with a reportstatus; without a_blWrapTask only the reportstatus element.
        /// </summary>
        public static string XmlTaskGenerateReportStatus(in string a_szStatus, in string a_szStatusInfo = null, in string a_szStatusText = null, in bool a_blWrapTask = true)
        {
            string szReport = "\t<reportstatus>\n" +
                "\t\t<status>" + a_szStatus + "</status>\n" +
                (string.IsNullOrEmpty(a_szStatusInfo) ? "" : "\t\t<statusinfo>" + a_szStatusInfo + "</statusinfo>\n") +
                (string.IsNullOrEmpty(a_szStatusText) ? "" : "\t\t<statustext><![CDATA[" + a_szStatusText + "]]></statustext>\n") +
                "\t</reportstatus>\n";
            return a_blWrapTask ? XmlTaskBegin() + szReport + XmlTaskEnd() : szReport;
        }

        /// <summary>
        /// A plain reply status, not wrapped in a task.
        /// </summary>
        public static string XmlGenerateReplyStatus(in string a_szStatus, in string a_szStatusInfo)
        {
            return "<reply><status>" + a_szStatus + "</status>" +
                (string.IsNullOrEmpty(a_szStatusInfo) ? "" : "<statusinfo>" + a_szStatusInfo + "</statusinfo>") + "</reply>";
        }

        public static string XmlTaskGetAttributeId(in string a_szTask)
        {
            return XmlGetAttribute(a_szTask, "task", "id");
        }

        /// <summary>
        /// The command of a task: the name of the first element inside &lt;task&gt;.
        /// </summary>
        public static string XmlTaskGetCommand(in string a_szTask)
        {
            if (!XmlFind(a_szTask, "task", 0, out _, out int iContent, out int iContentEnd, out _))
            {
                return "";
            }
            Match match = Regex.Match(a_szTask.Substring(iContent, iContentEnd - iContent), "<([A-Za-z_][^\\s/>]*)");
            return match.Success ? match.Groups[1].Value : "";
        }

        public static bool XmlTaskIsEventList(in string a_szTask)
        {
            return XmlTaskGetCommand(a_szTask) == "get" && XmlGetContent(a_szTask, "id").Trim() == "eventlist";
        }

        /// <summary>
        /// Gives the reply the opening task tag (and so the id) of the task.
        /// </summary>
        public static void XmlTaskReplyUpdateAttributes(in string a_szTask, ref string a_szReply)
        {
            if (XmlFind(a_szTask, "task", 0, out int iOpen, out int iContent, out _, out _)
                && XmlFind(a_szReply, "task", 0, out int iReplyOpen, out int iReplyContent, out _, out _))
            {
                a_szReply = a_szReply.Substring(0, iReplyOpen) + a_szTask.Substring(iOpen, iContent - iOpen) + a_szReply.Substring(iReplyContent);
            }
        }

        /// <summary>
        /// Sets the id of the task: of its opening tag, or with a_blAll of every task tag in it.
        /// </summary>
        public static string XmlTaskUpdateAttributes(in string a_szTask, in int a_iId, in bool a_blAll = true)
        {
            string szTag = "<task id=\"" + a_iId + "\">";
            return new Regex("<task(\\s[^>]*)?>").Replace(a_szTask ?? "", szTag, a_blAll ? -1 : 1);
        }

        public static string SafeString(in string a_sz)
        {
            return a_sz ?? "";
        }

        public static string BoolString(in bool a_bl)
        {
            return a_bl ? "true" : "false";
        }
    }
}
