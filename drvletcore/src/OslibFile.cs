using System;
using System.Collections.Generic;

#pragma warning disable CA1416          // ignore platform warnings, this class is windows only


namespace drvletcore;

/// <summary>
/// This class provides the OS library File function
/// </summary>
/// <remarks>
/// Windows specific code!
/// <para />
/// Logging: since we are bound from above for loging calls (no call to higher layer), we use push method for loging: call Log... wrapper function. Wrapper functions call up. If we did pull the wrapper function can difine the filename and line number. Since this is not possible, we need to pass __FILE__ and __LINE__ to give us file and line number info. 
/// </remarks>
public class OslibFile
    {
    // source file reported to the log
    private const string __FILE__ = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibFile.cs";

    //====================================================================================================
    /// <summary>
    /// Copy file
    /// </summary>
    /// <param name="a_szFilenameSrc">source file location and name</param>
    /// <param name="a_szFilenameDst">destination file location and name</param>
    /// <param name="a_blOverwriteOk">destination file shall be overwritten</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be deleted</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>returns true on success otherwise false</returns>
    public static bool Copy(string a_szFilenameSrc,                     // arg: filename to copy
                            string a_szFilenameDst,                     // arg: filename to create
                            bool a_blOverwriteOk = true,                // arg: file shall be overwritten
                            bool a_blLogAsError = true,                 // arg: log error as eror instead of debug
                            bool a_blWait = false,                      // arg: true=wait for file system changes
                            int a_iTimeout = 500                        // arg: wait timeout
                            )                                   
        {
        try
            {
            Oslib.LogDebug("copying file: " + a_szFilenameSrc + " to: " + a_szFilenameDst, 
                           __FILE__,
                           43);

            System.IO.File.Copy(a_szFilenameSrc,
                                a_szFilenameDst,
                                a_blOverwriteOk);

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait(a_szFilenameDst, true, a_blLogAsError, a_iTimeout);

            // Only reached without waiting; when waiting is asked for, the result of Wait is
            // returned instead.
            return true;

            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to copy package: " + a_szFilenameSrc + " to: " + a_szFilenameDst + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 59);
            else
                Oslib.LogDebug(szE2, __FILE__, 63);
            return false;
            }

        } // func: Copy


    //====================================================================================================
    /// <summary>
    /// Create file
    /// </summary>
    /// <param name="a_szFilename">source file location and name</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blAlreadyExistsOk">this is OK, just return success</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>returns true on success otherwise false</returns>
    public static bool Create(string a_szFilename,                          // arg: filename to create
                              bool a_blLogAsError = true,                   // arg: log error as eror instead of debug
                              bool a_blAlreadyExistsOk = true,              // arg: file already existing is OK
                              bool a_blWait = false,                        // arg: true=wait for file system changes
                              int a_iTimeout = 500                          // arg: wait timeout
                              )               
        {
        try
            {
            Oslib.LogDebug("creating file: " + a_szFilename, 
                           __FILE__,
                           89);

            // check if the file already exists
            if (Exists(a_szFilename))
                {
                Oslib.LogDebug("file already created: " + a_szFilename, 
                               __FILE__,
                               94);
                // An existing file is left untouched, including its contents; the caller chooses
                // whether that counts as success.
                return a_blAlreadyExistsOk;
                }

            // create the file
            using (System.IO.StreamWriter povStreamWriter = System.IO.File.CreateText(a_szFilename))
                {
                // CreateText creates or truncates the file and the using block closes it at once,
                // so an empty file is left on disk.
                if (povStreamWriter is null)
                    return false;
                }

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait(a_szFilename, true, a_blLogAsError, a_iTimeout);
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to create file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 118);
            else
                Oslib.LogDebug(szE2, __FILE__, 122);
            return false;
            }

        return true;
        } // func: Create


    //====================================================================================================
    /// <summary>
    /// Delete file
    /// </summary>
    /// <param name="a_szFilename">soure filename, can have wildchars</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be deleted</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>returns true on success or if already deleted.  otherwise false</returns>
    public static bool Delete(string a_szFilename,                          // arg: filename to delete
                              bool a_blLogAsError = true,                   // arg: log error as eror instead of debug
                              bool a_blWait = false,                        // arg: true=wait for file system changes
                              int a_iTimeout = 500                          // arg: wait timeout
                              )
        {
        List<string> lszIgnore = null;
                  
        // The in parameter needs a variable, so a null local is passed to mean nothing is ignored.
        return Delete(a_szFilename, in lszIgnore, a_blLogAsError, a_blWait, a_iTimeout);
        } // func: Delete
    public static bool Delete(string a_szFilename,                          // arg: filename to delete
                              in List<string> a_lszIgnore,                  // arg: these file names are ignored
                              bool a_blLogAsError = true,                   // arg: log error as eror instead of debug
                              bool a_blWait = false,                        // arg: true=wait for file system changes
                              int a_iTimeout = 500                          // arg: wait timeout
                              )
        {
        // sanity check
        if (string.IsNullOrEmpty(a_szFilename))
            {
            Oslib.LogError("file name is null or empty", 
                           __FILE__,
                           171);
            return false;
            }

        // check if this is a direct delete
        if (!a_szFilename.Contains('*'))
            {
            // try to delete the file, failure is fine, as wel check back if we have a file
            try
                {
                Oslib.LogDebug("deleting file: " + a_szFilename, 
                               __FILE__,
                               180);

                // not deleting if it is not even there
                if (!Exists(a_szFilename))
                    {
                    Oslib.LogDebug("file already deleted: " + a_szFilename, 
                                   __FILE__,
                                   185);
                    return true;
                    }

                // delete the file
                System.IO.File.SetAttributes(a_szFilename, System.IO.FileAttributes.Normal);
                System.IO.File.Delete(a_szFilename);

                // wait for the file to disappear if so configured
                if (a_blWait)
                    return Wait(a_szFilename, false, a_blLogAsError, a_iTimeout);

                return true;
                }
            catch(System.Exception povE1)
                {
                // log this error
                string szE1 = "unable to delete file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

                if (a_blLogAsError)
                    Oslib.LogError(szE1, __FILE__, 206);
                else
                    Oslib.LogDebug(szE1, __FILE__, 210);
                }
            // Reached only after an exception in the single-file branch; the exception has already
            // been logged.
            return false;
            }

        // get the path part
        string szPath = PathBase(a_szFilename);

        // split the path
        string szName = PathSplit(a_szFilename);

        // sanity check
        if (szPath.Contains('*'))
            {
            Oslib.LogError("Path wildcard not supported", 
                           __FILE__,
                           222);
            return false;
            }

        try
            {
            // assmu success
            bool blSuccess = true;

            // loop through all matches
            foreach (string szTmp in System.IO.Directory.GetFiles(szPath, szName))
                {
                // make sure this is not to be ignored
                if ((a_lszIgnore is null) || (!a_lszIgnore.Contains(szTmp)))
                    {
                    // if something goes wrong, flag this as error
                    if (!Delete(szTmp, a_blLogAsError, a_blWait, a_iTimeout))
                        blSuccess = false;
                    }
                }

            // An empty match list returns true, so a pattern that matches nothing counts as
            // success.
            return blSuccess;
            }
        catch(System.Exception povE1)
            {
            // log this error
            string szE1 = "unable to delete file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE1, __FILE__, 252);
            else
                Oslib.LogDebug(szE1, __FILE__, 256);
            }

        return false;
        } // func: Delete


    //====================================================================================================
    /// <summary>
    /// Delete file that is in use
    /// </summary>
    /// <param name="a_szFilename">filename to delete</param>
    /// <param name="a_iWait">wait time before deleting the file</param>
    /// <returns>returns true on success, otherwise false</returns>
    /// <remarks>
    /// No wild chards supported!
    /// </remarks>
    public static bool DeleteInUse(string a_szFilename,                 // arg: filename to delete
                                   int a_iWait = 3                      // arg: wait time before deleting the file
                                   )
        {
        // sanity check
        if (string.IsNullOrEmpty(a_szFilename))
            {
            Oslib.LogError("file name is null or empty", 
                           __FILE__,
                           278);
            return false;
            }

        // a quote would end the quoted file name on the command line
        if (a_szFilename.Contains('"'))
            {
            // The name is placed inside double quotes on the cmd line, so a quote in it would end
            // the quoting early and change the command.
            Oslib.LogError("file name contains invalid characters", 
                           __FILE__,
                           278);
            return false;
            }

        // execute the del command through cmd.exe with the /C command: close after execution
        // run this as a detached process so our engine can end but this process will stay alive even after we go
        // then wait for 3 seconds and then try to delete the file, since the file is in use, this works
        try
            {
            using System.Diagnostics.Process poProcess = new System.Diagnostics.Process();

            // The choice command with /D Y /T n waits n seconds and then answers Y by itself,
            // which gives a delay without needing an extra tool; del then runs after this process
            // may have released the file.
            System.Diagnostics.ProcessStartInfo poStartInfo = new System.Diagnostics.ProcessStartInfo
            {
                    Arguments = "/C choice /C Y /N /D Y /T " + a_iWait.ToString(System.Globalization.CultureInfo.InvariantCulture) + " & Del \"" + a_szFilename + "\"",
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    FileName = "cmd.exe"
                };
            poProcess.StartInfo = poStartInfo;
            // Success only means cmd.exe was started; whether the later delete works is never
            // checked, because the child runs on after this method returns.
            if (poProcess.Start())
                return true;
            }

        catch (Exception povE1)
            {
            // log this error
            Oslib.LogError("delete in use failed: " + povE1.Message, 
                           __FILE__,
                           303);
            }

        return false;
        } // func: DeleteInUse


    //====================================================================================================
    /// <summary>
    /// Check if the file exists
    /// </summary>
    /// <param name="a_szFilename">filename to check</param>
    /// <returns>returns true if the file exists, otherwise false</returns>
    public static bool Exists(string a_szFilename)                     // arg: filename to create
        {
        return System.IO.File.Exists(a_szFilename);
        } // func: Exists


    //====================================================================================================
    /// <summary>
    /// Get file information
    /// </summary>
    /// <param name="a_szFilename">filename to delete</param>
    /// <returns>returns fileinfor class or null on error</returns>
    /// <remarks>
    /// directory returns 4096 on Windows
    /// </remarks>
    public static System.IO.FileInfo? GetFileInfo(string a_szFilename)
        {
        try
            {
            // The FileInfo constructor does not touch the disk, so a missing file still gives an
            // object; only an invalid path leads to null here.
            return new System.IO.FileInfo(a_szFilename);
            }
        catch
            {
            // this is due to a file not existing, too error logging
            return null;
            }
        } // func: GetFileInfo


    //====================================================================================================
    /// <summary>
    /// Get files
    /// </summary>
    /// <param name="a_szFilename">source filename, can be wildcard</param>
    /// <param name="a_lszIgnore">ignore these files</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <returns>returns list of files on success otherwise null</returns>
    public static List<string> GetFiles(string a_szFilename,                       // arg: filename to get
                                        in List<string> a_lszIgnore = null!,       // arg: files to ignore
                                        bool a_blLogAsError = true                 // arg: log error as eror instead of debug
                                        )
        {
        // create the variable we want to return
        List<string> lsz = new List<string>();

        // sanity check
        if (string.IsNullOrEmpty(a_szFilename) == true)
            {
            string szE1 = "file name is null or empty";
            if (a_blLogAsError)
                Oslib.LogError(szE1, __FILE__, 367);
            else
                Oslib.LogDebug(szE1, __FILE__, 371);
            // Every failure path returns an empty list, never null, so callers cannot tell an
            // error from no matches except through the log.
            return lsz;
            }

        // check if this is a direct get
        if(!a_szFilename.Contains('*'))
            {
            // direct add
            lsz.Add(a_szFilename);

            // this soluition does not support non existing filenames
            return lsz;
            }

        // get the path part
        string szPath = PathBase(a_szFilename);

        // split the path
        string szName = PathSplit(a_szFilename);

        // sanity check
        if (szPath.Contains('*'))
            {
            string szE2 = "Path wildcard not supported";
            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 392);
            else
                Oslib.LogDebug(szE2, __FILE__, 396);
            return lsz;
            }

        try
            {
            // loop through all matches
            foreach (string szTmp in System.IO.Directory.GetFiles(szPath, szName))
                {
                // see if the user submitted files to ignore
                if ((a_lszIgnore is not null) && (a_lszIgnore.Contains(szTmp)))
                    {
                    Oslib.LogDebug("ignoring file: " + szTmp, 
                                   __FILE__,
                                   410);
                    }
                else
                    {
                    lsz.Add(szTmp);
                    }
                }
            return lsz;
            }

        catch(System.Exception povE1)
            {
            string szE2 = "unable to get files: " + a_szFilename + System.Environment.NewLine + povE1.Message;
            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 424);
            else
                Oslib.LogDebug(szE2, __FILE__, 428);
            return lsz;
            }
        } // func: GetFiles


    //====================================================================================================
    /// <summary>
    /// Get the current application main module and all child module DLL files
    /// </summary>
    /// <param name="a_blIncludeFilesOutsideOurPath">include dll outside our program files folder</param>
    /// <param name="a_blIncludeOurselves">include ourselves in the result</param>
    /// <returns>returns list</returns>
    public static List<string> InUseByUs(bool a_blIncludeFilesOutsideOurPath = false, // arg: include dll outside our program files folder
                                         bool a_blIncludeOurselves = true              // arg: include ourselves in the result
                                         )
        {
        // create the variable we want to return
        List<string> lsz = new List<string>();

        // get our program path, we need it to filter the loaded dll files
        string szPathProgram = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.drvletexe);

        // see if the user requested that we include ourselves
        if (a_blIncludeOurselves)
            {
            // add file
            lsz.Add(szPathProgram);
            Oslib.LogDebug("us:        " + szPathProgram, 
                           __FILE__,
                           450);
            }

        // get the path
        szPathProgram = PathBase(szPathProgram);

        // loop through all assemblies, get us, and our dlls
        foreach (System.Reflection.Assembly poAssembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
            // see if this is a dll outside our path
            if ((!a_blIncludeFilesOutsideOurPath) && (!poAssembly.Location.StartsWith(szPathProgram)))
                {
                // ignore
                Oslib.LogDebug("   ignore: " + poAssembly.Location, 
                               __FILE__,
                               464);
                continue;
                }

            // add file
            lsz.Add(poAssembly.Location);
            Oslib.LogDebug("   loaded: " + poAssembly.Location, 
                           __FILE__,
                           470);
            }
        return lsz;
        } // func: InUseByUs


    //====================================================================================================
    /// <summary>
    /// Rename file
    /// </summary>
    /// <param name="a_szFilenameSrc">source filename</param>
    /// <param name="a_szFilenameDst">destination filename</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blDeleteIfExists">delete destination file if it agread exists</param>
    /// <param name="a_blWait">wait for file to be renamed</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>returns true on success, otherwise false</returns>
    public static bool Rename(string a_szFilenameSrc,                   // arg: source filename
                              string a_szFilenameDst,                   // arg: destination filename
                              bool a_blLogAsError = true,               // arg: log error as eror instead of debug
                              bool a_blDeleteIfExists = true,           // arg: delete destination file if it exists
                              bool a_blWait = false,                    // arg: true=wait for file system changes
                              int a_iTimeout = 500                      // arg: wait timeout
                              )               
        {
        try
            {
            Oslib.LogDebug("moving file: " + a_szFilenameSrc + " to " + a_szFilenameDst,
                           __FILE__,
                           498);

            // do we want to delete the destination file if it exists?
            if (Exists(a_szFilenameDst))
                {
                // With overwrite not allowed an existing target is an error, not a silent no-op.
                if (!a_blDeleteIfExists)
                    {
                    string szE1 = "cannot move - file already exists: " + a_szFilenameDst;
                    if (a_blLogAsError)
                        Oslib.LogError(szE1, __FILE__, 509);
                    else
                        Oslib.LogDebug(szE1, __FILE__, 513);
                    return false;
                    }

                // The destination is deleted before the move because File.Move fails when the
                // target exists. If the move then fails, the old destination is already gone.
                if (!Delete(a_szFilenameDst, a_blLogAsError))
                    return false;
                }

            // now we can move the file
            System.IO.File.Move(a_szFilenameSrc, a_szFilenameDst);

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait(a_szFilenameDst, true, a_blLogAsError, a_iTimeout);
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to move file: " + a_szFilenameSrc + " to " + a_szFilenameDst + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 540);
            else
                Oslib.LogDebug(szE2, __FILE__, 544);
            return false;
            }

        return true;
        } // func: Rename


    //====================================================================================================
    /// <summary>
    /// Read from from the file and return it as string
    /// </summary>
    /// <param name="a_szFilename">source file location and name</param>
    /// <param name="a_encoding">file encoding, <c>null</c> for standard UTF with bom</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>Returns content or null in case of error</returns>
    /// <remarks>
    /// Encoding examples:<para />
    /// Encoding.Unicode - UTF-16 format using the little-endian byte order.<para />
    /// Encoding.BigEndianUnicode - UTF-16 format using the big-endian byte order.<para />
    /// Encoding.UTF8 - UTF-8 format.<para />
    /// Encoding.UTF7 - UTF-7 format. 
    /// </remarks>
    public static string? Read(string a_szFilename,                     // arg: filename to create
                               System.Text.Encoding? a_encoding = null, // arg: file encoding, null for standard UTF
                               bool a_blLogAsError = true,              // arg: log error as eror instead of debug
                               bool a_blWait = false,                   // arg: true=wait for file system changes
                               int a_iTimeout = 500                     // arg: wait timeout
                               )                              
        {
        try
            {
            Oslib.LogDebug("reading from: " + a_szFilename, 
                           __FILE__,
                           572);

            // wait for the file to become available if so configured
            if ((a_blWait) && (!Wait(a_szFilename, true, a_blLogAsError, a_iTimeout)))
                return null;

            // read file
            if (a_encoding is null)
                return System.IO.File.ReadAllText(a_szFilename);

            return System.IO.File.ReadAllText(a_szFilename, a_encoding);

            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to read from file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 600);
            else
                Oslib.LogDebug(szE2, __FILE__, 604);
            return null;
            }
        } // func: Read


    //====================================================================================================
    /// <summary>
    /// Read from from the file and return it as byte array
    /// </summary>
    /// <param name="a_szFilename">source file location and name</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be nabled to be read</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>Returns content or null in case of error</returns>
    public static byte[]? ReadBytes(string a_szFilename,                // arg: filename to create
                                    bool a_blLogAsError = true,         // arg: log error as eror instead of debug
                                    bool a_blWait = false,              // arg: true=wait for file system changes
                                    int a_iTimeout = 500                // arg: wait timeout
                                    )                              
        {
        try
            {
            Oslib.LogDebug("reading from: " + a_szFilename, 
                           __FILE__,
                           628);

            // wait for the file to become available if so configured
            if ((a_blWait) && (!Wait(a_szFilename, true, a_blLogAsError, a_iTimeout)))
                return null;

            // read file
            return System.IO.File.ReadAllBytes(a_szFilename);
            }

        catch (Exception ex)
            {
            // log this error
            string szE2 = "unable to read from file: " + a_szFilename + System.Environment.NewLine + ex.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 649);
            else
                Oslib.LogDebug(szE2, __FILE__, 653);
            return null;
            }
        } // func: ReadBytes


    //====================================================================================================
    /// <summary>
    /// Read lines from from the file and return it as an array of strings, one line is one string
    /// </summary>
    /// <param name="a_szFilename">source file location and name</param>
    /// <param name="a_encoding">file encoding, <c>null</c> for standard UTF with bom</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>Returns content or null in case of error</returns>
    /// <remarks>
    /// Encoding examples:<para />
    /// * Encoding.Unicode - UTF-16 format using the little-endian byte order.<para />
    /// * Encoding.BigEndianUnicode - UTF-16 format using the big-endian byte order.<para />
    /// * Encoding.UTF8 - UTF-8 format.<para />
    /// * Encoding.UTF7 - UTF-7 format. 
    /// </remarks>
    public static string?[]? ReadLines(string a_szFilename,             // arg: filename to read
                                       System.Text.Encoding? a_encoding = null, // arg: file encoding, null for standard UTF
                                       bool a_blLogAsError = true,      // arg: log error as eror instead of debug
                                       bool a_blWait = false,           // arg: true=wait for file system changes
                                       int a_iTimeout = 500             // arg: wait timeout
                                       )     
        {
        try
            {
            Oslib.LogDebug("reading from: " + a_szFilename, 
                           __FILE__,
                           679);

            // wait for the file to become available if so configured
            if ((a_blWait) && (!Wait(a_szFilename, true, a_blLogAsError, a_iTimeout)))
                return null;

            // read file
            if (a_encoding is null)
                return System.IO.File.ReadAllLines(a_szFilename);

            return System.IO.File.ReadAllLines(a_szFilename, a_encoding);

            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to read from file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 707);
            else
                Oslib.LogDebug(szE2, __FILE__, 711);
            return null;
            }
        } // func: ReadLines


    //====================================================================================================
    /// <summary>
    /// Writes the text to the file
    /// </summary>
    /// <param name="a_szFilename">target filename</param>
    /// <param name="a_szText">text to write to the file</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>return false on error</returns>
    public static bool Write(string a_szFilename,                       // arg: filename to write to
                             string a_szText,                           // arg: text to write
                             bool a_blLogAsError = true,                // arg: log error as eror instead of debug
                             bool a_blWait = false,                     // arg: true=wait for file system changes
                             int a_iTimeout = 500                       // arg: wait timeout
                             )                                 
        {
        try
            {
            Oslib.LogDebug("writing to: " + a_szFilename, 
                           __FILE__,
                           786);

            // WriteAllText creates the file or replaces its contents.
            System.IO.File.WriteAllText(a_szFilename, a_szText);

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait(a_szFilename, true, a_blLogAsError, a_iTimeout);
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to write to file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 803);
            else
                Oslib.LogDebug(szE2, __FILE__, 807);
            return false;
            }

        return true;
        } // func: Write


    //====================================================================================================
    /// <summary>
    /// Write bytes to file
    /// </summary>
    /// <param name="a_szFilename">target filename</param>
    /// <param name="a_abData">data to write to the file</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>return false on error</returns>
    public static bool WriteBytes(string a_szFilename,                  // arg: filename to write to
                                  byte[] a_abData,                      // arg: text to write
                                  bool a_blLogAsError = true,           // arg: log error as eror instead of debug
                                  bool a_blWait = false,                // arg: true=wait for file system changes
                                  int a_iTimeout = 500                  // arg: wait timeout
                                  )          
        {
        try
            {
            Oslib.LogDebug("writing to: " + a_szFilename, 
                           __FILE__,
                           833);

            System.IO.File.WriteAllBytes(a_szFilename, a_abData);

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait(a_szFilename, true, a_blLogAsError, a_iTimeout);
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to write to file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 850);
            else
                Oslib.LogDebug(szE2, __FILE__, 854);
            return false;
            }

        return true;
        } // func: WriteBytes


    //====================================================================================================
    /// <summary>
    ///  Writes text lines to the file. A new line character is written after each string.
    /// </summary>
    /// <param name="a_szFilename">target filename</param>
    /// <param name="a_aszLines">text lines to write</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>return false on error</returns>
    public static bool WriteLines(string a_szFilename,                  // arg: filename to write to
                                  string[] a_aszLines,                  // arg: list of lines to write
                                  bool a_blLogAsError = true,           // arg: log error as eror instead of debug
                                  bool a_blWait = false,                // arg: true=wait for file system changes
                                  int a_iTimeout = 500                  // arg: wait timeout
                                  )          
        {
        try
            {
            Oslib.LogDebug("writing to: " + a_szFilename, 
                           __FILE__,
                           880);

            System.IO.File.WriteAllLines(a_szFilename, a_aszLines);

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait(a_szFilename, true, a_blLogAsError, a_iTimeout);
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to write to file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 897);
            else
                Oslib.LogDebug(szE2, __FILE__, 901);
            return false;
            }

        return true;
        } // func: WriteLines

    //====================================================================================================
    /// <summary>
    /// Appends the text to the file
    /// </summary>
    /// <param name="a_szFilename">target filename</param>
    /// <param name="a_szText">text to write to the file</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>return false on error</returns>
    public static bool WriteAppend(string a_szFilename,                 // arg: filename to append to
                                   string a_szText,                     // arg: text to write
                                   bool a_blLogAsError = true,          // arg: log error as eror instead of debug
                                   bool a_blWait = false,               // arg: true=wait for file system changes
                                   int a_iTimeout = 500                 // arg: wait timeout
                                   )                                    
        {
        try
            {
            Oslib.LogDebug("appending to: " + a_szFilename, 
                           __FILE__,
                           927);

            // AppendAllText creates the file when it does not exist.
            System.IO.File.AppendAllText(a_szFilename, a_szText);

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait(a_szFilename, true, a_blLogAsError, a_iTimeout);
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to append to file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 944);
            else
                Oslib.LogDebug(szE2, __FILE__, 948);
            return false;
            }

        return true;
        } // func: WriteAppend



    //====================================================================================================
    /// <summary>
    /// Appends text lines to the file. A new line character is written after each string.
    /// </summary>
    /// <param name="a_szFilename">target filename</param>
    /// <param name="a_aszLines">text lines to write</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_blWait">wait for file to be available</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>return false on error</returns>
    public static bool WriteLinesAppend(string a_szFilename,            // arg: filename to write to
                                        string[] a_aszLines,            // arg: list of lines to write
                                        bool a_blLogAsError = true,     // arg: log error as eror instead of debug
                                        bool a_blWait = false,          // arg: true=wait for file system changes
                                        int a_iTimeout = 500            // arg: wait timeout
                                        )          
        {
        try
            {
            Oslib.LogDebug("appending to: " + a_szFilename, 
                           __FILE__,
                           974);

            System.IO.File.AppendAllLines(a_szFilename,a_aszLines);

            // wait for the file to become available if so configured
            if (a_blWait)
                return Wait( a_szFilename, true, a_blLogAsError, a_iTimeout );
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE2 = "unable to append to file: " + a_szFilename + System.Environment.NewLine + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE2, __FILE__, 991);
            else
                Oslib.LogDebug(szE2, __FILE__, 995);
            return false;
            }

        return true;
        } // func: WriteLinesAppend


    //====================================================================================================
    /// <summary>
    /// Makes the path absolute
    /// </summary>
    /// <param name="a_szFile">path to absolute</param>
    /// <param name="a_blLogAsError">log as error if detected</param>
    /// <returns>absolute path or input on error</returns>
    public static string PathAbsolute(string a_szFile,                              // arg: file to absolute
                                      bool a_blLogAsError = true)                   // arg: log as error if detected
        {
        try
            {
            // GetFullPath resolves relative parts against the current directory, and the result is
            // then normalized to this class's separator rules.
            return PathNormalize(System.IO.Path.GetFullPath(a_szFile));
            }

        catch(System.Exception povE1)
            {
            // log this error
            string szE1 = "unable to absolute path '" + a_szFile + "' exception: " + povE1.Message;

            if (a_blLogAsError)
                Oslib.LogError(szE1, __FILE__, 1018);
            else
                Oslib.LogDebug(szE1, __FILE__, 1022);

            // return the same value, as this is better then nothing
            return a_szFile;
            }
        }


    //====================================================================================================
    /// <summary>
    /// Appends the path component to the base path
    /// </summary>
    /// <param name="a_szPath">base path</param>
    /// <param name="a_szAppend">component to append</param>
    /// <param name="a_szAppend2">2nd component to append</param>
    /// <returns>path</returns>
    public static string PathAppend(string a_szPath,                // arg: base path
                                    string a_szAppend,              // arg: component to append
                                    string? a_szAppend2 = null      // arg: 2.nd component to append
                                    )
        {
        // The parts are joined with a separator and then normalized, so doubled or mixed
        // separators at the join collapse. Example: "c:\a\" plus "b" gives "c:\a\b".
        string szPath = a_szPath + System.IO.Path.DirectorySeparatorChar + a_szAppend;
        // A null or empty second part is skipped, so no trailing separator is added for it.
        if (!string.IsNullOrEmpty(a_szAppend2))
            szPath += System.IO.Path.DirectorySeparatorChar + a_szAppend2;
        return PathNormalize(szPath);
        } // func: PathAppend


    //====================================================================================================
    /// <summary>
    /// Adds the the system dependend DLL extension to the fiven file
    /// </summary>
    /// <param name="a_szFilename">filename, can be with or without extension, no empty filename</param>
    /// <returns>filename with drvlet extension</returns>
    public static string PathAddDll(string a_szFilename)       // arg: filename, no empty filename
        {
        // sanity check
        if (string.IsNullOrEmpty(a_szFilename))
            a_szFilename = "";

        // are we on windows? then convert / to \
        if (Oslib.OsIsWindows())
            {
            // simple check if it has the extension already
            if (a_szFilename.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                return a_szFilename;

            // On Windows forward slashes are turned into backslashes, but only when the extension
            // is added; a name that already ends in .dll is returned unchanged.
            return (a_szFilename + ".dll").Replace("/", @"\");
            }

        // simple check if it has the extension already
        if (a_szFilename.EndsWith(".so", StringComparison.OrdinalIgnoreCase))
            return a_szFilename;

        // nope..., here we convert \ to /
        return (a_szFilename + ".so").Replace(@"\", "/");
        } // func: PathAddDll


    //====================================================================================================
    /// <summary>
    /// Adds the the system dependend EXE extension to the fiven file
    /// </summary>
    /// <param name="a_szFilename">filename, can be with or without extension, no empty filename</param>
    /// <returns>filename with drvlet extension</returns>
    public static string PathAddExe(string a_szFilename)       // arg: filename, no empty filename
        {
        // sanity check
        if (string.IsNullOrEmpty(a_szFilename))
            a_szFilename = "";

        // are we on windows? then convert / to \
        if (Oslib.OsIsWindows())
            {
            // simple check if it has the extension already
            if (a_szFilename.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                return a_szFilename;

            // As with DLLs, the slash conversion only happens when .exe is appended.
            return (a_szFilename + ".exe").Replace("/", @"\");
            }

        // nope..., here we do nothing, linux tools have no extension! Otherwise we need to convert \ to /
        return a_szFilename;
        } // func: PathAddExe


    //====================================================================================================
    /// <summary>
    /// Get the path without the file name
    /// </summary>
    /// <param name="a_szPath">full path and name</param>
    /// <param name="a_blKeepTrailing">keep the trailing path split character</param>
    /// <returns>path minus the file name</returns>
    public static string PathBase(string a_szPath,                      // arg: 
                                  bool a_blKeepTrailing = true          // arg: keep the trailing path split character
                                  )
        {
        // first normalize
        string szPath = PathNormalize(a_szPath);

        // find out where the path split is
        int iPos = szPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
        // When there is no separator the base is the current directory, so a bare file name
        // yields ".\" rather than itself; an empty path stays empty.
        if (iPos >= 0)
            szPath = szPath.Remove(iPos + 1);
        else if (szPath.Length > 0)
            szPath = "." + System.IO.Path.DirectorySeparatorChar;

        // Removing after the last separator keeps that separator; it is trimmed only when the
        // caller does not want the trailing path split character.
        if (!a_blKeepTrailing)
            return PathRemoveTrailingSlash(szPath);

        return szPath;
        } // func: Base


    //====================================================================================================
    /// <summary>
    /// Get the extension from the file
    /// </summary>
    /// <param name="a_szPath">full path</param>
    /// <returns>path extension</returns>
    public static string PathGetExtension(string a_szPath)     // arg:
        {
        try
            {
            return System.IO.Path.GetExtension(a_szPath);
            }

        catch (System.Exception povE1)
            {
            Oslib.LogError("get extension failed: " + povE1.Message, 
                           __FILE__,
                           1158);
            // On failure the input is returned, not an empty extension, so callers get the whole
            // path back.
            return a_szPath;
            }
        } // func: PathGetExtension


    //====================================================================================================
    /// <summary>
    /// Remove any doubles path split characters
    /// </summary>
    /// <param name="a_szPath">path to normalize</param>
    /// <returns>normalized path or empty string on sanity check failed</returns>
    /// <remarks>
    /// for Windows: converts any \ and / into \ and removes trailing \ (back slashes), so we end up with with \ path split characters and removal of multiple path split characters<para />
    /// <br/> for Linux: converts any \ and / into / and removes trailing / (forward slashes) so we end up with with / path split characters and removal of multiple path split characters
    /// </remarks>
    public static string PathNormalize(string a_szPath)                // arg: path to normalize
        {
        // sanity check
        if (string.IsNullOrEmpty(a_szPath))
            return "";

        // copy and initial state
        char[] pszTmp = a_szPath!.ToCharArray();
        // Source and destination indexes share one array; the output is built in place in front of
        // the read position.
        int iSrc = 0;
        int iDst = 0;

        // see if we have a \\ in the beginning
        if ((pszTmp.Length >= 2) && (pszTmp[0] == '\\') && (pszTmp[1] == '\\'))
            {
            // special case: \\ is invalid
            if (pszTmp.Length == 2)
                return "";

            // Source and destination both start after the prefix, so the prefix characters stay in
            // place and are never collapsed.
            iSrc = 2;
            iDst = 2;
            }

        // loop through all
        while (iSrc < a_szPath.Length)
            {
            // check if we hit a path split
            if ((pszTmp[iSrc] is '/') || (pszTmp[iSrc] is '\\'))
                {
                // copy the path split character
                pszTmp[iDst++] = System.IO.Path.DirectorySeparatorChar;

                // we skip all the path split characters now
                while ((iSrc < pszTmp.Length) && ((pszTmp[iSrc] is '/') || pszTmp[iSrc] is '\\'))
                    iSrc++;
                // The inner loop has already moved iSrc past the whole run of separators, so
                // continue avoids copying the next separator again. Example: "a//\b" becomes
                // "a\b".
                continue;
                }

            // dummy copy
            pszTmp[iDst++] = pszTmp[iSrc++];
            }

        // return result
        return new string(pszTmp, 0, iDst);
        } // func: PathNormalize


    //====================================================================================================
    /// <summary>
    /// Removes a trailing slash if it is set
    /// </summary>
    /// <param name="a_szPath">path to edit</param>
    /// <param name="a_blNormalizePath">use path normalize to ensure it is a valid path</param>
    /// <returns>corret path</returns>
    public static string PathRemoveTrailingSlash(string a_szPath,      // arg: path to edit
                                                 bool a_blNormalizePath = false // arg: use path normalize to ensure it is a valid path
                                                 )
        {
        // local with path normalized
        string szPath;
        if (a_blNormalizePath)
            szPath = PathNormalize(a_szPath);
        else
            szPath = a_szPath;

        // see if we have a trailing path split character
        if ((szPath.Length > 0) && (szPath[szPath.Length - 1] == System.IO.Path.DirectorySeparatorChar))
            {
            string szString = szPath;
            // Only one trailing separator is removed; after normalizing there can be no more than
            // one.
            return szString[..^1];
            }

        return szPath;
        } // func: PathRemoveTrailingSlash



    /// <summary>
    /// Makes sure the path has the valid path splits
    /// </summary>
    /// <param name="a_szPath">path to split</param>
    /// <returns>normalized path</returns>
    public static string PathSet(string a_szPath)                      // arg: path to split
        {
        // normalize the path
        return PathNormalize(a_szPath);
        } // func: PathSet



    /// <summary>
    /// Gets the file name part from the path, removes all preceeding path components
    /// </summary>
    /// <param name="a_szPath">path</param>
    /// <param name="a_blKeepTrailing">keep the trailing path split character</param>
    /// <returns>only the file name</returns>
    public static string PathSplit(string a_szPath,                     // arg: file path
                                   bool a_blKeepTrailing = true         // arg: keep the trailing path split character
                                   )
        {
        // first normalize
        string szPath = PathNormalize(a_szPath);

        // split needed?
        string[] aszPath = szPath.Split(System.IO.Path.DirectorySeparatorChar);
        // get the last element of the array and return it
        szPath = aszPath[^1];

        // The last split element is what follows the final separator, so a path that ends in a
        // separator gives an empty name.
        if (!a_blKeepTrailing)
            return PathRemoveTrailingSlash(szPath, true);

        return szPath;
        } // func: PathSplit



    /// <summary>
    /// Replaces the placeholders of a value: environment variables written %NAME%
    /// </summary>
    /// <param name="a_szValue">value with placeholders</param>
    /// <returns>the value with the placeholders replaced</returns>
    public static string ReplacePlaceholder(string a_szValue)   // arg: value
        {
        return System.Environment.ExpandEnvironmentVariables(a_szValue ?? "");
        } // func: ReplacePlaceholder



    /// <summary>
    /// Removes the extension from the path and file name
    /// </summary>
    /// <param name="a_szPath">path to strip</param>
    /// <returns>stripped path</returns>
    public static string PathStripExtension(string a_szPath)   // arg:
        {
        try
            {
            // get the extension length
            int iLen = System.IO.Path.GetExtension(a_szPath).Length;

            // see if the index was found
            if (iLen > 0)
                return a_szPath[..^iLen];

            return a_szPath;
            }

        catch (System.Exception povE1)
            {
            Oslib.LogError("strip extension failed: " + povE1.Message, 
                           __FILE__,
                           1321);
            return a_szPath;
            }
        } // func: PathStripExtension



    //====================================================================================================
    /// <summary>
    /// Wait for the file to either exist or go away
    /// </summary>
    /// <param name="a_szFilename">source filename</param>
    /// <param name="a_blExist">wait for existance or for non existance</param>
    /// <param name="a_blLogAsError">log detected error as a real error or as a debug event</param>
    /// <param name="a_iTimeout">timeout in milliseconds</param>
    /// <returns>returns true on success, otherwise false</returns>
    public static bool Wait(string a_szFilename,                        // arg: source filename
                            bool a_blExist,                             // arg: true=check for existance
                            bool a_blLogAsError = true,                 // arg: log error as eror instead of debug
                            int a_iTimeout = 500                        // arg: wait timeout
                            )
        {
        // fast exit
        if (Exists(a_szFilename) == a_blExist)
            return true;

        // calculate how long we need to wait, we wait in sections of 100, so we do the math for it
        int iLoops = a_iTimeout / 100;
        // see if we have a mod, if so we add one extra wait..
        if (a_iTimeout % 100 != 0)
            iLoops++;

        // wait for the file to appear: we wait in chunks of 0.1 seconds for file existance
        for (int iLoop=0; iLoop < iLoops; iLoop++)
            {
            // wait
            System.Threading.Thread.Sleep(100);

            // verify
            if (Exists(a_szFilename) == a_blExist)
                return true;
            }

        // log file error
        string szE1 = (a_blExist ? "file did not show up: " : "file never went away") + a_szFilename;
        // Reached only after the last poll still disagrees with the wanted state; the caller sees
        // false and the message says which direction failed.
        if (a_blLogAsError)
            Oslib.LogError(szE1, __FILE__, 1376);
        else
            Oslib.LogDebug(szE1, __FILE__, 1380);

        return false;
        } // func: Wait


    //====================================================================================================
    /// <summary>
    /// File monitor
    /// </summary>
    public class Monitor : System.IDisposable
        {
        // source file reported to the log
        private const string __FILE__ = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibFile.Monitor.cs";

        // variables
        private DelegateMonitor? m_delegatemonitor = null;
        private System.IO.FileSystemWatcher? m_filewatcher = null;
        private readonly object m_objLock = new object();

        /// <summary>
        /// Definition of event that will trigger the delegate callback
        /// </summary>
        public enum EventType
            {
            /// <summary>
            /// Initial setup event
            /// </summary>
            Init,

            /// <summary>
            /// File has changed
            /// </summary>
            Changed,

            /// <summary>
            /// File has been created
            /// </summary>
            Created,

            /// <summary>
            /// File has been deleted
            /// </summary>
            Deleted,

            /// <summary>
            /// File has been renamed
            /// </summary>
            Renamed
            } // EventType


        /// <summary>
        /// Delegate to call when we detecte a filesystem event
        /// </summary>
        /// <param name="a_eventtype">flag indicating event</param>
        /// <param name="a_szFile">file for which the event happened</param>
        public delegate void DelegateMonitor(EventType a_eventtype, string a_szFile);


        //===============================================================================
        /// <summary>
        /// Constructor
        /// </summary>
        public Monitor()
            {
            }

        //===============================================================================
        /// <summary>
        /// Finalizer
        /// </summary>
        ~Monitor()
                {
                // The finalizer also goes through Stop, so the watcher is released even when
                // Dispose was never called.
                Dispose(false);
                }

        /// <summary>
        /// Dispose the class
        /// </summary>
        public void Dispose()
            {
            Dispose(true);
            // Dispose has already stopped the watcher, so the finalizer would have nothing to do.
            GC.SuppressFinalize(this);
            }


        //===============================================================================
        /// <summary>
        /// Start the monitor
        /// </summary>
        /// <param name="a_delegatemonitor">callback to call on detected filesystem events.</param>
        /// <param name="a_szFile">file to monitor</param>
        /// <param name="a_blSendInit">send an inital event, if the file exists</param>
        /// <returns>return success or failure</returns>
        public bool Start(DelegateMonitor a_delegatemonitor,
                          string a_szFile,
                          bool a_blSendInit = false)
            {
            // sanity check
            if ((a_delegatemonitor is null) || (string.IsNullOrEmpty(a_szFile)))
                {
                Oslib.LogError("Invalid arg",
                               __FILE__,
                               100);
                return false;
                }

            // did we already start?
            if (m_filewatcher is not null)
                {
                Oslib.LogError("Unable to start: already started",
                               __FILE__,
                               107);
                return false;
                }

            // bail out on all failures
            try
                {
                // get the path from the filename to monitor, requirement for .net since it monitors directories, not files
                string szPath = PathBase(a_szFile);

                // sanity check: see if the path exist, if not, create it
                if (!OslibDirectory.Create(szPath,
                                           true,
                                           true,
                                           false,
                                           500))
                    {
                    Oslib.LogError("Unable to create the directory: " + szPath,
                                   __FILE__,
                                   117);
                    return false;
                    }

                // remember the callback delegate
                m_delegatemonitor = a_delegatemonitor;

                // create the file watcher
                m_filewatcher = new System.IO.FileSystemWatcher()
                    {
                    Path = szPath,
                    NotifyFilter = System.IO.NotifyFilters.FileName |
                                   System.IO.NotifyFilters.LastWrite,
                    Filter = System.IO.Path.GetFileName(a_szFile)
                    };

                // register event handlers
                m_filewatcher.Changed += new System.IO.FileSystemEventHandler(Filewatcher_Changed);
                m_filewatcher.Created += new System.IO.FileSystemEventHandler(Filewatcher_Created);
                m_filewatcher.Deleted += new System.IO.FileSystemEventHandler(Filewatcher_Deleted);
                m_filewatcher.Renamed += new System.IO.RenamedEventHandler(Filewatcher_Renamed);

                // enable events
                m_filewatcher.EnableRaisingEvents = true;

                // send an initial event if anted
                if (a_blSendInit && System.IO.File.Exists(a_szFile))
                    HandleEvent(EventType.Init, a_szFile);
                }

            catch (System.Exception povE1)
                {
                Oslib.LogError("Unable start monitor: " + povE1.Message,
                               __FILE__,
                               145);
                return false;
                }

            return true;
            } //func: Start

        //===============================================================================
        /// <summary>
        /// Stop the monitor
        /// </summary>
        public void Stop()
            {
            // Stop takes the same lock as HandleEvent, so it waits for a running callback to
            // finish before the watcher is disposed.
            lock (m_objLock)
                {
                if (m_filewatcher is not null)
                    {
                    // disable events
                    m_filewatcher.EnableRaisingEvents = false;

                    // remove the event handler
                    m_filewatcher.Changed -= new System.IO.FileSystemEventHandler(Filewatcher_Changed);
                    m_filewatcher.Created -= new System.IO.FileSystemEventHandler(Filewatcher_Created);
                    m_filewatcher.Deleted -= new System.IO.FileSystemEventHandler(Filewatcher_Deleted);
                    m_filewatcher.Renamed -= new System.IO.RenamedEventHandler(Filewatcher_Renamed);

                    // dispose and kill
                    m_filewatcher.Dispose();
                    m_filewatcher = null;
                    }
                }
            }


        //===============================================================================
        /// <summary>
        /// Dispose the monitor
        /// </summary>
        /// <param name="a_blDisposing">dispose flag</param>
        protected virtual void Dispose(bool a_blDisposing)
            {
            Stop();
            }


        //===============================================================================
        /// <summary>
        /// on file change event
        /// </summary>
        /// <param name="a_objSender">event sender i/f</param>
        /// <param name="a_filesystemeventargs">event arguments</param>
        private void Filewatcher_Changed(object a_objSender, System.IO.FileSystemEventArgs a_filesystemeventargs)
            {
            HandleEvent(EventType.Changed, a_filesystemeventargs.FullPath);
            } // func: Filewatcher_Changed


        //===============================================================================
        /// <summary>
        /// on file create event
        /// </summary>
        /// <param name="a_objSender">event sender i/f</param>
        /// <param name="a_filesystemeventargs">event arguments</param>
        private void Filewatcher_Created(object a_objSender, System.IO.FileSystemEventArgs a_filesystemeventargs)
            {
            HandleEvent(EventType.Created, a_filesystemeventargs.FullPath);
            } // func: Filewatcher_Created


        //===============================================================================
        /// <summary>
        /// on file delete event
        /// </summary>
        /// <param name="a_objSender">event sender i/f</param>
        /// <param name="a_filesystemeventargs">event arguments</param>
        private void Filewatcher_Deleted(object a_objSender, System.IO.FileSystemEventArgs a_filesystemeventargs)
            {
            HandleEvent(EventType.Deleted, a_filesystemeventargs.FullPath);
            } // func: Filewatcher_Deleted


        //===============================================================================
        /// <summary>
        /// on file rename event
        /// </summary>
        /// <param name="a_objSender">event sender i/f</param>
        /// <param name="a_renamedeventargs">event arguments</param>
        private void Filewatcher_Renamed(object a_objSender, System.IO.RenamedEventArgs a_renamedeventargs)
            {
            // Only the new full path is passed on, so the callback does not learn the old name of
            // a renamed file.
            HandleEvent(EventType.Renamed, a_renamedeventargs.FullPath);
            } // func: Filewatcher_Renamed


        //===============================================================================
        /// <summary>
        /// Handle input event
        /// </summary>
        /// <param name="a_monitoreventtype">type of event</param>
        /// <param name="a_szFile">file with event</param>
        private void HandleEvent(EventType a_monitoreventtype,
                                 string a_szFile)
            {
            Oslib.LogDebug("monitored file changed detected: " + a_monitoreventtype.ToString() + " <" + a_szFile + ">", 
                           __FILE__,
                           246);

            // Watcher events arrive on pool threads; the lock keeps callbacks from running at the
            // same time as each other or as Stop.
            lock (m_objLock)
                m_delegatemonitor?.Invoke(a_monitoreventtype, a_szFile);
            } // func: HandleEvent
        } // class: monitor
    } // class: OslibFile
