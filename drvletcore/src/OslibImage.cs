using System;
using System.Runtime.InteropServices;
namespace drvletcore
{
	/// <summary>
	/// Wrapper around binary loadable module interface...
	/// </summary>
	public class OslibImage
	{
		/// <summary>
		/// Source file name reported with log and memory calls...
		/// </summary>
		private const string c_szSourceFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibImage.cs";
		/// <summary>
		/// Convert binary report image to tiff
		/// </summary>
		/// <param name="a_szReply"></param>
		public static void ConvertReportimageToTiff(ref string a_szReply)
		{
			//check that the oslib proxy class is delared...
			if (Oslib.GetOslib() == null)
			{
				//do not assert here, would end up in torture if..
				Oslib.XmlReplaceContent(a_szReply, "status", "fail", false);
			}
			else
			{
				//check for bad argument...
				if ((null == a_szReply) || ("" == a_szReply))
				{
					//this is some kind of badness...
					Oslib.LogError("bad argument...", c_szSourceFile, 54);
					// a_szReply is null or empty on this path, so the status is written into
					// nothing and the caller's reply is left as it was.
					Oslib.XmlReplaceContent(a_szReply, "status", "fail", false);
				}
				else
				{
					//compose request action...
					string szArgs = "<args><action>convertreportimagetotiff</action><reportimagedata>" + a_szReply + "</reportimagedata><skipjpeg>false</skipjpeg></args>";
					//convert string to ptr to action...
					bool blDiscard = false;
					// When the image delegate is not set, the reply pointer stays IntPtr.Zero and
					// that zero value is what gets turned into the reply string and freed.
					IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
					//add action args to memory map...
					IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
					//convert ptr to reply string...
					a_szReply = Oslib.GetStringFromIntptr(ref intptrMemReply);
					//loose ptr to action window...
					Oslib.FreeIntptr(ref intptrMemArgs);
					//cleanup memory queue...
					Oslib.MemFree(intptrMemReply, c_szSourceFile, 77);
				}
				//endif
			}
			//endif
			return;
		}
		/// <summary>
		/// Member variable to hold image pointer until all operations with oslib image are completed...
		/// </summary>
		private IntPtr m_intptrImage = new IntPtr();
		/// <summary>
		/// Create...
		/// </summary>
		/// <param name="a_szFilename"></param>
		/// <param name="a_szReportimage"></param>
		/// <param name="a_blTemporaryfile"></param>
		/// <param name="a_blKeepfileopen"></param>
		/// <param name="a_szImagefileformat">optionaL, empty = tiff format, set to jpeg or png for other output formats</param>
		/// <param name="a_szImagemultipage">optional, empty = single page output, set to "true" for multi page tiff, digits = multipage tiff with numbers on pages, other = subfolder...</param>
		/// <remarks>
		/// Example: TiffFilename.tif for multi page tiff file, TiffFilename_001.tif etc with numbers for multipage numbered tiff files, 0xFF_0xFF_0xFF folder for seperate page subfolders of
		/// TiffFileneame\0xFF_0xFF_0xFF.tif format...
		/// </remarks>
		/// <param name="a_blUseFileCalls"></param>
		/// <param name="a_blAddIccProfile"></param>
		/// <param name="a_blAddDatetime"></param>
		/// <returns></returns>
		public string Create(in string a_szFilename, in string a_szReportimage, in bool a_blTemporaryfile = false, in bool a_blKeepfileopen = false, in string a_szImagefileformat = "", in string a_szImagemultipage = "", in bool a_blUseFileCalls = false, in bool a_blAddIccProfile = true, in bool a_blAddDatetime = true)
		{
			// Unlike Open and the other instance calls, Create checks for the proxy first and
			// returns a fail status instead of calling through a missing instance.
			ulong ulongImage = 0;
			//check that the oslib proxy class is delared...
			if (Oslib.GetOslib() == null)
			{
				//do not assert here, would end up in torture if..
				return Oslib.XmlTaskGenerateReportStatus("fail");
			}
			//endif
			//compose request action...
			string szArgs = "<args><action>create</action><filename>" + a_szFilename + "</filename><reportimage>" + a_szReportimage + "</reportimage><temporaryfile>" + (a_blTemporaryfile == true ? "true" : "false") + "</temporaryfile><keepfileopen>" + (a_blKeepfileopen == true ? "true" : "false") + "</keepfileopen><imagefileformat>" + a_szImagefileformat + "</imagefileformat><imagemultipage>" + a_szImagemultipage + "</imagemultipage><usefilecalls>" + (a_blUseFileCalls == true ? "true" : "false") + "</usefilecalls><addiccprofile>" + (a_blAddIccProfile == true ? "true" : "false") + "</addiccprofile><adddatetime>" + (a_blAddDatetime == true ? "true" : "false") + "</adddatetime></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			// Arguments are joined into XML as raw text; a filename or report image holding markup
			// characters would change the command's structure, unlike Save, which wraps the
			// filename in CDATA.
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//convert ptr to reply string...
			string szReturn = Oslib.GetStringFromIntptr(ref intptrMemReply);
			try
			{
				// The reply carries the native object address as hex text, for example "1F4A0"
				// becomes 0x1F4A0; later calls send it back with ToString("X") in the same form.
				ulongImage = ulong.Parse(Oslib.XmlGetContent(szReturn, "objectptr", "", true, ""), System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				// A missing or unparsable objectptr leaves the handle at zero, so calls after a
				// failed create send objectptr 0 to the module instead of an old handle.
				ulongImage = 0;
			}
			//endtry
			m_intptrImage = (IntPtr)ulongImage;
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 154);
			// The whole reply is returned, with its status included, so callers check success from
			// the text and not only from the stored handle.
			return szReturn;
		}
		/// <summary>
		/// Open...with created or -on-disk file
		/// </summary>
		/// <param name="a_szFilename"></param>
		/// <param name="a_blMemfile"></param>
		/// <returns></returns>
		public string Open(in string a_szFilename, in bool a_blMemfile = false)
		{
			ulong ulongImage = 0;
			//compose request action...
			string szArgs = "<args><action>open</action><filename>" + a_szFilename + "</filename><memfile>" + (a_blMemfile == true ? "true" : "false") + "</memfile></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//convert ptr to reply string...
			string szReturn = Oslib.GetStringFromIntptr(ref intptrMemReply);
			try
			{
				// Open replaces the handle held by this object; a handle from an earlier Create or
				// Open that was not closed is no longer reachable from here.
				ulongImage = ulong.Parse(Oslib.XmlGetContent(szReturn, "objectptr", "", true, ""), System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				ulongImage = 0;
			}
			//endtry
			m_intptrImage = (IntPtr)ulongImage;
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 204);
			return szReturn;
		}
		/// <summary>
		/// Close
		/// </summary>
		public void Close()
		{
			//compose request action...
			string szArgs = "<args><action>close</action><objectptr>" + m_intptrImage.ToString("X") + "</objectptr></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 230);
			// The handle is cleared whatever the module replied, so a second Close sends objectptr
			// 0.
			m_intptrImage = IntPtr.Zero;
		}
		/// <summary>
		/// Map
		/// </summary>
		/// <param name="a_intptrImageData"></param>
		/// <param name="a_lImageDataBytes"></param>
		/// <returns></returns>
		public string MapImageData(out IntPtr a_intptrImageData, out long a_lImageDataBytes)
		{
			// Out values are set before any call so that the early return on a failed status
			// leaves the caller with zero pointer and zero size.
			a_intptrImageData = IntPtr.Zero;
			a_lImageDataBytes = 0;
			//compose request action...
			string szArgs = "<args><action>map</action><objectptr>" + m_intptrImage.ToString("X") + "</objectptr></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//convert ptr to reply string...
			string szReply = Oslib.GetStringFromIntptr(ref intptrMemReply);
			//check if call failed...
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				//something is wrong, return string as it is...
				Oslib.LogError("map failed..." + szReply, c_szSourceFile, 269);
				//cleanup memory queue...
				Oslib.MemFree(intptrMemReply, c_szSourceFile, 270);
				//return reply string...
				return szReply;
			}
			//endif
			//get params....
			try
			{
				// The pointer is only lent while the image stays mapped; UnmapImageData or Close
				// must come after the caller has finished reading a_lImageDataBytes bytes from it.
				a_intptrImageData = (IntPtr)ulong.Parse(Oslib.XmlGetContent(szReply, "dataptr", "", true, ""), System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				a_intptrImageData = IntPtr.Zero;
			}
			//endtry
			if (long.TryParse(Oslib.XmlGetContent(szReply, "datasize", "", true, ""), out a_lImageDataBytes) != true)
			{
				// TryParse already writes zero on failure; the reset keeps a failed size at zero
				// no matter what came before.
				a_lImageDataBytes = 0;
			}
			//endif
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 294);
			return szReply;
		}
		/// <summary>
		/// Unmap
		/// </summary>
		public void UnmapImageData()
		{
			//compose request action...
			string szArgs = "<args><action>unmap</action><objectptr>" + m_intptrImage.ToString("X") + "</objectptr></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 320);
			// Unmap also clears the handle, so header, image or close calls after it go out with
			// objectptr 0; unmap is meant to be the last call on a mapped image.
			m_intptrImage = IntPtr.Zero;
		}
		/// <summary>
		/// Get Header Data
		/// </summary>
		/// <param name="a_abHeader"></param>
		/// <returns></returns>
		public string GetHeaderData(out byte[] a_abHeader)
		{
			// The out array starts out empty, so on every failure path the caller gets a
			// zero-length array, never null.
			a_abHeader = new byte[] { };
			//compose request action...
			string szArgs = "<args><action>getheader</action><objectptr>" + m_intptrImage.ToString("X") + "</objectptr></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//convert ptr to reply string...
			string szReply = Oslib.GetStringFromIntptr(ref intptrMemReply);
			//check if call failed...
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				//something is wrong, return string as it is...
				Oslib.LogError("get header failed..." + szReply, c_szSourceFile, 361);
				//cleanup memory queue...
				Oslib.MemFree(intptrMemReply, c_szSourceFile, 362);
				//return reply string...
				return szReply;
			}
			//endif
			//get info...
			IntPtr intptrDataptr = IntPtr.Zero;
			try
			{
				intptrDataptr = (IntPtr)ulong.Parse(Oslib.XmlGetContent(szReply, "dataptr", "", true, ""), System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				intptrDataptr = IntPtr.Zero;
			}
			//endtry
			int iDatasize = 0;
			// Header size is parsed as a 32-bit int because Marshal.Copy and the byte array take
			// an int length; a size above int.MaxValue fails to parse and is treated as zero.
			if (Int32.TryParse(Oslib.XmlGetContent(szReply, "datasize", "", true, ""), out iDatasize) != true)
			{
				iDatasize = 0;
			}
			//endif
			//check if something has failed...
			if ((IntPtr.Zero == intptrDataptr) || (0 == iDatasize))
			{
				//loose ptr to action window...
				Oslib.FreeIntptr(ref intptrMemArgs);
				//cleanup memory queue...
				Oslib.MemFree(intptrDataptr, c_szSourceFile, 389);
				Oslib.MemFree(intptrMemReply, c_szSourceFile, 390);
				//return reply string...
				return szReply;
			}
			//endif
			//copy bytes from data ptr...
			a_abHeader = new byte[iDatasize];
			Marshal.Copy(intptrDataptr, a_abHeader, 0, iDatasize);
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrDataptr, c_szSourceFile, 402);
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 403);
			return szReply;
		}
		/// <summary>
		/// Get Image Data
		/// </summary>
		/// <param name="a_abImage"></param>
		/// <returns></returns>
		public string GetImageData(out byte[] a_abImage)
		{
			// Starts out empty for the same reason, so callers can check Length without a null
			// test.
			a_abImage = new byte[] { };
			//compose request action...
			string szArgs = "<args><action>getimage</action><objectptr>" + m_intptrImage.ToString("X") + "</objectptr></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//convert ptr to reply string...
			string szReply = Oslib.GetStringFromIntptr(ref intptrMemReply);
			//check if call failed...
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				//something is wrong, return string as it is...
				Oslib.LogError("get image failed..." + szReply, c_szSourceFile, 443);
				//cleanup memory queue...
				Oslib.MemFree(intptrMemReply, c_szSourceFile, 444);
				//return reply string...
				return szReply;
			}
			//endif
			//get info...
			IntPtr intptrDataptr = IntPtr.Zero;
			try
			{
				intptrDataptr = (IntPtr)ulong.Parse(Oslib.XmlGetContent(szReply, "dataptr", "", true, ""), System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				intptrDataptr = IntPtr.Zero;
			}
			//endtry
			//check if something has failed...
			if (IntPtr.Zero == intptrDataptr)
			{
				//loose ptr to action window...
				Oslib.FreeIntptr(ref intptrMemArgs);
				//cleanup memory queue...
				Oslib.MemFree(intptrMemReply, c_szSourceFile, 461);
				//return reply string...
				return szReply;
			}
			//endif
			//get info...
			int iDatasize = 0;
			// As with the header, a size that does not fit an int counts as zero and no bytes are
			// copied.
			if (Int32.TryParse(Oslib.XmlGetContent(szReply, "datasize", "", true, ""), out iDatasize) != true)
			{
				iDatasize = 0;
			}
			//endif
			//check if something has failed...
			if ((IntPtr.Zero == intptrDataptr) || (0 == iDatasize))
			{
				//loose ptr to action window...
				Oslib.FreeIntptr(ref intptrMemArgs);
				//cleanup memory queue...
				Oslib.MemFree(intptrDataptr, c_szSourceFile, 476);
				Oslib.MemFree(intptrMemReply, c_szSourceFile, 477);
				//return reply string...
				return szReply;
			}
			//endif
			//copy bytes from data ptr...
			a_abImage = new byte[iDatasize];
			Marshal.Copy(intptrDataptr, a_abImage, 0, iDatasize);
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrDataptr, c_szSourceFile, 489);
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 490);
			return szReply;
		}
		//Static...
		/// <summary>
		/// Save...
		/// </summary>
		/// <param name="a_szFilename"></param>
		/// <param name="a_szReportimage"></param>
		/// <returns></returns>
		public static string Save(in string a_szFilename, in string a_szReportimage)
		{
			//compose request action...
			string szArgs = "<args><action>save</action><filename><![CDATA[" + a_szFilename + "]]></filename><reportimage>" + a_szReportimage + "</reportimage></args>";
			//convert string to ptr to action...
			bool blDiscard = false;
			// Save is static and needs no open handle; it works only from the filename and report
			// image given.
			IntPtr intptrMemArgs = Oslib.GetIntPtrFromString(szArgs, blDiscard);
			//add action args to memory map...
			IntPtr intptrMemReply = Oslib.GetOslib().m_delegateoslibimage?.Invoke(intptrMemArgs) ?? IntPtr.Zero;
			//convert ptr to reply string...
			string szReturn = Oslib.GetStringFromIntptr(ref intptrMemReply);
			//loose ptr to action window...
			Oslib.FreeIntptr(ref intptrMemArgs);
			//cleanup memory queue...
			Oslib.MemFree(intptrMemReply, c_szSourceFile, 528);
			//return reply string...
			return (szReturn);
		}
	}
}
