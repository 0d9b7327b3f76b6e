/*
 * Handles XML tasks for a driver that turns each uncompressed input image into an LZW-compressed
 * TIFF file. NoHipEntry dispatches on the task command. scanbegin looks up the TIFF encoder,
 * setinput stores the input description, and getoutput compresses that input and builds the image
 * report. scanend, sessionend and interfaceclose drop the encoder again. The fields carry state
 * between tasks: the pending setinput, its file name, a per-scan image counter and the encoder
 * found by LzwLoad. LzwLoad, LzwCompress and LzwUpdateReportImage return their input untouched
 * when the reply they get is not a success status.
 */
using System;
using drvletcore; // NoHipFullImage, Oslib etc.
using System.Drawing.Imaging;
using System.IO;

namespace drvlet
{
	class Lexexe : global::drvletcore.Lexexe
	{

// local data
// ----------
//
		private int		 m_iImageNumber		= 1;
		/// <summary>
		/// File name taken from the last setinput; NoHipCreateOutputFilename combines it with
		/// m_iImageNumber to name the output.
		/// </summary>
		private string m_szInputImagefilename = "";
		/// <summary>
		/// XML of the pending input image. Empty means nothing is waiting, so getoutput answers
		/// endofoutput; it is cleared only after a successful getoutput.
		/// </summary>
		private string m_szSetinput		   = "";

		/// <summary>
		/// Set together with m_imagecodecinfo in LzwLoad and cleared together in LzwUnload; while
		/// it is true, a further LzwLoad fails with lzwnolib.
		/// </summary>
		private bool					 m_blLzwLoaded	   = false;
		private ImageCodecInfo m_imagecodecinfo = null;


// Initialize
// ----------
//
		protected override ExitCode Initialize(string[] a_aszArgs, out bool a_blUsesHippo)
		{
			a_blUsesHippo = false;
			return ExitCode.success;
		} // Initialize


// Cleanup
// -------
//
		protected override ExitCode Cleanup(ExitCode a_exitcode)
		{
			return a_exitcode;
		} // Cleanup


// NoHipEntry
// ----------
//
		protected override string NoHipEntry(string a_szTask)
		{
// replies
			string szReply;
			string szCommand;

// create a default status reply
			string szStatus			 = "success";
			string szStatuscode		 = null;
			string szStatuscodetext = null;
			szReply = Oslib.XmlTaskGenerateReportStatus	 (ref szStatus,
									 ref szStatuscode,
									 ref szStatuscodetext);


			szCommand = (Oslib.XmlTaskGetCommand (ref a_szTask));
			switch (szCommand)
			{
				case "scanbegin":
					int		 iSignedReportElements;
					szReply = NoHipScanbegin (a_szTask, szReply, out iSignedReportElements, out szStatus);
					// Numbering restarts at 1 for every scan, so the first getoutput of each scan
					// uses image number 1.
					m_iImageNumber = 1;
					// Runs after NoHipScanbegin; if that reply is already a failure, LzwLoad
					// returns it as is and no encoder is searched.
					szReply = LzwLoad (szReply);
				break;

				case "setinput":
					szReply = NoHipSetinput (a_szTask, szReply, out m_szInputImagefilename, out m_szSetinput);
				break;

				case "getoutput":
				// catch missing input
				// -------------------
					if (String.IsNullOrEmpty (m_szSetinput))
					{
						// Without pending input the whole reply is replaced by an endofoutput
						// status and no file is produced.
						szStatus = "endofoutput";
						szStatuscode = null;
						szStatuscodetext = null;
						szReply = Oslib.XmlTaskGenerateReportStatus	(ref szStatus, 
																														 ref szStatuscode, 
																														 ref szStatuscodetext);
						return szReply;
					}

					string szOutputFilename;
					szReply = NoHipCreateOutputFilename	(szReply,
																							 m_szInputImagefilename,
																							 m_iImageNumber,
																							 out szOutputFilename);


					string szReportimage;
					szReply = NoHipCreateOutputImageid(szReply,
																						 m_szSetinput,
																						 m_iImageNumber,
																						 out szReportimage);

					IntPtr	intptrMemoryMap		= IntPtr.Zero;
					long		lMemoryMapSize		= 0;
					// Writes the TIFF file and returns the memory map and its byte count; both
					// stay zero when it fails or when szReply was already a failure.
					szReply = LzwCompress (szReply, m_szSetinput, szOutputFilename, out intptrMemoryMap, out lMemoryMapSize);

					string szReportimageextra;
					szReply = NoHipCreateReportimage (szReply, m_szSetinput, szReportimage, szOutputFilename, intptrMemoryMap, out szReportimageextra);

					// Rewrites the report for LZW using the byte count from LzwCompress; on a
					// failed reply the report comes back unmodified.
					szReportimageextra = LzwUpdateReportImage (szReply, szReportimageextra, lMemoryMapSize);

					szReply = NoHipAddReportimage			 (szReply,
																				szReportimageextra);

					// Only a successful image consumes the input: setinput is cleared and the
					// counter moves on, e.g. after image 1 the next output is image 2, and a
					// second getoutput without a new setinput gets endofoutput. After a failure
					// both stay, so another getoutput works on the same input and number.
					if (Oslib.XmlIsStatusSuccess (ref szReply))
					{
						m_szSetinput	= "";
						m_iImageNumber++;
					}
				break;


				case "scanend":
					szReply = NoHipScanend		 (a_szTask,
																szReply);
					// LzwUnload returns at once when nothing is loaded, so reaching it again at
					// sessionend or interfaceclose after scanend changes nothing.
					LzwUnload();
				break;


				case "sessionend":
				case "interfaceclose":
					LzwUnload();
				break;


				default:
					// Other commands are answered entirely by NoHipDefault; the prepared status
					// reply is discarded.
					szReply = NoHipDefault(a_szTask);
				break;
			} // switch


			return szReply;
		} // NoHipEntry


// LzwLoad
// -------
// Load LZW library
//
		private String LzwLoad (String a_szReply)
		{
// if not successful = simply reply that status
			if (!Oslib.XmlIsStatusSuccess (ref a_szReply))
			{
				return a_szReply;
			}

// initialize LZW library
			if (m_blLzwLoaded)
			{
				// A load while the encoder is still held from an earlier scanbegin, with no
				// scanend in between, fails with status code lzwnolib.
				string szInfo = "unable to load LZW library";
				string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
				int iLine = 166;
				Oslib.LogError (ref(szInfo), ref(szModule), ref(iLine));

				string szStatus = "fail";
				string szStatuscode = "lzwnolib";
				string szStatuscodetext = null;
				return Oslib.XmlTaskGenerateReportStatus (ref szStatus, ref szStatuscode, ref szStatuscodetext);
			}


// identify ImageCodecsInfo for Tiff
			foreach (ImageCodecInfo imagecodecinfo in ImageCodecInfo.GetImageEncoders())
			{ 
				// The first encoder reporting exactly image/tiff is kept; having it is what marks
				// the library as loaded.
				if (imagecodecinfo.MimeType == "image/tiff")
				{
					m_blLzwLoaded = true;
					m_imagecodecinfo = imagecodecinfo;
					return a_szReply;
				}
			}
			
			{
				// Reached when no installed encoder has the TIFF MIME type; m_blLzwLoaded stays
				// false and the reply fails with lzwnotiff.
				string szInfo = "TIFF codec not found";
				string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
				int iLine = 182;
				Oslib.LogError (ref(szInfo), ref(szModule), ref(iLine));

				string szStatus = "fail";
				string szStatuscode = "lzwnotiff";
				string szStatuscodetext = null;
				return Oslib.XmlTaskGenerateReportStatus (ref szStatus, ref szStatuscode, ref szStatuscodetext);
			}
		} // LzwLoad


// LzwUnload
// ---------
// Unload LZW library
//
		private void LzwUnload()
		{
			if (!m_blLzwLoaded)
			{
				return;
			}

			m_imagecodecinfo = null;
			m_blLzwLoaded = false;
		} // LzwUnload


// LzwCompress
// ----------
// compress the input image into an LZW TIFF output file
//
		private String LzwCompress (String		 a_szReply,
																String a_szSetinput,
																String a_szOutputFilename,
															out	 IntPtr	a_intptrMemoryMap,
															out	 long		a_lMemoryMapSize)
		{
			// The out values are set before any check, so every early return hands back a zero
			// pointer and a zero size.
			a_intptrMemoryMap = IntPtr.Zero;
			a_lMemoryMapSize = 0;

// if not successful = simply reply that status
			if (!Oslib.XmlIsStatusSuccess (ref a_szReply))
			{
				return a_szReply;
			}

			string szStatus;
			string szStatuscode;
			string szStatuscodetext;

{
string szInfo = "create LZW file";
string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
int iLine = 231;
Oslib.LogDebug (ref(szInfo), ref(szModule), ref(iLine));
}

// catch logic errors
			if (m_imagecodecinfo == null)
			{
				// The codec is null when LzwLoad failed or LzwUnload already ran, e.g. a getoutput
				// after scanend.
				string szInfo = "codec not set";
				string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
				int iLine = 236;
				Oslib.LogError (ref(szInfo), ref(szModule), ref(iLine));

				szStatus = "fail";
				szStatuscode = null;
				szStatuscodetext = null;
				return Oslib.XmlTaskGenerateReportStatus (ref szStatus, ref szStatuscode, ref szStatuscodetext);
			}

// create bitdepth parm
			string szTag = "compressionmode";
			string szParent = "";
			bool blFlag = true;
			string szDefault = "";
			String szCompressionmode = Oslib.XmlGetContent (ref m_szSetinput,
																											ref szTag,
																											ref szParent,
																											ref blFlag,
																											ref szDefault);
			// Only raw input is accepted: any value other than exactly none, including an empty
			// result, fails with lzwnotuncompressed.
			if (szCompressionmode != "none")
			{
				string szInfo = "input image is not compressed";
				string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
				int iLine = 243;
				Oslib.LogError (ref(szInfo), ref(szModule), ref(iLine));

				szStatus = "fail";
				szStatuscode = "lzwnotuncompressed";
				szStatuscodetext = null;
				return Oslib.XmlTaskGenerateReportStatus (ref szStatus, ref szStatuscode, ref szStatuscodetext);
			}


			long lBitdepth				 = 0;
			szTag = "imageformat";
			szParent = "";
			blFlag = true;
			szDefault = "";
			String szImageformat = Oslib.XmlGetContent (ref m_szSetinput,
																									ref szTag,
																									ref szParent,
																									ref blFlag,
																									ref szDefault);
			// Maps the input format to bits per pixel for the encoder, e.g. gray_8 gives 8 and
			// rgb_24 gives 24; any other format fails with lzwunsupportedformat.
			switch (szImageformat)
			{
				case "bw":
					lBitdepth = 1;
				break;

				case "gray_8":
					lBitdepth = 8;
				break;

				case "rgb_24":
					lBitdepth = 24;
				break;

				default:
					string szInfo = "input image format is not supported";
					string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
					int iLine = 252;
					Oslib.LogError (ref(szInfo), ref(szModule), ref(iLine));

					szStatus = "fail";
					szStatuscode = "lzwunsupportedformat";
					szStatuscodetext = null;
					return Oslib.XmlTaskGenerateReportStatus (ref szStatus, ref szStatuscode, ref szStatuscodetext);
			}

			// Two parameters: the GUID-identified encoder parameter receives the bit depth chosen
			// above, and Compression selects LZW.
			EncoderParameters encoderparameters = new EncoderParameters(2);
			encoderparameters.Param[0] = new EncoderParameter (new Encoder(new Guid("ae7a62a0-ee2c-49d8-9d07-1ba8a927596e")), lBitdepth);
			encoderparameters.Param[1] = new EncoderParameter (Encoder.Compression, (long)EncoderValue.CompressionLZW);


// create Bitmap
			String szError;
			NoHipFullImage nhfullimage = new NoHipFullImage();
			// Loads the input described by the setinput XML; when its status is not success, that
			// status text becomes the reply.
			szError = nhfullimage.Create (a_szSetinput);
			if (!Oslib.XmlIsStatusSuccess (ref szError))
			{
				return szError;
			}

			System.Drawing.Bitmap bitmap = nhfullimage.ToBitmap ();
			if (bitmap == null)
			{
				nhfullimage.Close ();
				szStatus = "fail";
				szStatuscode = null;
				szStatuscodetext = null;
				return Oslib.XmlTaskGenerateReportStatus (ref szStatus, ref szStatuscode, ref szStatuscodetext);
			}


// save TIFF in memory
			using (MemoryStream memoryStream = new MemoryStream ())
			{
				try
				{
					// Encodes the whole image as TIFF into memory with the codec from LzwLoad, so
					// the output file is written in one step afterwards.
					bitmap.Save (memoryStream, m_imagecodecinfo, encoderparameters);
				}

				catch (Exception ex)
				{
					string szInfo = "exception converting to LZW TIF: " + ex.Message;
					string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
					int iLine = 299;
					Oslib.LogError (ref(szInfo), ref(szModule), ref(iLine));

					nhfullimage.Close();
					szStatus = "fail";
					szStatuscode = null;
					szStatuscodetext = null;
					return Oslib.XmlTaskGenerateReportStatus (ref szStatus, ref szStatuscode, ref szStatuscodetext);
				}

				finally
				{
					// Runs both after a successful save and after the catch returns, so the bitmap
					// is disposed on either path.
					bitmap.Dispose ();
				}

// free original image - before writing output file
// this to avoid well hidden bug in driver interface
				nhfullimage.Free();


				// Writes the encoded stream to the output file and yields the memory map that
				// NoHipEntry passes on to NoHipCreateReportimage.
				szError = nhfullimage.CreateOutputFromStream (memoryStream, a_szOutputFilename, out a_intptrMemoryMap);

				if (!Oslib.XmlIsStatusSuccess (ref szError))
				{
					string szInfo = "unable to create output file: " + a_szOutputFilename + " " + szError;
					string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
					int iLine = 312;
					Oslib.LogError (ref(szInfo), ref(szModule), ref(iLine));
					nhfullimage.Close();
					return szError;
				}

			  // The byte count is the encoded TIFF size, read while the stream is still open; it
			  // later replaces imagesize in the report.
			  a_lMemoryMapSize = memoryStream.Length;
				nhfullimage.Close();
			}

			{
				string szInfo = "LZW file created";
				string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\Lexexe.cs";
				int iLine = 322;
				Oslib.LogDebug (ref(szInfo), ref(szModule), ref(iLine));
			}

			// On success the incoming reply is returned unchanged; each failure above returns a
			// new status instead.
			return a_szReply;
		} // LzwCompress


// LzwUpdateReportImage
// --------------------
// LZW specific updates of a report image
//
		private static String LzwUpdateReportImage (String a_szReply,
																								String a_szReportImage,
																								long	 a_lImageSize)
		{
// do nothing in case of error
			if (!Oslib.XmlIsStatusSuccess (ref a_szReply))
			{
				return a_szReportImage;
			}

// update compressionmode
			string szTag = "compressionmode";
			// Sets compressionmode inside reportimage to none; the LZW mode is carried by the
			// separate foreign element inserted next.
			string szParent = "reportimage";
			bool blFlag = false;
			string szEmpty = "_EMPTY_";
			a_szReportImage = Oslib.XmlUpdateContent (ref a_szReportImage,
																								ref szTag,
																								"none",
																								ref szParent,
																								ref blFlag,
																								ref szEmpty);

// inset foreign compressionmode
			szTag = "compressionmode";
			// Inserted after the closing compressionmode tag, so this step depends on that element
			// being present in the report.
			string szInsert = "\t\t<compressionmodeforeign>lzw</compressionmodeforeign>\n";
			blFlag = false;
			a_szReportImage = Oslib.XmlInsertAfterClosingTag	(ref a_szReportImage,
																												 ref szTag,
																												 ref szInsert,
																												 ref blFlag);

// update compressed image size
			szTag = "imagesize";
			// Example: a 48213-byte encoded stream gives imagesize 48213, replacing the element's
			// previous content.
			string szValue = (a_lImageSize).ToString();
			blFlag = false;
			 a_szReportImage = Oslib.XmlReplaceContent (	a_szReportImage,
																									 ref szTag,
																									 ref szValue,
																									 ref blFlag);

// update image file extension
			szTag = "imagefileext";
			szParent = "reportimage";
			blFlag = false;
			szEmpty = "_EMPTY_";
			// Sets the file extension in reportimage to tif to match the written TIFF file.
			a_szReportImage = Oslib.XmlUpdateContent (ref a_szReportImage,
																								ref szTag,
																								"tif",
																								ref szParent,
																								ref blFlag,
																								ref szEmpty);

			return a_szReportImage;
		} // LzwUpdateReportImage

	} // Lexexe
} // drvlet
