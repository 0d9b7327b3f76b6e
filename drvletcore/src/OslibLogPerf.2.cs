/*
 * Times named sections of work in milliseconds and writes formatted timing lines through Oslib's
 * logging. Each instance holds one timer: Start records a start time, and the Stop variants record
 * an end time and fold the elapsed time into min, max, total and count. Total and ItemsPerMinute
 * then report those aggregates. Whether anything is timed or logged is decided once by IsEnabled
 * from the debug level or an INI setting, and that decision is shared by every instance through
 * static properties. When logging is off, the Start and Stop calls leave the timer's fields
 * untouched.
 */
using System;
using System.Runtime.CompilerServices;


namespace drvletcore
{
public class OslibLogPerf
{
	private const int LabelWidth = 14;
	private bool IsRunning = false;
	private bool LoggedIpm = false;
	private int StartTime = 0;
	private int EndTime = 0;
	private int MaxTime = 0;
	private int TotalTime = 0;
	private int Counter = 0;
	private string Label = "";
	/// <summary>
	/// Starts at int.MaxValue so that the first completed interval always becomes the minimum.
	/// </summary>
	private int MinTime = int.MaxValue;
	private enum LogPerfTimeType { None, End, Diff, Total, Ipm, IpmRange };
	
	/// <summary>
	/// These settings are static, so every instance shares them; Init marks that they have already
	/// been worked out.
	/// </summary>
	private static bool Init { get; set; }
	private static bool Enabled { get; set; }
	private static bool EnabledStart { get; set; }
	private static bool EnabledEachStep { get; set; }
	private static bool LogAsInfo { get; set; }


	public OslibLogPerf(in string a_szLabel = null)
	{
		// Passing true makes a null or empty label become "" instead of keeping a previous value.
		Reset(a_szLabel, true);
	}


	// API: IsEnabled
	public static bool IsEnabled()
	{
		// The settings are computed on the first call and cached, so later changes to the debug
		// level or INI file have no effect.
		if (Init == true)
		{
			return (Enabled);
		}

		Init = true;
		Enabled = false;
		EnabledStart = false;
		EnabledEachStep = false;
		LogAsInfo = false;

		// A nonzero debug level takes priority over the INI file and leaves LogAsInfo false, so
		// messages go to Oslib.LogPerf. Bit 1 turns on begin messages, and any bit of 0xa01 turns
		// on per-step messages.
		if (Oslib.GetDebugLevel() != 0)
		{
			Enabled = true;
			EnabledStart = (Oslib.GetDebugLevel() & 1) != 0;
			EnabledEachStep = (Oslib.GetDebugLevel() & 0xa01) != 0;

			return (Enabled);
		}

		string szFile = "drvlet_debug.ini";
		string szSection = "dbgdrvlets";
		string szKey = "DebugPpm";
		string szDefault = "";
		string szVal = Oslib.CfgGetIni(szFile, szSection, szKey, szDefault);
		switch (szVal)
		{
			// An unrecognised INI value is reported and leaves timing disabled. LogAsInfo stays
			// false in that case.
			default:
				{
					string szMsg = $"not a valid DebugPpm value: {szVal}";
					Oslib.LogInfo(szMsg);
				}
				return (Enabled);

			case "":
			case "0":
				{
					return (Enabled);
				}

			// "1" enables timing but logs no begin or per-step lines, so only Total and
			// ItemsPerMinute produce output.
			case "1":
				{
					Enabled = true;
					break;
				}

			case "2":
				{
					Enabled = true;
					EnabledStart = true;
					EnabledEachStep = true;
					break;
				}
		}

		// The INI path is reached only for "1" or "2", and it routes messages through
		// Oslib.LogInfo.
		LogAsInfo = true;

		return (Enabled);
	}


	// API: IsStarted
	public bool IsStarted()
	{
		return (IsRunning);
	}


	// API: Reset
	public void Reset(in string a_szLabel = null, bool a_blInit = false)
	{
		// A null or empty label keeps the current one unless a_blInit is set.
		if (!String.IsNullOrEmpty(a_szLabel))
		{
			Label = a_szLabel;
		}
		else if (a_blInit == true)
		{
			Label = "";
		}

		IsRunning = false;
		LoggedIpm = false;
		StartTime = 0;
		EndTime = 0;
		MinTime = int.MaxValue;
		MaxTime = 0;
		TotalTime = 0;
		Counter = 0;

		return;
	}


	// API: Add
	public void Add(in OslibLogPerf a_osliblogperf)
	{
		// Merges another timer's aggregates into this one. Start, end, running state and label are
		// left unchanged. A timer that was never stopped has MinTime int.MaxValue and so cannot
		// lower the minimum.
		if (a_osliblogperf.MaxTime > MaxTime)
		{
			MaxTime = a_osliblogperf.MaxTime;
		}

		if (a_osliblogperf.MinTime < MinTime)
		{
			MinTime = a_osliblogperf.MinTime;
		}

		TotalTime += a_osliblogperf.TotalTime;
		Counter += a_osliblogperf.Counter;

		return;
	}


	// API: DiffEnd
	public void DiffEnd(in OslibLogPerf a_osliblogperfEarlier, in OslibLogPerf a_osliblogperfLater)
	{
		Reset();
		// After Reset, Counter is 0, so Total prints only this span between the two end times. For
		// example, end times of 1000 and 4500 give 03.500s.
		TotalTime = a_osliblogperfLater.EndTime - a_osliblogperfEarlier.EndTime;
		return;
	}


	// API: Copy
	public void Copy(in OslibLogPerf a_osliblogperf, bool a_blIncludeLabel = false)
	{
		if (a_blIncludeLabel == true)
		{
			Label = a_osliblogperf.Label;
		}

		// LoggedIpm is not copied, so the target keeps its own once-only items-per-minute state.
		IsRunning = a_osliblogperf.IsRunning;
		StartTime = a_osliblogperf.StartTime;
		EndTime = a_osliblogperf.EndTime;
		MinTime = a_osliblogperf.MinTime;
		MaxTime = a_osliblogperf.MaxTime;
		TotalTime = a_osliblogperf.TotalTime;
		Counter = a_osliblogperf.Counter;

		return;
	}


	// API: Log
	public static void Log(string a_szMsg,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		if (LogAsInfo == true)
		{
			Oslib.LogInfo(a_szMsg, a_szFilename, a_iLine);
		}
		else
		{
			Oslib.LogPerf(a_szMsg, a_szFilename, a_iLine);
		}
		return;
	}


	// API: Start
	public void Start(
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStart(-1, null, a_szFilename, a_iLine);
		return;
	}

	public void Start(in int a_iArg,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStart(a_iArg, null, a_szFilename, a_iLine);
		return;
	}

	public void Start(in string a_szArg,
	[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStart(-1, a_szArg, a_szFilename, a_iLine);
		return;
	}

	public void Start(in int a_iArg, in string a_szArg,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStart(a_iArg, a_szArg, a_szFilename, a_iLine);
		return;
	}


	// API: Stop
	public void Stop(
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStop(-1, null, true, a_szFilename, a_iLine);
		return;
	}

	public void Stop(in int a_iArg,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStop(a_iArg, null, true, a_szFilename, a_iLine);
		return;
	}

	public void Stop(in string a_szArg,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStop(-1, a_szArg, true, a_szFilename, a_iLine);
		return;
	}

	public void Stop(in int a_iArg, in string a_szArg,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStop(a_iArg, a_szArg, true, a_szFilename, a_iLine);
		return;
	}

	public void StopIgnore(in int a_iArg, in string a_szArg = "ignoring this",
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		// The end time is recorded without changing the totals. Its "end" line appears only when
		// begin and per-step logging are both on.
		if (EnabledStart == true)
		{
			LogStop(a_iArg, a_szArg, false, a_szFilename, a_iLine);
		}

		return;
	}


	// API: StopOnlyUpdate
	public void StopOnlyUpdate(
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogStopOnlyUpdate(-1, null, a_szFilename, a_iLine);
		return;
	}


	// API: StopUseEndTime
	public void StopUseEndTime(in OslibLogPerf a_osliblogperf,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		// The other timer's EndTime replaces reading the clock. The value -1 is the sentinel that
		// makes LogStop read the clock instead.
		LogStop(-1, null, true, a_szFilename, a_iLine, a_osliblogperf.EndTime);
		return;
	}


	// API: Partway
	public void Partway(in string a_szMsg,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogPartway(a_szMsg, -1, null, a_szFilename, a_iLine);
		return;
	}


	// API: Total
	public void Total(
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogTotal(-1, null, false, a_szFilename, a_iLine);
		return;
	}


	// API: ItemsPerMinute
	public void ItemsPerMinute(in string a_szUnits, in int a_iCounter = 0,
		[CallerFilePathAttribute] string a_szFilename = "", [CallerLineNumberAttribute] int a_iLine = 0)
	{
		LogItemsPerMinute(a_szUnits, a_iCounter, false, a_szFilename, a_iLine);
		return;
	}


	private void LogStart(in int a_iArg = -1, in string a_szArg = null,
		in string a_szFilename = "", in int a_iLine = 0)
	{
		// When timing is disabled, StartTime is not set. Stop calls then also return early, so the
		// fields stay consistent.
		if (!IsEnabled())
		{
			return;
		}

		IsRunning = true;
		StartTime = GetCurrentTime();

		if (EnabledStart == true)
		{
			LogPerfMessage("begin", a_iArg, a_szArg, LogPerfTimeType.None, a_szFilename, a_iLine);
		}

		return;
	}


	private void LogStop(in int a_iArg = -1, in string a_szArg = null, in bool a_blUpdateTotals = true,
		in string a_szFilename = "", in int a_iLine = 0, in int a_iEndTime = -1)
	{
		if (!IsEnabled())
		{
			return;
		}

		IsRunning = false;
		// Elapsed time is EndTime minus StartTime, in the clock units of GetCurrentTime. A stop
		// without a matching Start measures from StartTime 0.
		EndTime = (a_iEndTime == -1) ? GetCurrentTime() : a_iEndTime;

		// Each counted interval updates min and max and adds to the total. For example, intervals
		// of 100, 300 and 200 leave Min 100, Max 300, Total 600 and Counter 3.
		if (a_blUpdateTotals)
		{
			int iDiffTime = EndTime - StartTime;
			if (iDiffTime > MaxTime)
			{
				MaxTime = iDiffTime;
			}

			if (iDiffTime < MinTime)
			{
				MinTime = iDiffTime;
			}

			TotalTime += EndTime - StartTime;
			Counter++;
		}

		if (EnabledEachStep == true)
		{
			LogPerfMessage("end", a_iArg, a_szArg, LogPerfTimeType.End, a_szFilename, a_iLine);
		}

		return;
	}


	private void LogStopOnlyUpdate(in int a_iArg = -1, in string a_szArg = null,
		in string a_szFilename = "", in int a_iLine = 0)
	{
		if (!IsEnabled())
		{
			return;
		}

		// Replaces TotalTime with the current elapsed time instead of adding to it. IsRunning,
		// Counter, MinTime and MaxTime are unchanged.
		EndTime = GetCurrentTime();
		TotalTime = EndTime - StartTime;

		if (EnabledEachStep == true)
		{
			LogPerfMessage("upd", a_iArg, a_szArg, LogPerfTimeType.End, a_szFilename, a_iLine);
		}

		return;
	}


	private void LogPartway(
		in string a_szMsg, in int a_iArg = -1, in string a_szArg = null,
		in string a_szFilename = "", in int a_iLine = 0)
	{
		if (!IsEnabled())
		{
			return;
		}

		if (EnabledEachStep == true)
		{
			LogPerfMessage(a_szMsg, a_iArg, a_szArg, LogPerfTimeType.Diff, a_szFilename, a_iLine);
		}

		return;
	}


	private void LogTotal(in int a_iArg = -1, in string a_szArg = null, in bool a_blReset = false,
		in string a_szFilename = "", in int a_iLine = 0)
	{
		if (!IsEnabled())
		{
			return;
		}

		// Always logs when timing is enabled, including with the "1" INI setting that suppresses
		// begin and step lines.
		LogPerfMessage("t", a_iArg, a_szArg, LogPerfTimeType.Total, a_szFilename, a_iLine);

		if (a_blReset == true)
		{
			Reset();
		}

		return;
	}


	private void LogItemsPerMinute(
		in string a_szUnits, in int a_iCounter = 0, in bool a_blReset = false,
		in string a_szFilename = "", in int a_iLine = 0)
	{
		LogPerfTimeType lognum = LogPerfTimeType.IpmRange;

		if (!IsEnabled())
		{
			return;
		}

		// Items per minute are logged at most once until Reset clears LoggedIpm.
		if (LoggedIpm == true)
		{
			return;
		}
		LoggedIpm = true;

		// A positive count overrides Counter and selects the shorter Ipm format without min and
		// max. The total time is still the one that was measured.
		if (a_iCounter > 0)
		{
			Counter = a_iCounter;
			lognum = LogPerfTimeType.Ipm;
		}

		LogPerfMessage(a_szUnits + "/min", -1, null, lognum, a_szFilename, a_iLine);
		if (a_blReset == true)
		{
			Reset();
		}

		return;
	}


	private static string FormatTime(int a_iTime)
	{
		int iHours;
		int iMinutes;
		int iSeconds;

		int iTime = a_iTime;

		// Splits milliseconds into h, m, s and ms, omitting leading zero units. For example,
		// 3723456 gives "1h 2m 03.456s" and 65000 gives "1m 05.000s".
		iHours = a_iTime / (60 * 60 * 1000);
		iTime -= iHours * 60 * 60 * 1000;

		iMinutes = iTime / (60 * 1000);
		iTime -= iMinutes * 60 * 1000;

		iSeconds = iTime / 1000;
		iTime -= iSeconds * 1000;

		string szTime;
		if (iHours != 0)
		{
			szTime = $"{iHours:D}h {iMinutes:D}m {iSeconds:D2}.{iTime:D3}s";
		}
		else if (iMinutes != 0)
		{
			szTime = $"{iMinutes}m {iSeconds:D2}.{iTime:D3}s";
		}
		else
		{
			szTime = $"{iSeconds:D2}.{iTime:D3}s";
		}

		return (szTime);
	}


	private static int GetCurrentTime()
	{
		DateTime now = DateTime.Now;
		// Counts milliseconds since local midnight. The result is a plain int, so differences
		// between two readings give durations.
		int iTime = (now.Hour * 60 * 60 * 1000) + (now.Minute * 60 * 1000) + (now.Second * 1000) + now.Millisecond;
		return (iTime);
	}


	private void LogPerfMessage(
		in string a_szMsg, in int a_iArg, in string a_szArg, LogPerfTimeType a_lptt,
		in string a_szFilename, in int a_iLine)
	{
		string szNewMsg = a_szMsg;
		if (String.IsNullOrEmpty(szNewMsg))
		{
			szNewMsg = "";
		}

		string szTime;
		// Unknown type values fall through to None and add no time text.
		switch (a_lptt)
		{
			default:
			case LogPerfTimeType.None:
				{
					szTime = "";
					break;
				}

			case LogPerfTimeType.End:
				{
					string szTotal = FormatTime(EndTime - StartTime);
					szTime = $": {szTotal}";
					break;
				}
			case LogPerfTimeType.Diff:
				{
					string szTotal = FormatTime(GetCurrentTime() - StartTime);
					szTime = $": {szTotal}";
					break;
				}

			case LogPerfTimeType.Total:
				{
					string szTotalTime = FormatTime(TotalTime);
					string szAverage = "";
					// Counter 0 leaves the average empty, which avoids dividing by zero. The count
					// and average appear only when Counter is above 1, for example ": 09.000s [3 -
					// a:03.000s]" for a total of 9000 and a count of 3.
					if (Counter > 0)
					{
						szAverage = FormatTime(TotalTime / Counter);
					}

					if (Counter > 1)
					{
						szTime = $": {szTotalTime} [{Counter} - a:{szAverage}]";
					}
					else
					{
						szTime = $": {szTotalTime}";
					}

					break;
				}

			case LogPerfTimeType.Ipm:
			case LogPerfTimeType.IpmRange:
				{
					string szTotalTime = FormatTime(TotalTime);
					string szAverage = "";
					float flIpm = 0.0f;
					if (Counter > 0)
					{
						// Converts the average interval in milliseconds to a rate. For example,
						// TotalTime 30000 and Counter 10 give an average of 3000 ms, so 60 / 3 =
						// 20.00 per minute.
						float flAverageTime = (float)TotalTime / (float)Counter;
						flIpm = 60 / (flAverageTime/1000);
						szAverage = FormatTime(TotalTime / Counter);
					}

					if (Counter > 1)
					{
						string szMin = FormatTime(MinTime);
						string szMax = FormatTime(MaxTime);
						if (a_lptt == LogPerfTimeType.IpmRange)
						{
							szTime = $": {flIpm:#.00} [t:{szTotalTime}, {Counter} - a:{szAverage}, {szMin}, {szMax}]";
						}
						else
						{
							szTime = $": {flIpm:#.00} [t:{szTotalTime}, {Counter} - a:{szAverage}]";
						}
					}
					else
					{
						szTime = $": {flIpm:#.00} [t:{szTotalTime}]";
					}
					break;
				}
		}

		// Pads the label to 14 characters. A longer label keeps only its last 14 characters,
		// because the Substring start is Length minus 14 and its length is 14.
		string szLabel = Label.PadRight(LabelWidth);
		if (szLabel.Length > LabelWidth)
		{
			string szLabelSave = szLabel;
			szLabel = szLabelSave.Substring(szLabelSave.Length - LabelWidth, szLabelSave.Length - (szLabelSave.Length - LabelWidth));
		}

		// Null and -1 mean "no argument", so an argument value of -1 is never printed. For
		// example, label "Load", message "end", arg 5 and a time of 00.120s give "--- Load
		// - end (5): 00.120s".
		if ((a_szArg == null) && (a_iArg == -1))
		{
			szNewMsg = $"--- {szLabel} - {szNewMsg}{szTime}";
		}
		else if ((a_szArg != null) && (a_iArg != -1))
		{
			szNewMsg = $"--- {szLabel} - {szNewMsg} ({a_iArg:D}){szTime} <{a_szArg}>";
		}
		else if (a_szArg != null)
		{
			szNewMsg = $"--- {szLabel} - {szNewMsg}{szTime} <{a_szArg}>";
		}
		else
		{
			szNewMsg = $"--- {szLabel} - {szNewMsg} ({a_iArg:D}){szTime}";
		}

		Log(szNewMsg, a_szFilename, a_iLine);

		return;
	}


}
}
