/*
 * Runs as a Windows service whose worker thread repeatedly scans a queue folder, looks up each
 * queued file's delivery rule in an XML rules document, and then either copies the file to a local
 * directory or encrypts it and uploads it by SFTP. OnStart launches DoWork on its own thread, and
 * OnStop signals the shared AutoResetEvent and joins that thread, so a stop only takes effect
 * between polling cycles. Each queued file passes through a fixed sequence: lock and filename
 * checks, rule lookup, optional deletion of the original output, optional plug-in preprocessing
 * into PROCESSING, then either a local copy or compression, hybrid AES/RSA encryption, a move to
 * OUTGOING and an upload. PROCESSING is emptied after each file, and a queued file is deleted only
 * after a successful copy or upload, so failed files are retried on the next cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using PririVio.A2RelayService;
using Evmeria.Orpheus.Service.Logging;
using Rebex.Net;
using System.Xml.Linq;

namespace PririVio
{
    
    /// <summary>
    /// Instance state is limited to the stop event, the worker thread and the designer container;
    /// every per-file value is a local of DoWork, so one file's rule settings, flags and sizes are
    /// rebuilt from scratch for the next file.
    /// </summary>
    public class SFTPSendService : ServiceBase
    {
        /// <summary>
        /// Starts unsignaled. OnStop sets it, and the do-while at the bottom of DoWork waits on it.
        /// Set both cuts the sleep short and makes WaitOne return true, which exits the loop; an
        /// AutoResetEvent returns to unsignaled once a wait consumes the signal.
        /// </summary>
        AutoResetEvent _StopRequest = new AutoResetEvent(false);
        /// <summary>
        /// Created fresh in every OnStart and joined in OnStop, so OnStop relies on OnStart having
        /// run first.
        /// </summary>
        Thread _Worker;
        /// <summary>
        /// Only touched by Dispose. InitializeComponent never assigns it, so it stays null and the
        /// Dispose guard skips it.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Entry into class
        /// </summary>
        public SFTPSendService()
        {
            // Sets ServiceName, the name under which the service control manager knows this
            // service; no polling starts until OnStart.
            InitializeComponent();
        }

        /// <summary>
        /// Called when the service is started
        /// </summary>
        /// <param name="args">Optional arguments</param>
        protected override void OnStart(string[] args)
        {
            // Start a new worker thread
            _Worker = new Thread(new ParameterizedThreadStart(this.DoWork));
            // Start with no argument passes null as DoWork's arg, which DoWork never reads.
            // OnStart returns at once, so the service control manager sees the start complete
            // while the thread keeps polling.
            _Worker.Start();
        }

        /// <summary>
        /// Called when the service is stopped
        /// </summary>
        protected override void OnStop()
        {
            // Signal the worker thread to stop and wait for it
            _StopRequest.Set();
            // Join blocks until DoWork leaves its loop. A file in the middle of compression,
            // encryption or upload finishes first, so a stop can take as long as the rest of the
            // current pass.
            _Worker.Join();
        }

        /// <summary>
        /// Performs the necessary read, execute, and send functions of the service automatically at regular intervals.
        /// </summary>
        /// <param name="arg"></param>
        private void DoWork(object arg)
        {
            // Load settings
            string appDataFolder = @"C:\PririVio\SFTPSendService";
            // appDataFolder is the fixed root for the PROCESSING, OUTGOING and FAILED subfolders;
            // it is not read from configuration and is created before any setting is read.
            if (!Directory.Exists(appDataFolder))
            {
                Directory.CreateDirectory(appDataFolder);
            }

            // Everything below runs inside one catch-all. An exception not handled by an inner
            // try, such as a missing appSettings key (AppSettings returns null, so .ToUpper() or
            // .Length throws) or an unparsable sleep-time, is logged once and DoWork returns,
            // leaving no polling thread.
            try
            {
                LogWriter.Log("Evmeria SFTP Send Service Started!", ToString(), EventLogEntryType.Information);
                LogWriter.Log("Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), ToString(), EventLogEntryType.Information);
                LogWriter.Log("Reading configuration values...", ToString(), EventLogEntryType.Information);
                string sleepTime = ConfigurationManager.AppSettings["sleep-time"];
                // sleep-time is in milliseconds. This conversion only feeds the log message and
                // uses integer division: 300000 gives 300000 / 1000 / 60 = 5, while 90000 logs 1.
                // The raw value is parsed again for every WaitOne call at the bottom of the loop.
                int sleepTimeMinutes = (Int32.Parse(sleepTime)) / 1000 / 60;
                LogWriter.Log("Sleep Time: " + sleepTimeMinutes + " minutes", ToString(), EventLogEntryType.Information);
                // Upper-cased so that a value equal to YES in any letter case enables compression;
                // any other value, including NO or an empty string, skips it.
                string compress = ConfigurationManager.AppSettings["compress-before-send"].ToUpper();
                LogWriter.Log("Using Compression: " + compress, ToString(), EventLogEntryType.Information);
                string reportEventsXMLPath = ConfigurationManager.AppSettings["report-events-xml-path"];
                // An empty setting selects a built-in default path. The public key and queue
                // settings below follow the same pattern.
                if (reportEventsXMLPath.Length == 0)
                {
                    LogWriter.Log("The report-events-xml-path setting is blank, using default...", ToString(), EventLogEntryType.Warning);
                    reportEventsXMLPath = @"C:\EvmeriaShared\Selvoto\AdHocFiles\reportEvents.xml";
                }
                LogWriter.Log("Path to Report Events XML is: " + reportEventsXMLPath, ToString(), EventLogEntryType.Information);
                string publicKeyPath = ConfigurationManager.AppSettings["public-key-path"];
                if (publicKeyPath.Length == 0)
                {
                    LogWriter.Log("Warning: public-key-path setting is blank, using default...", ToString(), EventLogEntryType.Information);
                    publicKeyPath = @"C:\Program Files\Selvoto\A2\Client\Keys";
                    // When the Program Files (x86) variant exists it overrides the first default,
                    // so keys installed there are found without any configuration.
                    if (Directory.Exists(@"C:\Program Files (x86)\Selvoto\A2\Client\Keys")) publicKeyPath = @"C:\Program Files (x86)\Selvoto\A2\Client\Keys";
                }
                LogWriter.Log("Path to Public Key directory is: " + publicKeyPath, ToString(), EventLogEntryType.Information);
                string encryptionQueuePath = ConfigurationManager.AppSettings["encryption-queue-path"];
                if (encryptionQueuePath.Length == 0)
                {
                    LogWriter.Log("The encryption-queue-path setting is blank, using default...", ToString(), EventLogEntryType.Warning);
                    encryptionQueuePath = @"C:\PririVio\SFTPPreprocessor\ENCRYPTION_QUEUE";
                }
                LogWriter.Log("Path to Encryption Queue is: " + encryptionQueuePath, ToString(), EventLogEntryType.Information);
                // Compared with YES later to decide whether each local copy or successful upload
                // is also reported through DownloadLog.
                string a2RelayLogEnabled = ConfigurationManager.AppSettings["a2-relay-log-enabled"].ToUpper();
                LogWriter.Log("A2 Relay Log Enabled: " + a2RelayLogEnabled, ToString(), EventLogEntryType.Information);

                // Setup folders
                if (!Directory.Exists(encryptionQueuePath))
                {
                    // The queue, PROCESSING and OUTGOING folders must exist before the loop.
                    // Otherwise GetFiles on the queue, and the copies and moves into the other two
                    // folders, would throw.
                    Directory.CreateDirectory(encryptionQueuePath);
                }
                if (!Directory.Exists(appDataFolder + @"\PROCESSING"))
                {
                    Directory.CreateDirectory(appDataFolder + @"\PROCESSING");
                }
                if (!Directory.Exists(appDataFolder + @"\OUTGOING"))
                {
                    Directory.CreateDirectory(appDataFolder + @"\OUTGOING");
                }

                // Clean SFTPPreprocessor TEMP folder
                LogWriter.Log("Clean-up SFTPPreprocessor TEMP folder if it exists...", ToString(), EventLogEntryType.Information);
                // Only files directly in that folder are deleted; subfolders stay. A failed
                // delete, for example on a file still open elsewhere, throws into the outer catch
                // and ends the worker before polling begins.
                if (Directory.Exists(@"C:\PririVio\SFTPPreprocessor\TEMP"))
                {
                    string[] tempFiles = Directory.GetFiles(@"C:\PririVio\SFTPPreprocessor\TEMP");
                    foreach (string tempFile in tempFiles)
                    {
                        File.Delete(tempFile);
                    }
                }
                LogWriter.Log("Clean-up complete.", ToString(), EventLogEntryType.Information);

                // Run worker thread
                LogWriter.Log("Calling worker thread...", ToString(), EventLogEntryType.Information);
                // Each pass works on a snapshot of the queue. Files that arrive during the pass
                // wait for the next cycle, and files left in place after any failure are picked up
                // again.
                do
                {
                    // Only files directly in the queue folder are listed, so files in subfolders
                    // are never sent.
                    string[] encryptionFiles = Directory.GetFiles(encryptionQueuePath);
                    LogWriter.Log("There are " + encryptionFiles.Length + " file(s) to send.", ToString(), EventLogEntryType.Information);
                    foreach (string encryptionFile in encryptionFiles)
                    {
                        // Setup default variables
                        bool accessAllowed = false;
                        bool filenameCheck = false;
                        string reportGuid = "";
                        // Size of the queued file. It is the reported size unless special
                        // processing was attempted, in which case the size of the plug-in's output
                        // replaces it.
                        long filesize = (new FileInfo(encryptionFile)).Length;
                        long postprocessFilesize = 0;

                        // Per-file defaults. transmissionMethod and copyFile switch to local copy
                        // when the rule's target contains a backslash. compressUsed and
                        // compressExtension change only after a successful compression, and
                        // compressUsed is written into the encrypted header.
                        string transmissionMethod = "SFTP";
                        bool copyFile = false;
                        string compressUsed = "NO";
                        string compressExtension = "";
                        // Set only after PutFile and Disconnect both return, so any SFTP exception
                        // leaves it false and the queued file is kept for retry.
                        bool transferSucceeded = false;
                        bool specialProcessingOK = false;
                        // Holds the exception text from special processing so it can be written to
                        // the FAILED .ERR file later.
                        string specialProcessingError = "";

                        // Skip in-use files
                        try
                        {
                            LogWriter.Log("-------------------------------------FILE START----------------------------------------", ToString(), EventLogEntryType.Information);
                            LogWriter.Log("Checking if file is in use: " + Path.GetFileName(encryptionFile), ToString(), EventLogEntryType.Information);
                            // Opening with FileShare.None fails while any other process holds the
                            // file open, which is how an in-use file is detected; the handle is
                            // closed straight away.
                            FileStream fs = File.Open(encryptionFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                            fs.Close();
                            LogWriter.Log("File is not locked: " + Path.GetFileName(encryptionFile), ToString(), EventLogEntryType.Information);
                            accessAllowed = true;
                        }
                        catch (System.Exception)
                        {
                            LogWriter.Log("File is locked: " + Path.GetFileName(encryptionFile) + ". Processing cannot continue.", ToString(), EventLogEntryType.Warning);
                            LogWriter.Log("-------------------------------------FILE COMPLETE-------------------------------------", ToString(), EventLogEntryType.Information);
                        }

                        // Runs even when the lock check failed. Both flags are tested together
                        // below, so a file is processed only when both checks pass; otherwise it
                        // stays in the queue for the next cycle.
                        try
                        {
                            // Skip files where the filename isn't right as no ReportGuid can be established
                            reportGuid = Path.GetFileName(encryptionFile).Substring(0, 36);
                            filenameCheck = true;
                        }
                        catch (System.Exception)
                        {
                            LogWriter.Log("Filename is not in the correct format: " + Path.GetFileName(encryptionFile) + ". Processing cannot continue.", ToString(), EventLogEntryType.Warning);
                            LogWriter.Log("-------------------------------------FILE COMPLETE-------------------------------------", ToString(), EventLogEntryType.Information);
                        }

                        if (accessAllowed)
                        {
                            if (filenameCheck)
                            {
                                // Get parameters from Report Events XML
                                LogWriter.Log("Checking for Practice Code in filename (multiple host system check)...", ToString(), EventLogEntryType.Information);
                                string praccodefilename = "";
                                // Padding to 80 keeps Substring(74, 6) from throwing on short
                                // names. For example, an 80-character name whose characters 74–79
                                // are AB1234 yields AB1234, while a 60-character name yields six
                                // underscores.
                                string praccodepart = Path.GetFileName(encryptionFile).PadRight(80, '_').Substring(74, 6); // 74 is the start position for max length practice code (15 chars); a shorter name is padded and reads as single host
                                string sqlsuitefilename = "";
                                double numTest;
                                // Only the last four of the six characters (positions 76–79 of the
                                // name) are tested as a number. AB1234 gives 1234 and marks a
                                // multiple-host file; underscores or letters fail TryParse and
                                // leave praccodefilename empty. numTest itself is never used.
                                Boolean isItNumeric = Double.TryParse(praccodepart.Substring(2, 4), out numTest);
                                if (isItNumeric)
                                {
                                    // Multiple host system, get the practice code
                                    praccodefilename = praccodepart;
                                }

                                LogWriter.Log("Atempting to load Report Events XML for Report GUID: " + reportGuid, ToString(), EventLogEntryType.Information);
                                // The rules file is reloaded for every queued file, so edits take
                                // effect without restarting the service. A missing or malformed
                                // file throws into the outer catch.
                                XDocument reportEvents = XDocument.Load(reportEventsXMLPath);
                                XElement foundRow;
                                if (praccodefilename != "")
                                {
                                    // Multiple host system
                                    LogWriter.Log("Multiple host system found, Practice Code: " + praccodefilename, ToString(), EventLogEntryType.Information);
                                    // In multiple-host names the source filename starts at
                                    // position 81, so an 86-character name yields its last five
                                    // characters.
                                    sqlsuitefilename = Path.GetFileName(encryptionFile).Substring(81, ((Path.GetFileName(encryptionFile)).Length) - 81); // 81 is the start position for max length practice code (15) + 6 (e.g. PSMHnn) chars + 2 separator chars
                                    // A rule matches only when reportId, fileName and practiceCode
                                    // equal the values parsed from the name, provider starts with
                                    // F and permission equals 2. FirstOrDefault takes the first
                                    // such rule in document order and returns null when none
                                    // match. A rule that lacks an attribute read by one of these
                                    // filters makes .Value throw into the outer catch.
                                    foundRow = reportEvents.Root.Elements("rule").Where(e => e.Attribute("reportId").Value == reportGuid).Where(f => f.Attribute("fileName").Value == sqlsuitefilename).Where(g => g.Attribute("provider").Value.StartsWith("F")).Where(h => h.Attribute("permission").Value == "2").Where(i => i.Attribute("practiceCode").Value == praccodefilename).FirstOrDefault();
                                }
                                else
                                {
                                    // Single host system
                                    LogWriter.Log("Practice Code not found in filename - assuming single host system." + praccodefilename, ToString(), EventLogEntryType.Information);
                                    // PadRight(74) makes Substring(74) always legal. A name of 74
                                    // characters or fewer yields an empty filename, and a
                                    // 90-character name yields its last 16 characters.
                                    sqlsuitefilename = Path.GetFileName(encryptionFile).PadRight(74).Substring(74); // 74 is the start position for max length practice code (15) + 1 separator char
                                    // The same lookup as the multiple-host branch, minus the
                                    // practice code filter. The practiceCode used afterwards
                                    // therefore comes from whichever rule matches first.
                                    foundRow = reportEvents.Root.Elements("rule").Where(e => e.Attribute("reportId").Value == reportGuid).Where(f => f.Attribute("fileName").Value == sqlsuitefilename).Where(g => g.Attribute("provider").Value.StartsWith("F")).Where(h => h.Attribute("permission").Value == "2").FirstOrDefault();
                                }
                                if (foundRow != null)
                                {
                                    // Get parms from given row if found
                                    string practiceCode = foundRow.Attribute("practiceCode").Value;
                                    string project = foundRow.Attribute("project").Value;
                                    string destinationURL = foundRow.Attribute("targetURL").Value;
                                    string publicKeyFilename = "";
                                    try
                                    {
                                        // XElement.Attribute returns null when the attribute is
                                        // absent, so .Value throws NullReferenceException and the
                                        // catch keeps the empty default. The three reads below
                                        // work the same way.
                                        publicKeyFilename = foundRow.Attribute("publicKey").Value; // Exception thrown when set to empty, so set it to empty on exception
                                    }
                                    catch
                                    {
                                        // Just gobble empties
                                    }
                                    string specialHandling = "";
                                    try
                                    {
                                        specialHandling = foundRow.Attribute("specialProcessing").Value; // Exception thrown when set to empty, so set it to empty on exception
                                    }
                                    catch
                                    {
                                        // Just gobble empties
                                    }
                                    string transmissionFilename = "";
                                    try
                                    {
                                        transmissionFilename = foundRow.Attribute("friendlyFileName").Value; // Exception thrown when set to empty, so set it to empty on exception
                                    }
                                    catch
                                    {
                                        // Just gobble empties
                                    }
                                    string removeSource = "";
                                    try
                                    {
                                        // Upper-cased so that TRUE in any letter case, and nothing
                                        // else, triggers deletion of the original output file.
                                        removeSource = foundRow.Attribute("removeSource").Value.ToUpper(); // Exception thrown when set to empty, so set it to empty on exception
                                    }
                                    catch
                                    {
                                        // Just gobble empties
                                    }

                                    // Determine local copy only
                                    if (destinationURL.Contains(@"\"))
                                    {
                                        // Override transmission method to local copy only
                                        copyFile = true;
                                        transmissionMethod = "Local Copy Only";
                                    }

                                    LogWriter.Log("Practice Code: " + practiceCode, ToString(), EventLogEntryType.Information);
                                    LogWriter.Log("Project: " + project, ToString(), EventLogEntryType.Information);
                                    LogWriter.Log("Destination: " + destinationURL, ToString(), EventLogEntryType.Information);
                                    LogWriter.Log("Transmission Method: " + transmissionMethod, ToString(), EventLogEntryType.Information);
                                    LogWriter.Log("Public Key: " + publicKeyFilename, ToString(), EventLogEntryType.Information);
                                    LogWriter.Log("Special Processing: " + specialHandling, ToString(), EventLogEntryType.Information);
                                    LogWriter.Log("Transmission/Friendly Filename: " + transmissionFilename, ToString(), EventLogEntryType.Information);
                                    LogWriter.Log("Remove Original Output File Setting: " + removeSource, ToString(), EventLogEntryType.Information);
                                    // remove source file (SQLSuite output dir) if appropriate
                                    if (removeSource == "TRUE")
                                    {
                                        LogWriter.Log("Original output file has been flagged for deletion, attempting to read path...", ToString(), EventLogEntryType.Information);
                                        // The original is removed from the SQLSuiteOutputDir named
                                        // in the preprocessor's settings file, joined with
                                        // sqlsuitefilename. This runs before delivery is
                                        // attempted, so the original is gone even if the copy or
                                        // upload fails later.
                                        if(File.Exists(@"C:\PririVio\SFTPPreprocessor\SFTPPreprocessorSettings.ini"))
                                        {
                                            //Read path from file
                                            string[] allOfTheLines = System.IO.File.ReadAllLines(@"C:\PririVio\SFTPPreprocessor\SFTPPreprocessorSettings.ini");
                                            foreach (var line in allOfTheLines)
                                            {
                                                // Lines are scanned in order. Every line before the
                                                // key line logs the not-found warning, and the loop
                                                // stops with break at the first matching line
                                                // whether or not the delete succeeds.
                                                if (line.StartsWith("SQLSuiteOutputDir=")) //output dir always required/written first, so makes sense to key-on that line
                                                {
                                                    // Found the line, extract the dir
                                                    try
                                                    {
                                                        // Everything after the first = is the directory. For
                                                        // example, SQLSuiteOutputDir=D:\Out gives D:\Out,
                                                        // and the delete target becomes D:\Out\ followed by
                                                        // the filename.
                                                        int index = line.IndexOf("=") + 1;
                                                        string removalFilePath = line.Substring(index, line.Length - index);
                                                        LogWriter.Log("Attempting to delete: " + removalFilePath + @"\" + sqlsuitefilename, ToString(), EventLogEntryType.Information);
                                                        File.Delete(removalFilePath + @"\" + sqlsuitefilename);
                                                        LogWriter.Log("Original output file deleted.", ToString(), EventLogEntryType.Information);
                                                        break;
                                                    }
                                                    catch
                                                    {
                                                        // Allow to continue regardless
                                                        LogWriter.Log("Original output file could not be deleted - check the file is present and not in use.", ToString(), EventLogEntryType.Warning);
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // Didn't find the line
                                                    LogWriter.Log("Original output file could not be deleted - output path was not found.", ToString(), EventLogEntryType.Warning);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LogWriter.Log("Original output file could not be deleted - settings file was not found.", ToString(), EventLogEntryType.Warning);
                                        }
                                    }

                                    // Determine special processing
                                    if (specialHandling != "")
                                    {
                                        // File requires special processing
                                        LogWriter.Log("File requires special processing to encrypt or obfuscate embedded data. Processing file...", ToString(), EventLogEntryType.Information);
                                        try
                                        {
                                            // Load type and methods
                                            string specialProcessingDLL = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, specialHandling + ".dll");
                                            LogWriter.Log("Special Processing DLL Path: " + specialProcessingDLL, ToString(), EventLogEntryType.Information);
                                            // Assembly.LoadFile loads the DLL from its full path;
                                            // a missing or unloadable file throws into the catch
                                            // below and is handled as a failed special processing
                                            // step.
                                            Assembly assembly = Assembly.LoadFile(specialProcessingDLL);
                                            foreach (Type type in assembly.GetExportedTypes())
                                            {
                                                // Every exported type with a public ProcessFile
                                                // method is treated as a preprocessor. The as cast
                                                // yields null for a type that does not implement
                                                // IReportEventPreprocessor, and calling ProcessFile
                                                // on null then throws into the catch below. If
                                                // several types qualify, each runs in turn against
                                                // the same output path.
                                                if (type.GetMethod("ProcessFile") != null)
                                                {
                                                    // Start processing
                                                    SQLSuiteEventLib.IReportEventPreprocessor instance = assembly.CreateInstance(type.ToString()) as SQLSuiteEventLib.IReportEventPreprocessor;
                                                    // Arguments are the queued file, the output path in
                                                    // PROCESSING under the same name, and the report
                                                    // GUID taken from the filename.
                                                    instance.ProcessFile(encryptionFile, appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile), reportGuid);

                                                    // Check for successful write
                                                    if (File.Exists(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile)))
                                                    {
                                                        // Filesize
                                                        postprocessFilesize = (new FileInfo(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile))).Length;
                                                        if (postprocessFilesize > 0)
                                                        {
                                                            LogWriter.Log("Special processing completed successfully.", ToString(), EventLogEntryType.Information);
                                                            specialProcessingOK = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (System.Exception e)
                                        {
                                            // Save error for written log file below
                                            specialProcessingError = e.ToString();

                                            // Only log the error here when no temp file was returned
                                            if (!File.Exists(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile)))
                                            {
                                                LogWriter.Log(e.ToString(), ToString(), EventLogEntryType.Error);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Copy source file into processing folder ready for encryption
                                        LogWriter.Log("Copying file to PROCESSING folder: " + Path.GetFileName(encryptionFile), ToString(), EventLogEntryType.Information);
                                        // Overwrite is enabled, so a file left in PROCESSING by an
                                        // interrupted earlier run does not block the copy.
                                        File.Copy(encryptionFile, appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile), true);
                                        LogWriter.Log("Copy complete.", ToString(), EventLogEntryType.Information);
                                    }

                                    // Local copy only
                                    if (copyFile == true)
                                    {
                                        // Copy file to local directory
                                        LogWriter.Log("Copying file to local path...", ToString(), EventLogEntryType.Information);
                                        // CreateDirectory also creates any missing parent folders,
                                        // so a target path several levels deep works on first use.
                                        if (!Directory.Exists(destinationURL))
                                        {
                                            Directory.CreateDirectory(destinationURL);
                                        }
                                        // A friendly name that contains a composite format item is
                                        // filled with the current local time. For example,
                                        // report_{0:yyyyMMdd}.csv becomes report_ followed by
                                        // eight date digits and .csv. A bad format string leaves
                                        // the name unchanged, and the completion message is logged
                                        // either way.
                                        if (transmissionFilename.Contains("{0:"))
                                        {
                                            LogWriter.Log("Attempting to add date to filename based on provided date format string...", ToString(), EventLogEntryType.Information);
                                            try
                                            {
                                                transmissionFilename = String.Format(transmissionFilename, System.DateTime.Now);
                                            }
                                            catch
                                            {
                                                LogWriter.Log("Date add failed, check the format of the string.", ToString(), EventLogEntryType.Information);
                                            }
                                            LogWriter.Log("Date add complete.", ToString(), EventLogEntryType.Information);
                                        }
                                        // Without a friendly name, the file keeps the source
                                        // filename parsed from the queue name.
                                        string copyDestination = destinationURL + @"\" + transmissionFilename;
                                        if (transmissionFilename == "")
                                        {
                                            copyDestination = destinationURL + @"\" + sqlsuitefilename;
                                        }
                                        try
                                        {
                                            // Copies the PROCESSING version, so special-processing
                                            // output is what reaches the local target. The queued
                                            // file is deleted only when this copy succeeds. When
                                            // special processing left no output file, the copy
                                            // throws, the error is logged and the queued file
                                            // stays for retry.
                                            File.Copy(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile), copyDestination, true);
                                            LogWriter.Log("Copy complete.", ToString(), EventLogEntryType.Information);
                                            // Remove source file from ENCRYPTION_QUEUE
                                            LogWriter.Log("Removing source file from Encryption Queue folder: " + Path.GetFileName(encryptionFile), ToString(), EventLogEntryType.Information);
                                            File.Delete(encryptionFile);
                                            LogWriter.Log("Complete.", ToString(), EventLogEntryType.Information);
                                        }
                                        catch (System.Exception e)
                                        {
                                            LogWriter.Log(e.ToString(), ToString(), EventLogEntryType.Error);
                                        }

                                        // Log event in A2Relay database
                                        if (a2RelayLogEnabled == "YES")
                                        {
                                            // Log delivery event
                                            LogWriter.Log("Responding A2 Relay Log File Copied...", ToString(), EventLogEntryType.Information);
                                            try
                                            {
                                                // The size is read from the copied file. If the copy
                                                // failed, FileInfo.Length throws here and the catch
                                                // logs the relay failure message.
                                                long fileSize = (new FileInfo(copyDestination)).Length;
                                                DownloadLog downloadLog = new DownloadLog();
                                                downloadLog.LogDownload(@"_PririVio_Local File Copied: " + copyDestination, fileSize, practiceCode);
                                                LogWriter.Log("A2 Relay Log Complete.", ToString(), EventLogEntryType.Information);
                                            }
                                            catch
                                            {
                                                // Allow failure of communication with Evmeria A2 to be ignored
                                                LogWriter.Log("A2 Relay Log Failed - Please check the address is accessible.", ToString(), EventLogEntryType.Information);
                                            }
                                        }

                                        // Remove files from PROCESSING
                                        LogWriter.Log("Deleting source files...", ToString(), EventLogEntryType.Information);
                                        // PROCESSING is emptied after every file whatever the
                                        // outcome, so the next file starts from an empty folder.
                                        string[] processedFiles = Directory.GetFiles(appDataFolder + @"\PROCESSING");
                                        foreach (string processedFile in processedFiles)
                                        {
                                            File.Delete(processedFile);
                                        }
                                        LogWriter.Log("Source files deleted.", ToString(), EventLogEntryType.Information);

                                        LogWriter.Log("-------------------------------------FILE COMPLETE-------------------------------------", ToString(), EventLogEntryType.Information);
                                    }
                                    else
                                    {
                                        // Check for existence of correct Public Key file
                                        if (!File.Exists(publicKeyPath + @"\" + publicKeyFilename))
                                        {
                                            LogWriter.Log("Public Key file cannot be found. Processing cannot continue.", ToString(), EventLogEntryType.Warning);
                                            // Remove files from PROCESSING
                                            LogWriter.Log("Deleting source files...", ToString(), EventLogEntryType.Information);
                                            string[] processedFiles = Directory.GetFiles(appDataFolder + @"\PROCESSING");
                                            foreach (string processedFile in processedFiles)
                                            {
                                                File.Delete(processedFile);
                                            }
                                            LogWriter.Log("Source files deleted.", ToString(), EventLogEntryType.Information);
                                            LogWriter.Log("-------------------------------------FILE COMPLETE-------------------------------------", ToString(), EventLogEntryType.Information);
                                        }
                                        else
                                        {
                                            // Get postprocess filesize if not null
                                            long postprocessFilesizeFinal = filesize;
                                            String suffix = "";

                                            // Check for temp file problems
                                            if (specialHandling != "" && specialProcessingOK == false)
                                            {
                                                // Source file required special processing, but special processing failed and has returned a blank file container
                                                LogWriter.Log("Special processing is required but has failed, check for errors above. Processing of the source file cannot continue - a blank file container will be sent instead.", ToString(), EventLogEntryType.Warning);
                                                using (StreamWriter w = File.AppendText(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile)))
                                                {
                                                    w.WriteLine("Blank file container - source file required special processing to encrypt or obfuscate embedded data however the step failed. Please contact Evmeria support to resolve.");
                                                }

                                                // Set to NotFound filesize
                                                postprocessFilesizeFinal = postprocessFilesize;

                                                // Save error log file
                                                suffix = ".ERR";
                                                if (!Directory.Exists(appDataFolder + @"\FAILED"))
                                                {
                                                    Directory.CreateDirectory(appDataFolder + @"\FAILED");
                                                }
                                                using (StreamWriter w = File.AppendText(appDataFolder + @"\FAILED\" + Path.GetFileName(encryptionFile) + suffix))
                                                {
                                                    w.WriteLine(DateTime.Now + "Failed to process file, error details: " + specialProcessingError);
                                                }
                                            }
                                            if (specialProcessingOK == true)
                                            {
                                                // Source file required special processing, but special processing succeeded and has returned a temp file
                                                postprocessFilesizeFinal = postprocessFilesize;
                                            }
                                            // N0 formats the size with group separators, e.g.
                                            // 1048576 logs as 1,048,576 under an English culture.
                                            LogWriter.Log("Filesize is: " + postprocessFilesizeFinal.ToString("N0") + " bytes.", ToString(), EventLogEntryType.Information);

                                            // Compression
                                            if (compress == "YES")
                                            {
                                                // 2147483648 is 2^31, so sizes up to int.MaxValue
                                                // pass, which keeps the int offsetChunks counter
                                                // below from overflowing. Larger files are encrypted
                                                // uncompressed, and compressUsed stays NO.
                                                if (postprocessFilesizeFinal < 2147483648) // Maximum 2GB allowed by .NET libraries
                                                {
                                                    LogWriter.Log("Compressing file: " + Path.GetFileName(encryptionFile), ToString(), EventLogEntryType.Information);
                                                    // A 1 MiB read buffer. Each chunk is written to the
                                                    // GZipStream and flushed before the next read.
                                                    byte[] buffer = new byte[1048576];
                                                    using (FileStream originalFileStream = File.OpenRead(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile)))
                                                    {
                                                        using (FileStream compressedFileStream = File.Create(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile) + ".gz"))
                                                        {
                                                            using (GZipStream compressor = new GZipStream(compressedFileStream, CompressionMode.Compress))
                                                            {
                                                                int offsetChunks = 0;
                                                                // Loops until the bytes read reach the stream length
                                                                // measured at open. For example, a 2.5 MiB file
                                                                // takes three reads of 1 MiB, 1 MiB and 0.5 MiB.
                                                                while (offsetChunks < originalFileStream.Length)
                                                                {
                                                                    int readChunks = originalFileStream.Read(buffer, 0, buffer.Length);
                                                                    compressor.Write(buffer, 0, readChunks);
                                                                    compressor.Flush();
                                                                    offsetChunks += readChunks;
                                                                }
                                                                compressedFileStream.Flush();
                                                            }
                                                            compressedFileStream.Close();
                                                        }
                                                        originalFileStream.Close();
                                                    }
                                                    // Both values are set only on this path.
                                                    // compressExtension makes the encryption step read
                                                    // name.gz instead of the uncompressed file, and
                                                    // compressUsed is recorded in the header.
                                                    compressUsed = "YES";
                                                    compressExtension = ".gz";
                                                    LogWriter.Log("Compression complete.", ToString(), EventLogEntryType.Information);
                                                }
                                                else
                                                {
                                                    LogWriter.Log("Filesize too large, compression not used (2 GB limit). Going straight to encryption...", ToString(), EventLogEntryType.Warning);
                                                }
                                            }

                                            // Encryption
                                            LogWriter.Log("Encrypting file: " + Path.GetFileName(encryptionFile) + compressExtension, ToString(), EventLogEntryType.Information);
                                            // From here on, sqlsuitefilename is the name placed in
                                            // the header rather than the source name; the friendly
                                            // name replaces it when one is set.
                                            if (transmissionFilename != "")
                                            {
                                                sqlsuitefilename = transmissionFilename;
                                                LogWriter.Log("Transmission/friendly filename applied to outgoing file.", ToString(), EventLogEntryType.Information);
                                            }
                                            // Truncate to 75 chars
                                            if (sqlsuitefilename.Length > 75)
                                            {
                                                sqlsuitefilename = sqlsuitefilename.Substring(0,75) + Path.GetExtension(encryptionFile);
                                            }
                                            // The header travels inside the password itself. For
                                            // compressUsed YES, practice code AB1234 and filename
                                            // report.csv, the header is YES|AB1234|report.csv| (22
                                            // characters), so 93 random characters follow to bring
                                            // the total to 115.
                                            string header = compressUsed + "|" + practiceCode + "|" + sqlsuitefilename + suffix + "|";
                                            int remainingChars = 115 - header.Length;
                                            var chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_-";
                                            byte[] randomBytes = new byte[remainingChars];
                                            using (var rng = new RNGCryptoServiceProvider())
                                            {
                                                rng.GetBytes(randomBytes);
                                            }
                                            // The alphabet has 64 characters and 256 is a multiple
                                            // of 64, so b % 64 maps each random byte to a
                                            // character with equal probability.
                                            var secret = new string(randomBytes.Select(b => chars[b % chars.Length]).ToArray());
                                            // The outgoing file is named by a new random GUID, so
                                            // the transmitted name is unrelated to the source
                                            // name; the real name travels only in the encrypted
                                            // header.
                                            Guid guid = Guid.NewGuid();
                                            var generatedFilename = guid.ToString();
                                            // encryptionPassword serves twice: it is RSA-encrypted
                                            // with the recipient's public key, and it is the
                                            // PBKDF2 input for the AES key and IV. Whoever
                                            // decrypts the trailing RSA block can therefore
                                            // rebuild both.
                                            string encryptionPassword = header + secret;

                                            // Encrypt password with public key
                                            var cspParameters = new CspParameters { ProviderType = 1 };
                                            var rsa = new RSACryptoServiceProvider(cspParameters);
                                            // The key file holds a Base64-encoded CSP blob, which
                                            // ImportCspBlob loads into the provider.
                                            rsa.ImportCspBlob(Convert.FromBase64String(File.ReadAllText(publicKeyPath + @"\" + publicKeyFilename)));
                                            var dataToEncrypt = Encoding.UTF8.GetBytes(encryptionPassword);
                                            // false selects PKCS#1 v1.5 padding, whose output
                                            // length equals the key's modulus size and which
                                            // accepts at most the modulus size minus 11 bytes. The
                                            // password is 115 bytes when all its characters are
                                            // ASCII, because UTF-8 encodes those in one byte each.
                                            var encryptedData = rsa.Encrypt(dataToEncrypt, false); // works

                                            // Encrypt file
                                            // Salt must match the one used on the decrypting side
                                            byte[] saltBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                                            // The salt and iteration count are inputs to the key
                                            // derivation and must equal the values used on the
                                            // decrypting side.
                                            int saltIterations = 1042;

                                            AesManaged aes = new AesManaged();
                                            // For AesManaged the first legal ranges give a 128-bit
                                            // block and a 256-bit key. GetBytes therefore draws 32
                                            // key bytes and then 16 IV bytes from the same
                                            // derivation stream, and swapping the two calls would
                                            // change both values.
                                            aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
                                            aes.KeySize = aes.LegalKeySizes[0].MaxSize;
                                            // NB: Rfc2898DeriveBytes initialization and subsequent calls to   
                                            // GetBytes must be exactly the same, including order, on both the   
                                            // encryption and decryption sides.
                                            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(encryptionPassword, saltBytes, saltIterations);
                                            aes.Key = key.GetBytes(aes.KeySize / 8);
                                            aes.IV = key.GetBytes(aes.BlockSize / 8);
                                            // CBC with the AesManaged default PKCS7 padding: the
                                            // ciphertext length is the input length rounded up to
                                            // the next multiple of 16 bytes, plus a full extra
                                            // block when the input is already a multiple.
                                            aes.Mode = CipherMode.CBC;

                                            // Create filestream using the generated GUID as filename
                                            ICryptoTransform transform = aes.CreateEncryptor(aes.Key, aes.IV);

                                            // CreateNew fails if a file with this GUID name
                                            // already exists. The nested using blocks close the
                                            // source first, then the CryptoStream, whose disposal
                                            // writes the final padded block, then the destination,
                                            // so the ciphertext is complete before the append
                                            // below reopens the file.
                                            using (FileStream destination = new FileStream(appDataFolder + @"\PROCESSING\" + generatedFilename, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                                            {
                                                using (CryptoStream cryptoStream = new CryptoStream(destination, transform, CryptoStreamMode.Write))
                                                {
                                                    using (FileStream source = new FileStream(appDataFolder + @"\PROCESSING\" + Path.GetFileName(encryptionFile) + compressExtension, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                    {
                                                        source.CopyTo(cryptoStream);
                                                    }
                                                }
                                            }
                                            LogWriter.Log("Encryption complete.", ToString(), EventLogEntryType.Information);
                                            // Append public-key encrypted password to file
                                            using (var stream = new FileStream(appDataFolder + @"\PROCESSING\" + generatedFilename, FileMode.Append))
                                            {
                                                stream.Write(encryptedData, 0, encryptedData.Length);
                                            }

                                            // Move file to outgoing folder
                                            LogWriter.Log("Moving file to OUTGOING folder: " + generatedFilename, ToString(), EventLogEntryType.Information);
                                            // The finished file moves to OUTGOING before
                                            // PROCESSING is cleared, so the clean-up below cannot
                                            // remove it.
                                            File.Move(appDataFolder + @"\PROCESSING\" + generatedFilename, appDataFolder + @"\OUTGOING\" + generatedFilename);
                                            LogWriter.Log("Move complete.", ToString(), EventLogEntryType.Information);

                                            // Remove files from PROCESSING
                                            LogWriter.Log("Deleting source files...", ToString(), EventLogEntryType.Information);
                                            string[] processedFiles = Directory.GetFiles(appDataFolder + @"\PROCESSING");
                                            foreach (string processedFile in processedFiles)
                                            {
                                                File.Delete(processedFile);
                                            }
                                            LogWriter.Log("Source files deleted.", ToString(), EventLogEntryType.Information);

                                            // SFTP transfer
                                            try
                                            {
                                                // Initialise
                                                LogWriter.Log("SFTP Initialise...", ToString(), EventLogEntryType.Information);
                                                // A new client is created for each file, so every
                                                // upload makes its own connection and login.
                                                Rebex.Net.Sftp sftp = new Rebex.Net.Sftp();
                                                LogWriter.Log("SFTP settings enabled: UseLargeBuffers", ToString(), EventLogEntryType.Information);
                                                sftp.Settings.UseLargeBuffers = true; // as per https://help.rebex.net/sftp.net/keep-alive.htm (tips)
                                                string remoteDirectory = "";
                                                // For SFTP, targetURL has the form
                                                // host[:port][,directory]. The comma is split first,
                                                // so host:2222,upload gives host:2222 and the remote
                                                // prefix upload//; the colon split then gives host
                                                // and port 2222. Without a colon the port stays 22,
                                                // and without a comma the remote path is just the
                                                // GUID name.
                                                if (destinationURL.Contains(","))
                                                {
                                                    string[] splitDestinationURLparts = destinationURL.Split(',');
                                                    destinationURL = splitDestinationURLparts[0];
                                                    LogWriter.Log("SFTP Remote Directory: " + splitDestinationURLparts[1], ToString(), EventLogEntryType.Information);
                                                    remoteDirectory = splitDestinationURLparts[1] + @"//";
                                                }
                                                // Apply default port
                                                int port = 22;
                                                if (destinationURL.Contains(":"))
                                                {
                                                    string[] splitDestinationURLparts = destinationURL.Split(':');
                                                    destinationURL = splitDestinationURLparts[0];
                                                    LogWriter.Log("SFTP Port: " + splitDestinationURLparts[1], ToString(), EventLogEntryType.Information);
                                                    // A non-numeric port makes Int32.Parse throw, and
                                                    // the catch below treats that as a failed transfer.
                                                    port = Int32.Parse(splitDestinationURLparts[1]);
                                                }

                                                // Transfer
                                                LogWriter.Log("SFTP Connecting to Host: " + destinationURL, ToString(), EventLogEntryType.Information);
                                                sftp.Connect(destinationURL, port);
                                                var username = "PririVio";
                                                var password = "YOUR_SFTP_PASSWORD";
                                                sftp.Login(username, password);
                                                LogWriter.Log("SFTP Connected!", ToString(), EventLogEntryType.Information);
                                                LogWriter.Log("File transfer in progress: " + generatedFilename, ToString(), EventLogEntryType.Information);
                                                // The remote file keeps the GUID name. PutFile
                                                // returns the byte count, which is passed to the log
                                                // call as a format argument.
                                                long putBytes = sftp.PutFile(appDataFolder + @"\OUTGOING\" + generatedFilename, remoteDirectory + generatedFilename);
                                                LogWriter.Log("Transfered {0} bytes.", ToString(), EventLogEntryType.Information, putBytes);
                                                sftp.Disconnect();
                                                LogWriter.Log("SFTP Disconnected.", ToString(), EventLogEntryType.Information);
                                                transferSucceeded = true;
                                            }
                                            catch (System.Exception e)
                                            {
                                                LogWriter.Log(e.ToString(), ToString(), EventLogEntryType.Error);
                                            }

                                            // On success, the OUTGOING copy and the queued file
                                            // are both deleted, so the file is not sent again. On
                                            // failure, only the OUTGOING copy is deleted, and the
                                            // next cycle re-encrypts the queued file with a fresh
                                            // GUID and password.
                                            if (transferSucceeded)
                                            {
                                                // Remove source encrypted file for sent filename
                                                LogWriter.Log("SFTP transfer was successful, removing source encrypted file: " + generatedFilename, ToString(), EventLogEntryType.Information);
                                                File.Delete(appDataFolder + @"\OUTGOING\" + generatedFilename);
                                                LogWriter.Log("Complete.", ToString(), EventLogEntryType.Information);

                                                // Remove source file from ENCRYPTION_QUEUE
                                                LogWriter.Log("Removing source file from Encryption Queue folder: " + Path.GetFileName(encryptionFile), ToString(), EventLogEntryType.Information);
                                                File.Delete(encryptionFile);
                                                LogWriter.Log("Complete.", ToString(), EventLogEntryType.Information);

                                                LogWriter.Log("File sent successfully: " + encryptionFile, ToString(), EventLogEntryType.SuccessAudit);

                                                // Log event in A2Relay database
                                                if (a2RelayLogEnabled == "YES")
                                                {
                                                    // Log delivery event
                                                    LogWriter.Log("Responding A2 Relay Log File Sent...", ToString(), EventLogEntryType.Information);
                                                    try
                                                    {
                                                        DownloadLog downloadLog = new DownloadLog();
                                                        // The relay entry records the header filename and
                                                        // the size reported above, not the size of the
                                                        // encrypted payload.
                                                        downloadLog.LogDownload(@"_PririVio_Encrypted Payload Sent: " + sqlsuitefilename, postprocessFilesizeFinal, practiceCode);
                                                        LogWriter.Log("A2 Relay Log Complete.", ToString(), EventLogEntryType.Information);
                                                    }
                                                    catch
                                                    {
                                                        // Allow failure of communication with Evmeria A2 to be ignored
                                                        LogWriter.Log("A2 Relay Log Failed - Please check the address is accessible.", ToString(), EventLogEntryType.Information);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Remove source encrypted file for sent filename
                                                LogWriter.Log("Failed to send file: " + generatedFilename, ToString(), EventLogEntryType.Warning);
                                                LogWriter.Log("Removing failed file (will not be removed from Encryption Queue folder)...", ToString(), EventLogEntryType.Information);
                                                File.Delete(appDataFolder + @"\OUTGOING\" + generatedFilename);
                                                LogWriter.Log("File removed.", ToString(), EventLogEntryType.Information);
                                            }
                                            LogWriter.Log("-------------------------------------FILE COMPLETE-------------------------------------", ToString(), EventLogEntryType.Information);
                                        }
                                    }
                                }
                                else
                                {
                                    // No parameters found for this file, log
                                    LogWriter.Log("There are no Report Events configured for this file. Processing cannot continue.", ToString(), EventLogEntryType.Warning);
                                    LogWriter.Log("-------------------------------------FILE COMPLETE-------------------------------------", ToString(), EventLogEntryType.Information);
                                }
                            }
                        }
                    }
                    LogWriter.Log("Sleeping...", ToString(), EventLogEntryType.Information);
                }
                while (!_StopRequest.WaitOne((Int32.Parse(sleepTime))));
                LogWriter.Log("Evmeria SFTP Send Service Stopped!", ToString(), EventLogEntryType.Information);
            }
            catch (System.Exception e)
            {
                // Logs the exception that ended DoWork. The thread then exits while the service
                // process keeps running without polling.
                LogWriter.Log(e.ToString(), ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// The standard designer disposal pattern. components is only released on an explicit
        /// Dispose, and here it is always null, so only the base class cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "PririVio";
        }

        #endregion
    }
}
