/*
 * Measures elapsed wall-clock time between Start and Stop calls in milliseconds, keeps
 * per-instance minimum, maximum, total and count, and writes formatted lines through Oslib's
 * logging. Whether anything is measured or logged is decided once by IsEnabled and cached in
 * static flags shared by every instance. Each public Start, Stop, Partway, Total and
 * ItemsPerMinute overload forwards the caller's file and line to a private Log* method, which
 * checks IsEnabled and then builds the text in LogPerfMessage. Reset clears the counters, Add and
 * Copy combine instances, and a Start must precede Stop for a span to mean anything.
 */
using System;
using System.Runtime.CompilerServices;

namespace drvletcore
{
	public class OslibLogPerf
	{
		/// <summary>
		/// Labels are padded to this width, or cut to their last characters when longer, so log
		/// columns line up.
		/// </summary>
		private const int LabelWidth = 14;

		// private
		private bool IsRunning = false;
		/// <summary>
		/// Set by LogItemsPerMinute so that the items-per-minute line is written at most once until
		/// the next Reset.
		/// </summary>
		private bool LoggedIpm = false;
		/// <summary>
		/// Times are milliseconds since local midnight, as returned by GetCurrentTime.
		/// </summary>
		private int StartTime = 0;
		private int EndTime = 0;
		/// <summary>
		/// Starts at int.MaxValue so that the first measured span always becomes the minimum.
		/// </summary>
		private int MinTime = int.MaxValue;
		private int MaxTime = 0;
		private int TotalTime = 0;
		private int Counter = 0;
		private string Label = "";

		// init
		public OslibLogPerf(in string a_szLabel = null)
		{
			// Passing true clears the label when none is given, instead of keeping a previous one.
			Reset(a_szLabel, true);
		}

		/// <summary>
		/// Works out the static flags on the first call and only returns the cached Enabled value
		/// afterwards, so later changes to the debug level or ini file have no effect.
		/// </summary>
		public static bool IsEnabled()
		{
			if (Init)
			{
				return Enabled;
			}

			Init = true;
			Enabled = false;
			EnabledStart = false;
			EnabledEachStep = false;
			LogAsInfo = false;

			// A nonzero debug level takes priority over the ini file: the lowest bit turns on
			// begin lines, and any bit shared with the mask turns on per-step lines.
			int iDebugLevel = Oslib.GetDebugLevel();
			if (iDebugLevel != 0)
			{
				Enabled = true;
				EnabledStart = (iDebugLevel & 1) != 0;
				EnabledEachStep = (iDebugLevel & 0xa01) != 0;
				return Enabled;
			}

			// An empty or "0" value leaves logging off, and unknown values are reported and also
			// leave it off.
			string szCfgPpm = Oslib.CfgGetIni("drvlet_debug.ini", "dbgdrvlets", "DebugPpm");
			switch (szCfgPpm)
			{
				default:
					Oslib.LogInfo("not a valid DebugPpm value: " + szCfgPpm);
					return Enabled;

				case "":
				case "0":
					return Enabled;

				case "1":
					// just enable the time span logging
					Enabled = true;
					break;

				case "2":
					// enable everything; this will end up in the log via LogInfo()
					Enabled = true;
					EnabledStart = true;
					EnabledEachStep = true;
					break;
			}

			// Only the ini route sends output through LogInfo; a nonzero debug level uses LogPerf
			// instead.
			LogAsInfo = true;
			return Enabled;
		}

		public bool IsStarted()
		{
			return IsRunning;
		}

		/// <summary>
		/// A null or empty label keeps the current one unless a_blInit is true, so Reset(null)
		/// clears the numbers but keeps the name.
		/// </summary>
		public void Reset(in string a_szLabel = null, bool a_blInit = false)
		{
			// only use a_szLabel if it is set and will not be lost
			if (!string.IsNullOrEmpty(a_szLabel))
			{
				// make copy of it so it actually persists after being returned from the function
				Label = (a_szLabel ?? "");
			}
			else if(a_blInit)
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
		}

		/// <summary>
		/// Merges another instance's span statistics into this one; start, end, label and running
		/// state are not touched.
		/// </summary>
		public void Add(in OslibLogPerf a_osliblogperf)
		{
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
		}

		/// <summary>
		/// Stores the gap between two end times as this instance's total, with a count of zero;
		/// e.g. end times 5000 and 7500 give a TotalTime of 2500, which Total prints as ":
		/// 02.500s".
		/// </summary>
		public void DiffEnd(in OslibLogPerf a_osliblogperfEarlier, in OslibLogPerf a_osliblogperfLater)
		{
			Reset(null);
			TotalTime = a_osliblogperfLater.EndTime - a_osliblogperfEarlier.EndTime;
		}

		/// <summary>
		/// LoggedIpm is not copied, and the label only when asked.
		/// </summary>
		public void Copy(in OslibLogPerf a_osliblogperf, bool a_blIncludeLabel = false)
		{
			if (a_blIncludeLabel)
			{
				Label = (a_osliblogperf.Label ?? "");
			}
			IsRunning = a_osliblogperf.IsRunning;
			StartTime = a_osliblogperf.StartTime;
			EndTime = a_osliblogperf.EndTime;
			MinTime = a_osliblogperf.MinTime;
			MaxTime = a_osliblogperf.MaxTime;
			TotalTime = a_osliblogperf.TotalTime;
			Counter = a_osliblogperf.Counter;
		}

		/// <summary>
		/// Chooses the sink set up by IsEnabled: info log for the ini route, perf log otherwise.
		/// </summary>
		public static void Log(string a_szMsg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			if (LogAsInfo)
			{
				Oslib.LogInfo(a_szMsg, a_szFilename, a_iLine);
			}
			else
			{
				Oslib.LogPerf(a_szMsg, a_szFilename, a_iLine);
			}
		}

		public void Start([CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStart(-1, null, a_szFilename, a_iLine);
		}

		public void Start(in int a_iArg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStart(a_iArg, null, a_szFilename, a_iLine);
		}

		public void Start(in string a_szArg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStart(-1, a_szArg, a_szFilename, a_iLine);
		}

		public void Start(in int a_iArg, in string a_szArg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStart(a_iArg, a_szArg, a_szFilename, a_iLine);
		}

		public void Stop([CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStop(-1, null, true, a_szFilename, a_iLine);
		}

		public void Stop(in int a_iArg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStop(a_iArg, null, true, a_szFilename, a_iLine);
		}

		public void Stop(in string a_szArg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStop(-1, a_szArg, true, a_szFilename, a_iLine);
		}

		public void Stop(in int a_iArg, in string a_szArg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogStop(a_iArg, a_szArg, true, a_szFilename, a_iLine);
		}

		// if startstop range should not be counted
		public void StopIgnore(in int a_iArg, in string a_szArg = "ignoring this", [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			// Ends the span without adding it to the totals, and only when begin lines are
			// enabled; otherwise the instance stays marked as running.
			if (EnabledStart)
			{
				LogStop(a_iArg, a_szArg, false, a_szFilename, a_iLine);
			}
		}

		// for things that are performed only once per execution thread, but may take up a lot of time
		public void StopOnlyUpdate([CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			// Replaces TotalTime with the single span from StartTime to now, leaving Counter, Min,
			// Max and IsRunning unchanged, so it can be called repeatedly while the work
			// continues.
			LogStopOnlyUpdate(-1, null, a_szFilename, a_iLine);
		}

		public void StopUseEndTime(in OslibLogPerf a_osliblogperf, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			// Ends this span at the other instance's EndTime instead of the current time.
			LogStop(-1, null, true, a_szFilename, a_iLine, a_osliblogperf.EndTime);
		}

		public void Partway(in string a_szMsg, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogPartway(a_szMsg, -1, null, a_szFilename, a_iLine);
		}

		public void Total([CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogTotal(-1, null, false, a_szFilename, a_iLine);
		}

		/// <summary>
		/// A positive a_iCounter overwrites Counter and drops the min and max from the output.
		/// </summary>
		public void ItemsPerMinute(in string a_szUnits, in int a_iCounter = 0, [CallerFilePath] string a_szFilename = "", [CallerLineNumber] int a_iLine = 0)
		{
			LogItemsPerMinute(a_szUnits, a_iCounter, false, a_szFilename, a_iLine);
		}

		private void LogStart(in int a_iArg = -1, in string a_szArg = null, in string a_szFilename = "", in int a_iLine = 0)
		{
			if (!IsEnabled())
			{
				return;
			}
			IsRunning = true;
			// StartTime is set even when begin lines are off, so the later Stop can compute a
			// span.
			StartTime = GetCurrentTime();
			if (EnabledStart)
			{
				LogPerfMessage("begin", a_iArg, a_szArg, LogPerfTimeType.None, a_szFilename, a_iLine);
			}
		}

		private void LogStop(in int a_iArg = -1, in string a_szArg = null, in bool a_blUpdateTotals = true, in string a_szFilename = "", in int a_iLine = 0, in int a_iEndTime = -1)
		{
			if (!IsEnabled())
			{
				return;
			}
			IsRunning = false;
			// -1 means "use now"; any other value is taken as the end time.
			EndTime = a_iEndTime == -1 ? GetCurrentTime() : a_iEndTime;
			if (a_blUpdateTotals)
			{
				// Example: start 1000 and end 1750 give a span of 750, which can update MinTime
				// and MaxTime and is added to TotalTime before Counter is incremented.
				int iSpan = EndTime - StartTime;
				if (iSpan > MaxTime)
				{
					MaxTime = iSpan;
				}
				if (iSpan < MinTime)
				{
					MinTime = iSpan;
				}
				TotalTime += EndTime - StartTime;
				Counter++;
			}
			if (EnabledEachStep)
			{
				LogPerfMessage("end", a_iArg, a_szArg, LogPerfTimeType.End, a_szFilename, a_iLine);
			}
		}

		private void LogStopOnlyUpdate(in int a_iArg = -1, in string a_szArg = null, in string a_szFilename = "", in int a_iLine = 0)
		{
			if (!IsEnabled())
			{
				return;
			}
			EndTime = GetCurrentTime();
			// Overwrites rather than adds.
			TotalTime = EndTime - StartTime;
			if (EnabledEachStep)
			{
				LogPerfMessage("upd", a_iArg, a_szArg, LogPerfTimeType.End, a_szFilename, a_iLine);
			}
		}

		private void LogPartway(in string a_szMsg, in int a_iArg = -1, in string a_szArg = null, in string a_szFilename = "", in int a_iLine = 0)
		{
			if (!IsEnabled())
			{
				return;
			}
			if (EnabledEachStep)
			{
				LogPerfMessage(a_szMsg, a_iArg, a_szArg, LogPerfTimeType.Diff, a_szFilename, a_iLine);
			}
		}

		private void LogTotal(in int a_iArg = -1, in string a_szArg = null, in bool a_blReset = false, in string a_szFilename = "", in int a_iLine = 0)
		{
			if (!IsEnabled())
			{
				return;
			}
			LogPerfMessage("t", a_iArg, a_szArg, LogPerfTimeType.Total, a_szFilename, a_iLine);
			if (a_blReset)
			{
				Reset(null);
			}
		}

		private void LogItemsPerMinute(in string a_szUnits, in int a_iCounter = 0, in bool a_blReset = false, in string a_szFilename = "", in int a_iLine = 0)
		{
			LogPerfTimeType lptt = LogPerfTimeType.IpmRange;

			if (!IsEnabled())
			{
				return;
			}
			// Returns early after the first call until Reset clears the flag.
			if (LoggedIpm)
			{
				return;
			}
			LoggedIpm = true;
			// With an explicit count the message uses the Ipm form, which omits min and max.
			if (a_iCounter > 0)
			{
				Counter = a_iCounter;
				lptt = LogPerfTimeType.Ipm;
			}
			LogPerfMessage(a_szUnits + "/min", -1, null, lptt, a_szFilename, a_iLine);

			if (a_blReset) Reset(null);
		}

		// about the same as .ToString, but model after the log format
		private static string FormatTime(int a_iTime)
		{
			// Splits milliseconds into fields and omits leading zero units; e.g. 3723456 becomes
			// "1h 2m 03.456s", and 750 becomes "00.750s".
			int iHours, iMinutes, iSeconds;
			int iMiliseconds = a_iTime;
			iHours = a_iTime / (60 * 60 * 1000);
			iMiliseconds -= iHours * (60 * 60 * 1000);
			iMinutes = iMiliseconds / 60000;
			iMiliseconds -= iMinutes * 60000;
			iSeconds = iMiliseconds / 1000;
			iMiliseconds -= iSeconds * 1000;

			if (iHours != 0)
			{
				return string.Format("{0:D}h {1:D}m {2:D2}.{3:D3}s", iHours, iMinutes, iSeconds, iMiliseconds);
			}
			else if (iMinutes != 0)
			{
				return string.Format("{0}m {1:D2}.{2:D3}s", iMinutes, iSeconds, iMiliseconds);
			}
			else
			{
				return string.Format("{0:D2}.{1:D3}s", iSeconds, iMiliseconds);
			}
		}

		/// <summary>
		/// Counts only the time of day, in local time, not the date.
		/// </summary>
		private static int GetCurrentTime()
		{
			DateTime dt = DateTime.Now;
			return (dt.Hour * 60 * 60 * 1000) +
				(dt.Minute * 60 * 1000) +
				(dt.Second * 1000) +
				dt.Millisecond;
		}

		/// <summary>
		/// Static, so the enable state set by IsEnabled applies to every instance.
		/// </summary>
		private static bool Init { get; set; } = false;
		private static bool Enabled { get; set; } = false;
		private static bool EnabledStart { get; set; } = false;
		private static bool EnabledEachStep { get; set; } = false;
		private static bool LogAsInfo { get; set; } = false;

		/// <summary>
		/// Selects which time figure LogPerfMessage appends to the message.
		/// </summary>
		private enum LogPerfTimeType
		{
			None,
			End,
			Diff,
			Total,
			Ipm,
			IpmRange
		}

		private void LogPerfMessage(
			in string a_szMsg,
			in int a_iArg,
			in string a_szArg,
			LogPerfTimeType a_lptt,
			in string a_szFilename,
			in int a_iLine)
		{
			string strMsg = a_szMsg;
			if ((strMsg == null) || (strMsg.Length == 0))
			{
				strMsg = "";
			}
			string strTime;
			switch (a_lptt)
			{
				case LogPerfTimeType.None:
					strTime = "";
					break;

				case LogPerfTimeType.End:
					strTime = ": " + FormatTime(EndTime - StartTime);
					break;

				case LogPerfTimeType.Diff:
					strTime = ": " + FormatTime(GetCurrentTime() - StartTime);
					break;

				case LogPerfTimeType.Total:
					strTime = FormatTime(TotalTime);
					string strTimeAverage = "";
					// The average is only computed when Counter is positive, which avoids dividing
					// by zero; a count and average are shown only for more than one span.
					if (Counter > 0) strTimeAverage = FormatTime(TotalTime / Counter);
					if (Counter > 1)
					{
						strTime = string.Format(": {0} [{1} - a:{2}]", strTime, Counter, strTimeAverage);
					}
					else
					{
						strTime = ": " + strTime;
					}
					break;

				case LogPerfTimeType.Ipm:
				case LogPerfTimeType.IpmRange:
					// LogItemsPerMinute
					string strTimeTotal, strTimeMin, strTimeMax;
					float fItemsPerMinute = 0f;

					strTime = FormatTime(TotalTime);
					strTimeAverage = "";

					if (Counter > 0)
					{
						// Example: TotalTime 3000 over Counter 4 gives an average of 750 ms, so 60
						// / 0.75 = 80 items per minute, printed as "80.00".
						float fTimeAverage = TotalTime / ((float)Counter);
						fItemsPerMinute = 60f / (fTimeAverage / 1000);
						strTimeAverage = FormatTime(TotalTime / Counter);
					}
					if (Counter > 1)
					{
						strTimeTotal = FormatTime(TotalTime);
						strTimeMin = FormatTime(MinTime);
						strTimeMax = FormatTime(MaxTime);
						if (a_lptt == LogPerfTimeType.IpmRange)
						{
							strTime = string.Format(": {0:#.00} [t:{1}, {2} - a:{3}, {4}, {5}]", fItemsPerMinute, strTimeTotal, Counter, strTimeAverage, strTimeMin, strTimeMax);
						}
						else
						{
							strTime = string.Format(": {0:#.00} [t:{1}, {2} - a:{3}]", fItemsPerMinute, strTimeTotal, Counter, strTimeAverage);
						}
					}
					else
					{
						strTime = string.Format(": {0:#.00} [t:{1}]", fItemsPerMinute, strTime);
					}
					break;

				default:
					strTime = "";
					break;
			}
			// PadRight never shortens, so a long label keeps only its last LabelWidth characters.
			string strLabel = Label.PadRight(LabelWidth);
			if(strLabel.Length > LabelWidth)
			{
				strLabel = strLabel.Substring(strLabel.Length - LabelWidth);
			}
			// -1 and null mean "no argument", and each combination picks its own layout, e.g. "---
			// name - end (3): 00.750s <x>" when both are given.
			if (a_szArg == null && a_iArg == -1)
			{
				strMsg = string.Format("--- {0} - {1}{2}", strLabel, strMsg, strTime);
			}
			else if (a_szArg != null && a_iArg != -1)
			{
				strMsg = string.Format("--- {0} - {1} ({2:D}){3} <{4}>", strLabel, strMsg, a_iArg, strTime, a_szArg);
			}
			else if (a_szArg != null)
			{
				strMsg = string.Format("--- {0} - {1}{2} <{3}>", strLabel, strMsg, strTime, a_szArg);
			}
			else if (a_iArg != -1)
			{
				strMsg = string.Format("--- {0} - {1} ({2:D}){3}", strLabel, strMsg, a_iArg, strTime);
			}

			Log(strMsg, a_szFilename, a_iLine);
		}
	} // class OslibLogPerf

} // namespace drvletcore
