/*
 * Times a scanning session by watching task commands before they run (PreTask) and after their
 * replies arrive (PostTask), starting and stopping named timers as each command appears. A
 * "scanbegin" pre-task resets the per-session timers and starts the session clocks. Each
 * successful "getoutput" reply times one image and folds it into first, rest and last image
 * figures, and "scanend" logs the summary. Nothing happens when OslibLogPerf.IsEnabled() returns
 * false. The UI timer is static and shared by every LogPerf instance, while the other timers
 * belong to one instance.
 */
using System.Diagnostics;

namespace drvletcore
{
public class LogPerf
{
	readonly DelegateDump m_delegatedump;
	readonly DelegateScanbegin m_delegatescanbegin;
	/// <summary>
	/// Set once the summary is written, so Dump logs once per session; the scanbegin pre-task
	/// clears it.
	/// </summary>
	bool ms_blDumpedTimings;

	static readonly OslibLogPerf ms_osliblogperfUi = new OslibLogPerf("ui opened");
	readonly OslibLogPerf ms_osliblogperfInit = new OslibLogPerf("pre-scan");
	readonly OslibLogPerf ms_osliblogperfSession = new OslibLogPerf("session");
	readonly OslibLogPerf ms_osliblogperfSessionStop = new OslibLogPerf("session stop");
	readonly OslibLogPerf ms_osliblogperfGet = new OslibLogPerf("img get");
	readonly OslibLogPerf ms_osliblogperfStartLastImg = new OslibLogPerf("Start-LastImg");
	readonly OslibLogPerf ms_osliblogperfPaperLastImg = new OslibLogPerf("Paper-LastImg");
	readonly OslibLogPerf ms_osliblogperfImageFirst = new OslibLogPerf("scan img 1st");
	readonly OslibLogPerf ms_osliblogperfImageRest = new OslibLogPerf("scan img 2+");
	readonly OslibLogPerf ms_osliblogperfImageLast = new OslibLogPerf("last img");
 
	public delegate void DelegateDump();
	public delegate void DelegateScanbegin();

	/// <summary>
	/// Both delegates may be null; a non-empty a_szLabelGet relabels the per-image get timer.
	/// </summary>
	public LogPerf(LogPerf.DelegateDump a_delegatedump = null, string a_szLabelGet = null, LogPerf.DelegateScanbegin a_delegatescanbegin = null)
	{
		m_delegatedump = a_delegatedump;
		m_delegatescanbegin = a_delegatescanbegin;
		if (!string.IsNullOrEmpty(a_szLabelGet))
		{
			ms_osliblogperfGet.Reset(a_szLabelGet);	
		}
	}

	public void PreTask(string a_szTask)
	{
		if (!OslibLogPerf.IsEnabled())
		{
			return;
		}
		switch (Oslib.XmlTaskGetCommand(a_szTask))
		{
			case "interfaceopen":
				ms_osliblogperfInit.Reset();
				ms_osliblogperfInit.Start();
				return;
			case "uibegin":
				ms_osliblogperfUi.Reset();
				ms_osliblogperfUi.Start();
				return;
			// Clearing per-session state here keeps an earlier session's values out of the next
			// summary; the pre-scan timer stops and session clocks start only after the optional
			// callback.
			case "scanbegin":
				ms_blDumpedTimings = false;
 				TotalImages = 0;
				ms_osliblogperfGet.Reset();
				ms_osliblogperfSession.Reset();
				ms_osliblogperfSessionStop.Reset();
				ms_osliblogperfStartLastImg.Reset();
				ms_osliblogperfPaperLastImg.Reset();
  				ms_osliblogperfImageFirst.Reset();
				ms_osliblogperfImageRest.Reset();
				ms_osliblogperfImageLast.Reset();
				if (m_delegatescanbegin != null)
				{
					m_delegatescanbegin();
				}
				ms_osliblogperfInit.Stop();
				ms_osliblogperfSession.Start();
				ms_osliblogperfStartLastImg.Start();
				return;
			case "getoutput":
				// TotalImages is passed so the start and stop of one get carry the same index; it
				// grows only after a successful stop.
				ms_osliblogperfGet.Start(TotalImages);
				return;
		}

	}

	public void PostTask(string a_szTask, string a_szReply)
	{
		if (!OslibLogPerf.IsEnabled())
		{
			return;
		}
		switch (Oslib.XmlTaskGetCommand(a_szTask))
		{
			case "uiend":
				ms_osliblogperfUi.Stop();
				return;
			// The setup mark falls once scanbegin has replied, and the paper-to-last-image clock
			// starts from that point.
			case "scanbegin":
				ms_osliblogperfSession.Partway("setup complete");
				ms_osliblogperfPaperLastImg.Start();
				return;
			case "getoutput":
				if (Oslib.XmlIsStatusSuccess(a_szReply))
				{
					ms_osliblogperfGet.Stop(TotalImages);
					TotalImages++;
					// Example: after three successful images, the first-image timer holds image 0,
					// the rest timer has added images 1 and 2, and the last-image timer holds
					// image 2.
					if (1 == TotalImages)
					{
						ms_osliblogperfImageFirst.Copy(ms_osliblogperfGet);
					}
					else
					{
						ms_osliblogperfImageRest.Add(ms_osliblogperfGet);
					}
					ms_osliblogperfImageLast.Copy(ms_osliblogperfGet);
					int iTotalSheets;
					// A missing or non-numeric sheet count leaves TotalPages as it was.
					string szTotalSheets = Oslib.XmlGetContent(a_szReply, "outputsheetcount");
					if (int.TryParse(szTotalSheets, out iTotalSheets))
					{
						TotalPages = iTotalSheets;
					}
				}
				else
				{
					ms_osliblogperfGet.StopIgnore(TotalImages, "not an image");
				}
				return;
			case "scanend":
				Dump();
				return;
		}
	}

	public int TotalImages { get; set; }
	public int TotalPages { get; set; }
 
	void Dump()
	{
		if (!OslibLogPerf.IsEnabled())
		{
			return;
		}
		if (ms_blDumpedTimings)
		{
			return;
		}
		ms_blDumpedTimings = true;
		// The start and paper clocks are closed with the last image's end time rather than the
		// current time.
		ms_osliblogperfSession.Stop();
		ms_osliblogperfStartLastImg.StopUseEndTime(ms_osliblogperfImageLast);
		ms_osliblogperfPaperLastImg.StopUseEndTime(ms_osliblogperfImageLast);
		ms_osliblogperfSessionStop.DiffEnd(ms_osliblogperfImageLast, ms_osliblogperfSession);
 
		OslibLogPerf.Log("------------------------------------------------");
		OslibLogPerf.Log("    Process steps:");
		OslibLogPerf.Log("    --------------------------");
 
		if (m_delegatedump != null)
		{
			m_delegatedump();
		}
 
		ms_osliblogperfUi.Total();
		ms_osliblogperfInit.Total();
		ms_osliblogperfGet.ItemsPerMinute("images", 0);
		ms_osliblogperfImageFirst.Total();
		ms_osliblogperfImageRest.ItemsPerMinute("images", 0);
		ms_osliblogperfSessionStop.Total();
		OslibLogPerf.Log(" ");
		string szDescription = string.Format("    PPMs: {0} images, {1} pages",
			TotalImages, TotalPages);
		string szLabelUnit = "pages";
		int iCountUnit = TotalPages;
		// With no sheet count, rates fall back to images: 10 images and 0 pages logs "IPMs: 10
		// images" and per-minute figures in images.
		if (TotalPages == 0)
		{
			szDescription = string.Format("    IPMs: {0} images",
				TotalImages);
			szLabelUnit = "images";
			iCountUnit = TotalImages;
		}
		OslibLogPerf.Log(szDescription);

		OslibLogPerf.Log("    --------------------------");
 		ms_osliblogperfSession.ItemsPerMinute(szLabelUnit, iCountUnit);
		ms_osliblogperfStartLastImg.ItemsPerMinute(szLabelUnit, iCountUnit);
		ms_osliblogperfPaperLastImg.ItemsPerMinute(szLabelUnit, iCountUnit);
		OslibLogPerf.Log("------------------------------------------------");
	}

}
}
