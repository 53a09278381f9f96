/*
 * Lets a user pick a practice code and a project from the rules in a report-events XML file,
 * choose an output folder, and copy that project's output files into an encryption queue folder
 * for SFTP sending. Loading the XML (Button_Click_1) fills the practice code list. Choosing a code
 * fills the project list, and choosing a project counts its SFTP rules, which either enables the
 * folder and send controls or offers removal of older rules. Every handler reloads the XML from
 * the shared reporteventsxmlpath field instead of caching it, so a new file chosen through Locate
 * applies at once. Index 0 of both lists always holds a prompt item, and the handlers test
 * SelectedIndex against 0 to skip it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PririVio.Properties;

namespace PririVio
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Default report-events location; Button_Click_3 replaces it with the file the user picks,
        /// and each later load reads from whatever value it holds then.
        /// </summary>
        public string reporteventsxmlpath = @"C:\EvmeriaShared\Selvoto\AdHocFiles\reportEvents.xml";

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Send handler: works out the encryption queue folder, checks that the output folder
        /// exists, checks its metadata files for the practice code, asks for confirmation, then
        /// copies the file named by each matching rule into the queue under a new unique name.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // One counter drives both the progress bar and the final "processed" total, so it is
            // only incremented after a copy succeeds.
            int filesprocessed = 0;
            progress.Value = filesprocessed;

            // VARS FOR ENCRYPTION QUEUE CHANGE VIA SETTINGS FILE

            String apollosftptoolpath = @"C:\PririVio\SFTPPreprocessor";

            string encryptionqueuepath = "";

            string sftpSettingsContent = "";

            // A missing settings file leaves the content empty, so the default queue path is used
            // below.
            if (File.Exists(@apollosftptoolpath + @"\SFTPPreprocessorSettings.ini"))
            {
                System.IO.StreamReader stream = new System.IO.StreamReader(@apollosftptoolpath + @"\SFTPPreprocessorSettings.ini");
                sftpSettingsContent = stream.ReadToEnd();
                stream.Close();
            }

            if (sftpSettingsContent.Contains("EncryptionQueuePath"))
            { 
                // The file is read again line by line only when the key appears somewhere in its
                // text.
                string[] sftpsettingsfile = File.ReadAllLines(@apollosftptoolpath + @"\SFTPPreprocessorSettings.ini");
                foreach (string line in sftpsettingsfile)
                {
                    // Each line containing the key overwrites the path and shows its own message,
                    // so the last such line wins; the text after the first "=" is taken, e.g.
                    // "EncryptionQueuePath=D:\Queue" gives sftpstart 20 and the path "D:\Queue",
                    // while a line with no "=" gives sftpstart 0 and the whole line.
                    if (line.Contains("EncryptionQueuePath"))
                    {
                        var sftpstart = line.IndexOf("=") + 1;
                        encryptionqueuepath = line.Substring(sftpstart, line.Length - sftpstart);

                        MessageBox.Show("Encryption Queue Path changed via settings file, now: " + encryptionqueuepath);
                    }
                }
            }

            // Also reached when the key is present but its value is empty.
            if (encryptionqueuepath == "")
            {
                encryptionqueuepath = @apollosftptoolpath + @"\ENCRYPTION_QUEUE";
                // Default when no path is specified to populate with!
            }

            if (!Directory.Exists(@encryptionqueuepath)) // Create encryption queue base path if it doesn't exist.
            {
                // CreateDirectory also creates any missing parent folders of the queue path.
                Directory.CreateDirectory(@encryptionqueuepath);
            }

            // END - VARS FOR ENCRYPTION QUEUE CHANGE VIA SETTINGS FILE

            if (!Directory.Exists(@path.Text))
            {
                MessageBox.Show("Output folder not found at \u0027" + path.Text + "\u0027." + "\n\n" +
                    "Please check the folder exists and that you have permission and try again.", "Output Directory Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            else
            {
                // Only the names of files directly in the folder are listed; subfolders are not
                // searched.
                string[] outputfiles = new DirectoryInfo(path.Text).GetFiles().Select(o => o.Name).ToArray();

                bool metafound = false;

                foreach (String file in outputfiles)
                {
                    // Any file whose name contains "META" in any case is read, and its text is
                    // upper-cased, so the upper-cased practice code from the list matches
                    // regardless of case and anywhere in the file.
                    if (file.ToUpper().Contains("META"))
                    {
                        string metafile = File.ReadAllText(path.Text + @"\" + file).ToUpper();

                        if (metafile.Contains(praccodelist.SelectedValue.ToString()))
                        { 
                            metafound = true;
                        }
                    }
                }

                // Also reached when the folder has no metadata file at all; answering Yes
                // continues the send anyway.
                if (metafound == false)
                { 
                    MessageBoxResult metamessageresult = MessageBox.Show("Metadata was searched for the selected output location however the specified practice code was NOT found." + "\n\n" +
                    "For IG purposes the practice code needs to match the intended output." + "\n\n" +
                    "Please confirm this is correct or no metadata exists for this project?", "Metadata Practice Code Check", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (metamessageresult == MessageBoxResult.No)
                    {
                        MessageBox.Show("File send cancelled.", "Nothing Done", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                }

                MessageBoxResult messageresult = MessageBox.Show("This action will add the selected project output files" + " " + 
                    "to the PririVio \u0027encryption queue\u0027 folder for sending via SFTP.\n\nWould you like to continue?", "Sending Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (messageresult == MessageBoxResult.Yes)
                {
                    // Reloaded here so that the rules used are the ones in the file now, not the
                    // ones seen when the project was picked.
                    XDocument reporteventsdoc = XDocument.Load(@reporteventsxmlpath);

                    String reportGuid = projectlist.SelectedValue.ToString(); // Retrieve last part of string, this is the ReportGuid for matching
                    // Project items end in the rule's reportId, and the last 36 characters are
                    // taken as the GUID, which is the length of a hyphenated GUID (32 hex digits
                    // plus 4 hyphens); an item shorter than 36 characters makes Substring throw.
                    reportGuid = reportGuid.Substring(reportGuid.Length - 36, 36);

                    // The query is deferred, so it is re-run against the loaded document at each
                    // Count() and at the foreach. Matches are ordinal and case-sensitive, including
                    // the ".pid" test; only the practice code is upper-cased first, as the list
                    // holds it. A rule missing any of the four attributes throws during evaluation.
                    var query = from p in reporteventsdoc.Root.Elements("rule")
                                where p.Attribute("practiceCode").Value.ToUpper() == praccodelist.SelectedValue.ToString()
                                where p.Attribute("reportId").Value == reportGuid
                                where p.Attribute("preprocessor").Value == "PririVio.SFTPPreprocessor" // Select SFTP Preprocessor rules only
                                where !p.Attribute("fileName").Value.Contains(".pid") // Ignore PID files
                                select p;

                    // Count() runs the deferred query once here to size the progress bar.
                    progress.Maximum = query.Count();

                    foreach (XElement q in query)
                    {
                        // A copy that throws, such as one for a missing source file, is shown,
                        // skipped and not counted, so the final total can be below the rule count.
                        try
                        {
                            String filetosend = "";
                            try // File name can't be blank check.
                            {
                                filetosend = q.Attribute("fileName").Value;
                            }
                            catch
                            {
                                MessageBox.Show("Faulty upload rule detected, please correct this." + "\n\nDetails: \n\n" + q.ToString(), "Error in Report Events XML", MessageBoxButton.OK, MessageBoxImage.Error);
                                // This return leaves the whole handler, so later rules are not
                                // copied and no completion summary is shown.
                                return; // Exit if error found
                            }

                            // A fresh GUID per copy keeps each queued name distinct, e.g.
                            // "<reportGuid>_<newGuid>_<code>_out.csv" for a rule naming out.csv.
                            Guid guid = Guid.NewGuid();
                            String guidstring = guid.ToString();

                            // The third argument allows overwriting an existing file of the same
                            // name, and the source is the output folder joined with the rule's
                            // fileName.
                            File.Copy(path.Text + @"\" + filetosend, @encryptionqueuepath + @"\" + reportGuid + "_" + guidstring + "_" + praccodelist.SelectedValue.ToString() + "_" + filetosend, true);
                            filesprocessed++;
                            progress.Value = filesprocessed;

                            // Invoking an empty delegate at Background priority lets the
                            // dispatcher first run pending higher-priority work such as rendering,
                            // so the progress bar repaints even though this loop runs on the UI
                            // thread.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                            // Apply updates to app UI

                            System.Threading.Thread.Sleep(500); // Wait half a second - decimal difference to alter guids if tiny thing. Arbitrary 500ms - no time reason for this, just to be safe.
                        }
                        catch (Exception exc)
                        { 
                            MessageBox.Show("File not added to the encryption queue: " + q.Attribute("fileName").Value + "\n\nDetails: \n\n" + exc.Message, "File Not Sent", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    // The bar is set full even when some copies failed, and Count() runs the query
                    // again for both this line and the summary.
                    progress.Value = query.Count();
                    MessageBox.Show("Files successfully processed: " + filesprocessed + " out of " + query.Count(), "Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("File send cancelled.", "Nothing Done", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Load handler: reads every rule, gathers its distinct upper-cased practice codes, sorts
        /// them and fills the code list behind a prompt item; Refresh is then disabled, because a
        /// second run would append the codes again without clearing the list first.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Get Report Events XML

            if (!File.Exists(@reporteventsxmlpath))
            {
                MessageBox.Show("Report Events XML not found at \u0027" + reporteventsxmlpath + "\u0027." +
                    "\n\n" +
                    "Please check the file exists and try again or use the 'Locate' button.", "Report Events Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Shows the Locate button so the user can point reporteventsxmlpath at another
                // file through Button_Click_3.
                locate.Visibility = Visibility.Visible;
                return;
            }

            try
            {
                XDocument reporteventsdoc = XDocument.Load(@reporteventsxmlpath);

                var query = from p in reporteventsdoc.Root.Elements("rule")
                            select p;

                List<string> praccodes = new List<string>();

                foreach (XElement p in query)
                {
                    try
                    {
                        // Codes are de-duplicated after upper-casing, so "ab12" and "AB12" give
                        // one entry, and the later handlers compare against this upper-case form.
                        if (praccodes.Contains(p.Attribute("practiceCode").Value.ToUpper()) == false)
                        {
                            praccodes.Add(p.Attribute("practiceCode").Value.ToUpper());
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Faulty upload rule detected, please correct this." + "\n\nDetails: \n\n" + p.ToString(), "Error in Report Events XML", MessageBoxButton.OK, MessageBoxImage.Error);
                        // Leaving here keeps the codes gathered so far out of the list and Refresh
                        // still enabled, so the load can be retried after the XML is corrected.
                        return;
                    }
                }

                // Ordinal ordering compares character codes, so digits sort before upper-case
                // letters.
                var sortedlist = praccodes.OrderBy(f => f, StringComparer.Ordinal);

                foreach (string praccode in sortedlist)
                {
                    praccodelist.Items.Add(praccode);
                }

                // The prompt is inserted after sorting so it always stays at index 0.
                praccodelist.Items.Insert(0, "Please select a Practice Code...");
                // Changing the selection raises praccodelist_SelectionChanged, which sees index 0
                // and leaves the project list empty and disabled.
                praccodelist.SelectedIndex = 0;
                praccodelist.IsEnabled = true;
                praccodelist.Items.Refresh();

                praccodesearch.IsEnabled = true;
                praccodesearch.Focus();

                // Now disable refresh button
                refresh.IsEnabled = false;
            }
            catch (Exception exc)
            {
                // ToString includes the exception type and stack trace, not just the message.
                MessageBox.Show("There was an error loading the report events XML file." + "\n\nDetails: \n\n" + exc.ToString(), "Error Loading Report Events XML", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds the project list for the chosen code from all rules with that code, whatever
        /// their preprocessor.
        /// </summary>
        private void praccodelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list also raises projectlist_SelectionChanged with nothing selected,
            // which resets the send controls.
            projectlist.Items.Clear();

            string praccode = praccodelist.SelectedValue.ToString();

            if (praccodelist.SelectedIndex != 0)
            {
                // Writing the code into the search box raises praccodesearch_TextChanged, which
                // finds the same code and selects the same index, so the two handlers do not loop.
                praccodesearch.Text = praccode;

                XDocument reporteventsdoc = XDocument.Load(@reporteventsxmlpath);

                var query = from p in reporteventsdoc.Root.Elements("rule")
                            where p.Attribute("practiceCode").Value.ToUpper() == praccode
                            select p;

                foreach (XElement p in query)
                {
                    try
                    {
                        // Items take the form "project - reportName - reportId", which the other
                        // handlers rely on to cut the GUID from the end; many rules share a
                        // project, so repeats are skipped.
                        if (projectlist.Items.Contains(p.Attribute("project").Value + " - " + p.Attribute("reportName").Value + " - " + p.Attribute("reportId").Value) == false)
                        {
                            projectlist.Items.Add(p.Attribute("project").Value + " - " + p.Attribute("reportName").Value + " - " + p.Attribute("reportId").Value);
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Faulty upload rule detected, please correct this." + "\n\nDetails: \n\n" + p.ToString(), "Error in Report Events XML", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                projectlist.Items.Insert(0, "Please select a Project...");
                // Selecting the prompt raises projectlist_SelectionChanged, which takes its reset
                // branch.
                projectlist.SelectedIndex = 0;
                projectlist.IsEnabled = true;
                projectlist.Items.Refresh();
                
            }
            else
            { 
                projectlist.Items.Clear();
                projectlist.IsEnabled = false;
            }
        }

        /// <summary>
        /// Counts the SFTP rules for the chosen code and project; a non-zero count enables the
        /// output folder and send controls, and zero offers removal of the older rules instead.
        /// </summary>
        private void projectlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {  
                // The Count check covers the moment the list is cleared, when the selected index
                // is -1 rather than 0; without it the code would go on to read a selected value
                // that is not there.
                if (praccodelist.SelectedIndex != 0 && projectlist.SelectedIndex != 0 && projectlist.Items.Count != 0)
                {
                    XDocument reporteventsdoc = XDocument.Load(reporteventsxmlpath);

                    String reportGuid = projectlist.SelectedValue.ToString(); // Retrieve last part of string, this is the ReportGuid for matching
                    reportGuid = reportGuid.Substring(reportGuid.Length - 36, 36);

                    int querycount = 0;

                    // If a matching rule lacks an attribute the filter reads, Count throws: sending
                    // and removal are switched off and the error is shown below.
                    try
                    {
                        var query = from p in reporteventsdoc.Root.Elements("rule")
                                where p.Attribute("practiceCode").Value.ToUpper() == praccodelist.SelectedValue.ToString()
                                where p.Attribute("reportId").Value == reportGuid
                                where p.Attribute("preprocessor").Value == "PririVio.SFTPPreprocessor" // Select SFTP Preprocessor rules only
                                where !p.Attribute("fileName").Value.Contains(".pid") // Ignore PID files
                                select p;

                        querycount = query.Count();
                    }
                    catch
                    {
                        send.IsEnabled = false;
                        removebutton.Visibility = Visibility.Hidden;
                        // The rethrow hands the error to the outer catch below, which shows its
                        // full text.
                        throw;
                    }
                
                    if (querycount != 0)
                    {
                        rulesmatched.Content = querycount;
                        rulesmatched.Foreground = System.Windows.Media.Brushes.Black;
                        path.IsEnabled = true;
                        openfolder.IsEnabled = true;
                        browse.IsEnabled = true;
                        send.IsEnabled = true;
                        removebutton.Visibility = Visibility.Hidden;
                    }
                    else
                    { 
                        // Zero SFTP rules for a project that is still listed means its rules use
                        // some other preprocessor, so the removal button is shown.
                        rulesmatched.Content = "No SFTP Rules";
                        rulesmatched.Foreground = System.Windows.Media.Brushes.Red;
                        path.IsEnabled = false;
                        openfolder.IsEnabled = false;
                        browse.IsEnabled = false;
                        send.IsEnabled = false;
                        removebutton.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    // A prompt item in either list resets the count and disables all sending
                    // controls.
                    rulesmatched.Content = "0";
                    rulesmatched.Foreground = System.Windows.Media.Brushes.Black;
                    path.IsEnabled = false;
                    openfolder.IsEnabled = false;
                    browse.IsEnabled = false;
                    send.IsEnabled = false;
                    removebutton.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Error in Report Events XML", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Typed text is upper-cased and must match a whole list entry exactly; anything else, such
        /// as a partly typed code, selects the prompt, which also clears the project list.
        /// </summary>
        private void praccodesearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (praccodelist.Items.Contains(praccodesearch.Text.ToUpper()))
            {
                int ix = praccodelist.Items.IndexOf(praccodesearch.Text.ToUpper());

                praccodelist.SelectedIndex = ix;
            }
            else
            { 
                praccodelist.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Output folder handler: if the hosts file contains "APOLLOSVR" it offers to build the
        /// folder path from SQSHosts.INI, and on any failure or refusal it falls back to a file
        /// dialog.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Check to see if we're in a VES enterprise environment.
        
            bool isVES = false;

            try
            {  
                string hostscontent = "";

                System.IO.StreamReader streamhosts = new System.IO.StreamReader(@"C:\Windows\System32\drivers\etc\hosts");
                hostscontent = streamhosts.ReadToEnd();
                streamhosts.Close();

                if (hostscontent.ToUpper().Contains("APOLLOSVR"))
                { 
                    isVES = true;
                }
            }

            catch (Exception exc)
            {
                // A read error leaves isVES false, so the handler goes straight to the file
                // dialog.
                MessageBox.Show(exc.Message, "Read Hosts File", MessageBoxButton.OK, MessageBoxImage.Warning);
                // We don't mind about an error with this but the steps should be run through all the same (although it will prompt for the output directory 99% of the time if there's an error here).
            }

            if (isVES == true)
            {
                MessageBoxResult messageresult = MessageBox.Show("Possible Vision Enterprise environment detected." + "\n\n" +
                   "The output directory can be automatically populated based on the PUN information held in 'SQSHosts.INI'." + "\n\n" + 
                   "Would you like the application to attempt to load this information?", "VES Assistance", MessageBoxButton.YesNo, MessageBoxImage.Question);
                
                if (messageresult == MessageBoxResult.Yes)
                {
                    if (!File.Exists(@"C:\EvmeriaShared\Selvoto\SQSHosts.INI"))
                    { 
                        MessageBox.Show("Failed to map PUN - 'SQSHosts.INI' could not be found." + "\n\n" + "Please browse for the output location manually.", "'SQSHosts.INI' Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Returning here skips the file dialog, so the user must press the button
                        // again to browse.
                        return;
                    }

                    string[] sqshostsfile = File.ReadAllLines(@"C:\EvmeriaShared\Selvoto\SQSHosts.INI");

                    var praccode = "";

                    var alternativepraccode = "";

                    // Each "Practice_Code=" line starts a section: its last 6 characters become
                    // praccode, and while that equals the selected code, a later
                    // "AlternativePracticeCode=" line supplies its last 5 characters; trailing
                    // spaces would shift both cuts.
                    foreach (string line in sqshostsfile)
                    {
                        if (line.Contains("Practice_Code="))
                        {
                            praccode = line.Substring(line.Length - 6, 6);
                        }

                        if (praccode == praccodelist.SelectedValue.ToString())
                        { 
                            if (line.Contains("AlternativePracticeCode="))
                            {
                                alternativepraccode = line.Substring(line.Length - 5, 5);
                                // E.g. an alternative code "12345" gives
                                // \\vts-12345\o$\EvmeriaShared\Selvoto\999IPSVision\SQLOutputs.
                                path.Text = @"\\vts-" + alternativepraccode + @"\o$\EvmeriaShared\Selvoto\999IPSVision\SQLOutputs";
                                MessageBox.Show("PUN found - output Location updated!", "PUN Mapped Successfully", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }
                    }

                    // After this warning the handler still continues to the file dialog below.
                    MessageBox.Show("Failed to map PUN - Practice Code could not be found." + "\n\n" + "Please browse for the output location manually.", "Practice Code Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // The user picks any single file, and only the folder that contains it is kept.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            // Default file path
            dialog.InitialDirectory = @"C:\EvmeriaShared\Selvoto";
            dialog.Title = "Please select ANY one of the output files to be sent";
            // ShowDialog returns false or null on cancel, which leaves the path box unchanged.
            bool? result = dialog.ShowDialog();
            // Process open file dialog box results
            if (result == true)
            {
                // Get the file path
                path.Text = System.IO.Path.GetDirectoryName(dialog.FileName);
            }
        }

        /// <summary>
        /// Locate handler: stores the chosen file as the report-events path, hides Locate, then
        /// raises a click on Refresh so Button_Click_1 loads the new file.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            // Default file path
            dialog.InitialDirectory = @"C:\EvmeriaShared\Selvoto";
            dialog.Title = "Please locate the 'reportEvents.xml' file";

            bool? result = dialog.ShowDialog();
            // Process open file dialog box results
            if (result == true)
            {
                // Get the file path
                reporteventsxmlpath = dialog.FileName;

                locate.Visibility = Visibility.Hidden;

                 // Click the report event file load button to initate that operation.
                 refresh.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

        }

        /// <summary>
        /// Opens the output folder through the shell after checking that it exists.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(path.Text))
            {
                MessageBox.Show("Output folder not found at \u0027" + path.Text + "\u0027." + "\n\n" +
                    "Please check the folder exists and that you have permission and try again.", "Output Directory Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else 
            { 
                System.Diagnostics.Process.Start(path.Text);
            }
        }

        /// <summary>
        /// Deletes every rule for the selected code and report, of any preprocessor, and saves the
        /// XML back over the same file; the button is only shown when none of those rules are SFTP
        /// rules.
        /// </summary>
        private void removebutton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult messageresult = MessageBox.Show("This action will remove the old non-SFTP style Report Events for the selected Practice Code and Project." + "\n\nWould you like to continue?", "Remove Old Report Events", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (messageresult == MessageBoxResult.No)
            {             
                MessageBox.Show("Report Events not removed.", "Nothing Done", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Hidden before the edit so it cannot be pressed twice for the same project.
            removebutton.Visibility = Visibility.Hidden;

            XDocument reporteventsdoc = XDocument.Load(@reporteventsxmlpath);

            String reportGuid = projectlist.SelectedValue.ToString(); // Retrieve last part of string, this is the ReportGuid for matching
            reportGuid = reportGuid.Substring(reportGuid.Length - 36, 36);

            // Unlike the count query, this one has no preprocessor or fileName filter, so it
            // matches every rule of the project.
            var query = from p in reporteventsdoc.Root.Elements("rule")
                        where p.Attribute("practiceCode").Value.ToUpper() == praccodelist.SelectedValue.ToString()
                        where p.Attribute("reportId").Value == reportGuid
                        select p;
            
            // The Remove extension copies the matched elements into a list before detaching them,
            // so the deferred query is not changed while it is being read.
            query.Remove();

            // Save XML file
            System.Xml.XmlWriterSettings xws = new System.Xml.XmlWriterSettings();
            // The file is written as UTF-8 without a byte order mark, and Indent lays the elements
            // out on separate lines.
            xws.Encoding = new UTF8Encoding(false); // No BOM
            xws.Indent = true;

            using (System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(reporteventsxmlpath, xws))
            {
                reporteventsdoc.Save(xw);
            }

            MessageBox.Show("Report Events removed, please add new SFTP style rules using the dedicated application or installer.", "Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            // Clearing the search text selects the code prompt through praccodesearch_TextChanged,
            // which in turn clears and disables the project list.
            praccodesearch.Text = "";
        }
    }
}
