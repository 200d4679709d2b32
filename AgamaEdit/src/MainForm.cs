/*
 * Main editor window that holds one parameter source at a time: either a local environment read
 * from a CSV parameter file, or an online connection chosen in a dialog. Every command that
 * replaces the source assigns the File property first and FileName second. File refills the group
 * tree and item grid and switches menu items between local and online sets. FileName refreshes the
 * status bar, which reads File. Saving, comparing, version conversion, rule checks and the
 * recent-files list all work on that one source. Printing is a state machine kept in fields across
 * repeated PrintPage calls, one call per page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Win32;

namespace NorriZo
{
    /// <summary>
    /// FlexFit Edit - A tool for editing FlexFit parameters from engine controls.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Encapsulates file data and associated file path.
        /// </summary>
        private class OpenedFile
        {
            /// <summary>
            /// Null when the chosen file failed to open. FilePath is still set in that case, so
            /// callers check File before using the pair.
            /// </summary>
            public AgamaItemEnvironment File;
            public string FilePath;
        }

        /// <summary>
        /// Controls whether this application opens in factory mode.
        /// </summary>
        private Boolean FactoryMode;

        public const int _nNumCol = 0;
        public const int _nDesCol = 1;
        public const int _nValueCol = 2;
        public const int _nMinCol = 3;
        public const int _nMaxCol = 4;
        public const int _nGrpCol = 5;

        #region File Members

        /// <summary>
        /// Backing field for File. Assign through the property so the previous online connection is
        /// closed and the window is reloaded.
        /// </summary>
        private AgamaItemSource _file;
        private string _fileName; 
        /// <summary>
        /// Every assignment updates the status bar through OnFileNameChanged. A null value marks
        /// the source as unsaved or online, which makes Save fall through to Save As.
        /// </summary>
        private string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnFileNameChanged(value);
            }
        }

        /// <summary>
        /// Title used in the status bar, comparison reports and printed page footers. With no file
        /// name it is "(Untitled)" for a local or absent source and a fixed online label otherwise.
        /// With a name it is just the file part, for example "unit7.fxf" from a full path.
        /// </summary>
        private string DisplayName
        {
            get
            {
                if (FileName == null)
                {
                    if (File == null || File.Local) return "(Untitled)";
                    else return "Online FlexFit";
                }
                return Path.GetFileName(FileName);
            }
        }

        /// <summary>
        /// The setter first closes the outgoing source when it is an online connection, then stores
        /// the new value and runs OnFileLoad. A null value is stored but skips all loading.
        /// </summary>
        private AgamaItemSource File
        {
            get { return _file; }
            set
            {
                // The NullReferenceException is swallowed so replacing a connection that is
                // already half torn down still lets the new source be installed.
                if (_file != null && !_file.Local)
                {
                    try
                    {
                        ((AgamaConnection)_file).Close(); // Only necessary if file change doesn't cause connection reaping
                    }
                    catch (NullReferenceException) { }
                }

                _file = value;
                OnFileLoad(value);
            }
        }
    

        /// <summary>
        /// Recent-files submenu. It is built in the constructor and is updated and saved to the
        /// registry after each successful open, save-as or recent-file pick.
        /// </summary>
        private MruStripMenuInline mruMenu;


            /// <summary>
            /// Registry key under which the recent-files menu loads and saves its list.
            /// </summary>
            private const string RecentFilesRegKey = @"SOFTWARE\WelneRio\FlexFit Edit\Recent Files";
    #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #region Windows Form Designer generated code members
            private HelpProvider helpProvider1;
            /// <summary>
            /// Bare help file name. The constructor joins it to the application startup folder
            /// before giving it to the help provider.
            /// </summary>
            private const string _sHelpFile = "AgamaEdit.chm";

            /// <summary>
            /// Template subfolder name, resolved next to the executable by GetTemplateDirectory.
            /// </summary>
            private const string _sTemplateFolder = "templates";

            private MenuStrip menuStrip1;
            private StatusStrip statusStrip1;
            private Panel panelLeft;
            private Panel panelCenter;
        private Label labelItemSearch;
        private TreeView treeViewGroups;
        private TextBox textBoxSearch;

        private ToolTip toolTip1;
        private ToolStripStatusLabel toolStripStatusLabelCsv;
        private ToolStripMenuItem toolStripMenuItemFile;
        private ToolStripMenuItem ToolStripMenuItemNew;
        private ToolStripMenuItem ToolStripMenuItemOpen;
        private ToolStripMenuItem ToolStripMenuItemSave;
        private ToolStripMenuItem ToolStripMenuItemSaveAs;
        private ToolStripMenuItem ToolStripMenuItemExit;
        private ToolStripMenuItem ToolStripMenuItemAgama;
        private ToolStripMenuItem ToolStripMenuItemWriteAgama;
        private ToolStripMenuItem ToolStripMenuItemReadAgama;
        private ToolStripMenuItem ToolStripMenuItemCommissioning;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private ToolStripStatusLabel toolStripStatusLabelStatus;
        private Button buttonClearSearch;
        private ToolStripMenuItem ToolStripMenuItemTools;
        private ToolStripMenuItem ToolStripMenuItemCheckRules;
        private DataGridView ItemsGridView;
        private ToolStripStatusLabel toolStripStatusLabelVersion;
        private ToolStripMenuItem ToolStripMenuItemConvertVersion;
        private ToolStripMenuItem ToolStripMenuItemSetSerialNumber;
        private ToolStripMenuItem ToolStripMenuItemEditAgamaOnline;
        private ToolStripMenuItem ToolStripMenuItemCurveViewer;
        private ToolStripMenuItem ToolStripMenuItemPrintPreview;
        private PrintPreviewDialog AgamaPrintPreviewDialog;
        private PrintDocument AgamaPrintDocument;
        private ToolStripMenuItem ToolStripMenuItemPrint;
        private PrintDialog AgamaPrintDialog;
        #endregion
        #region Printing Members
        /// <summary>
        /// Printing fonts are created once and reused on every page. Body text and group tables use
        /// the 10 pt pair, curve and servo tables the 8 pt pair, and the title block the larger
        /// bold fonts.
        /// </summary>
        private Font PrintFont = new Font(FontFamily.GenericSansSerif, 10.0F);
        private Font PrintHeaderFont = new Font(FontFamily.GenericSansSerif, 10.0F, FontStyle.Bold);
        private Font PrintFontSmall = new Font(FontFamily.GenericSansSerif, 8.0F);
        private Font PrintHeaderFontSmall = new Font(FontFamily.GenericSansSerif, 8.0F, FontStyle.Bold);

        private Font PrintDocHeaderProductFont = new Font(FontFamily.GenericSansSerif, 24.0F, FontStyle.Bold);
        private Font PrintDocHeaderFont = new Font(FontFamily.GenericSansSerif, 16.0F, FontStyle.Bold);
        private Font PrintDocHeaderCompanyFont = new Font(FontFamily.GenericSansSerif, 16.0F, FontStyle.Bold);
        private Font PrintDocHeaderURLFont = new Font(FontFamily.GenericSansSerif, 8.0F);

        /// <summary>
        /// Print state survives between PrintPage calls. It holds the page counter, the next group
        /// and row to print, the next curve and the current section. PrintCursor is the vertical
        /// position where the next line is drawn on the current page.
        /// </summary>
        private int PrintPageNumber = 0;
        private int PrintGroupNumber = 0;
        private int PrintGroupRow = 0;
        private int PrintCurveNumber = 0;
        private PrintSectionEnum PrintSection = PrintSectionEnum.eStart;
        private float PrintCursor = 0.0f;

        /// <summary>
        /// Built fresh on the first page of each print run from the current File. Kept in fields
        /// because later pages keep using them.
        /// </summary>
        private CurveAdaptor PrintCurveAdaptor;
        private ServoData PrintServoData = new ServoData();

        /// <summary>
        /// Per-column widths measured on the first page. Table cells are placed by these fixed
        /// widths plus a 10-unit gap, so columns line up across pages.
        /// </summary>
        private List<float> PrintGroupColumnWidths;
        private List<float> PrintCurveColumnWidths;
        private List<float> PrintServoColumnWidths;

        private List<GroupPrintData> GroupsPrintData;

        /// <summary>
        /// One printed curve table. Name is its heading, and each inner list of Values is a row
        /// whose first cell is the row label.
        /// </summary>
        private class CurvePrintData
        {
            public String Name;
            public List<List<String>> Values = new List<List<string>>(); 
        }
        private List<CurvePrintData> PrintCurvesData;

        /// <summary>
        /// Sections print in declaration order. GetNextPrintSection skips any the user turned off,
        /// and eNone ends the document.
        /// </summary>
        private enum PrintSectionEnum
        {
            eStart,
            eParameters,
            eCurves,
            eServos,
            eNone
        }

        /// <summary>
        /// Section choices remembered between print and preview dialogs. All four start enabled.
        /// </summary>
        private bool PrintMetadata = true;
        private bool PrintParameters = true;
        private bool PrintCurves = true;
        private bool PrintServos = true;
        private ToolStripMenuItem ToolStripMenuItemCompareFiles;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem ToolStripMenuItemProperties;
        private ToolStripMenuItem ToolStripMenuItemServoViewer;
        private ToolStripMenuItem ToolStripMenuItemRecentFiles;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem ToolStripMenuItemReadLogsFromFlexFit;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem ToolStripMenuItemOpenLogs;
        private ToolStripMenuItem ToolStripMenuItemLogViewer;
		#endregion

		#region Entry / Exit

			/// <summary>
			/// InitializeComponent must run first because every later step touches designer-created
			/// controls. EnablingPropStartup disables the editing controls before any file is
			/// loaded. If a start-up path is given and fails to open, File stays null and FileName
			/// is reset to null so the status bar shows "(Untitled)". Templates are loaded last, so
			/// an ApplicationException from mismatched template folders escapes the constructor.
			/// </summary>
			public MainForm(string filePath, bool factMode)
			{
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();

				//
				//Save factory mode flag in member
				FactoryMode = factMode;

				// Setting a serial number is only offered in factory mode. In that mode OnFileLoad
				// still enables it only for online sources.
				if (!FactoryMode)
				{
					ToolStripMenuItemSetSerialNumber.Visible = false;
				}
				// With a single parameter definition there is no other version to convert to, so
				// the command is hidden.
				if (AgamaItemDef.AvailableDefs.Count == 1)
					ToolStripMenuItemConvertVersion.Visible = false;

                this.Text += " v" + Assembly.GetExecutingAssembly().GetName().Version;
				toolStripStatusLabelStatus.Text = "";
				
				//
				// set help file from startup path and executable name at runtime
				string sHelpPath =string.Format("{0}\\{1}",Application.StartupPath, _sHelpFile);
				helpProvider1.HelpNamespace =sHelpPath;

				//
				//establish and show a page
				string sKeyWord                            = "overview.html";
				helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
				helpProvider1.SetHelpKeyword(this, sKeyWord);
				//
				// group section enabled dynamically
				helpProvider1.SetHelpNavigator(this.treeViewGroups, HelpNavigator.Topic);
				helpProvider1.SetHelpKeyword(this.treeViewGroups, sKeyWord);
				// Item section enabled dynamically
				helpProvider1.SetHelpNavigator(this.textBoxSearch, HelpNavigator.Topic);
				helpProvider1.SetHelpKeyword(this.textBoxSearch, sKeyWord);
				
				EnablingPropStartup();
                
                // Imperfect files are accepted at start-up. OpenAndCheckFile reports removed
                // unknown records and defaulted missing items but still returns the environment.
                if (filePath != null)
                {
                    File = OpenAndCheckFile(filePath, true);
                    FileName = filePath;
                }
                // Covers both a failed start-up open and no argument at all, so the status bar is
                // always refreshed once.
                if (File == null) FileName = null;

                mruMenu = new MruStripMenuInline(
                    toolStripMenuItemFile,
                    ToolStripMenuItemRecentFiles,
                    OnMruFile,
                    RecentFilesRegKey,
                    16);
                mruMenu.LoadFromRegistry();

                LoadTemplates();
			}
        #endregion

        /// <summary>
        /// When templates exist, New becomes a submenu. Its direct Click handler is removed and a
        /// "Default" entry gets it instead, so clicking the parent only opens the list. Each
        /// template entry carries its name in Tag for ToolStripMenuItemNewTemplate_Click. With no
        /// templates New keeps its plain click behaviour.
        /// </summary>
        private void LoadTemplates()
        {
            var templates = GetAvailableTemplates();
            if (templates.Count > 0)
            {
                ToolStripMenuItemNew.Click -= ToolStripMenuItemNew_Click;
                var menuItem = new ToolStripMenuItem("&Default");
                menuItem.Click += ToolStripMenuItemNew_Click;
                ToolStripMenuItemNew.DropDownItems.Add(menuItem);

                ToolStripMenuItemNew.DropDownItems.Add(new ToolStripSeparator());
                foreach (var item in templates)
                {
                    var toolStripMenuItem = new ToolStripMenuItem(item);
                    toolStripMenuItem.Click += ToolStripMenuItemNewTemplate_Click;
                    toolStripMenuItem.Tag = item;
                    ToolStripMenuItemNew.DropDownItems.Add(toolStripMenuItem);
                }
            }
        }

        /// <summary>
        /// Builds the path as &lt;template folder&gt;\&lt;selected version&gt;\&lt;template
        /// name&gt;.fxf, for example templates\3\Boiler.fxf. It opens the file without accepting
        /// imperfect content, so a template with errors is refused with a message. FileName is set
        /// to null so Save asks for a new name instead of overwriting the template.
        /// </summary>
        private void ToolStripMenuItemNewTemplate_Click(object sender, EventArgs e)
        {
            var templateName = (string)((ToolStripMenuItem)sender).Tag;

            SelVersionForm versionForm = new SelVersionForm();
            // Short-circuit order: if the user declines to drop unsaved changes, no version prompt
            // appears.
            if (ConfirmFileClose() && versionForm.ShowDialogIfNeeded() == DialogResult.OK)
            {
                var fileName = Path.Combine(
                    GetTemplateDirectory(),
                    versionForm.SelectedVersion.ToString(),
                    templateName) + ".fxf";
                var file = OpenAndCheckFile(fileName, false);
                if (file != null)
                {
                    File = file;
                    FileName = null;
                }
            }
        }

        private static string GetTemplateDirectory()
        {
            return Path.Combine(
                Path.GetDirectoryName(Application.ExecutablePath),
                _sTemplateFolder);
        }

        /// <summary>
        /// Returns the template names, without extension and sorted invariantly, that every
        /// parameter definition version offers. Each version's subfolder is listed separately and
        /// all lists must be identical, otherwise an ApplicationException is thrown. A missing
        /// template root yields an empty list, which leaves the New menu unchanged.
        /// </summary>
        private static List<string> GetAvailableTemplates()
        {
            // Currently only support per-release templates
            var templateDir = GetTemplateDirectory();
            if (!Directory.Exists(templateDir))
                return new List<string>();

            List<AgamaItemDef> itemDefs = AgamaItemDef.AvailableDefs;

            List<string> dirs = new List<string>();
            foreach (var item in itemDefs)
                dirs.Add(Path.Combine(templateDir, item.Version.ToString()));

            List<List<string>> allTemplates = new List<List<string>>();
            for (int i = 0; i < dirs.Count; i++)
            {
                string[] files = Directory.GetFiles(dirs[i], "*.fxf");
                List<string> revTemplates = new List<string>();
                foreach (string file in files)
                {
                    revTemplates.Add(Path.GetFileNameWithoutExtension(file));
                }

                // Sorting makes the SequenceEqual comparison below independent of directory
                // enumeration order.
                revTemplates.Sort(StringComparer.InvariantCulture);
                allTemplates.Add(revTemplates);
            }

            // Compares neighbours pairwise. If lists 0 and 1 match and lists 1 and 2 match, all
            // match. One version lacking "Boiler" fails the whole set.
            for (int i = 0; i < allTemplates.Count - 1; i++)
            {
                if (!allTemplates[i].SequenceEqual(allTemplates[i+1]))
                {
                    throw new ApplicationException("Not all templates are available for all FlexFit versions");
                }
            }

            // Since all lists are equal, the first one stands for every version.
            return allTemplates[0];
        }

        #region File Operations



			/// <summary>
			/// Runs from the File setter. It rebuilds the grid columns and the group tree, enables
			/// search, and splits menu items into two sets. Local files get save, write, compare,
			/// print and the other file tools. Online sources get only the serial-number command.
			/// Dirty is cleared after the grid and tree are filled, so a just-loaded source starts
			/// with no unsaved changes and ConfirmFileClose will not prompt for it.
			/// </summary>
			private void OnFileLoad(AgamaItemSource file)
			{
                if (file != null)
                {
                    // Grid columns are set up before LoadGroupTree, whose first-node selection
                    // fills the rows through RebuildItemList.
                    AgamaCatalogs.SetUpItemGrid(ItemsGridView, File);

                    LoadGroupTree();
                    EnableItemSearch();

                    if (file.Local)
                    {
                        ToolStripMenuItemSave.Enabled = true;
                        ToolStripMenuItemSaveAs.Enabled = true;
                        ToolStripMenuItemWriteAgama.Enabled = true;
                        ToolStripMenuItemCheckRules.Enabled = true;
                        ToolStripMenuItemConvertVersion.Enabled = true;
                        ToolStripMenuItemEditAgamaOnline.Enabled = true;
                        ToolStripMenuItemSetSerialNumber.Enabled = false;
                        ToolStripMenuItemServoViewer.Enabled = true;
                        ToolStripMenuItemCurveViewer.Enabled = true;
                        ToolStripMenuItemPrintPreview.Enabled = true;
                        ToolStripMenuItemPrint.Enabled = true;
                        ToolStripMenuItemCompareFiles.Enabled = true;
                        ToolStripMenuItemProperties.Enabled = true;
                    }
                    else
                    {
                        ToolStripMenuItemSave.Enabled = false;
                        ToolStripMenuItemSaveAs.Enabled = false;
                        ToolStripMenuItemWriteAgama.Enabled = false;
                        ToolStripMenuItemCheckRules.Enabled = false;
                        ToolStripMenuItemConvertVersion.Enabled = false;
                        ToolStripMenuItemEditAgamaOnline.Enabled = false;
                        ToolStripMenuItemSetSerialNumber.Enabled = true;
                        ToolStripMenuItemServoViewer.Enabled = false;
                        ToolStripMenuItemCurveViewer.Enabled = false;
                        ToolStripMenuItemPrintPreview.Enabled = false;
                        ToolStripMenuItemPrint.Enabled = false;
                        ToolStripMenuItemCompareFiles.Enabled = false;
                        ToolStripMenuItemProperties.Enabled = false;
                    }


                    // Shows the release name of the loaded source's parameter definition in the
                    // status bar.
                    toolStripStatusLabelVersion.Text = string.Format("FlexFit Version: {0}", 
                        file.ItemDef.ReleaseName);
                   
                    ItemsGridView.Focus(); // The grid double-buffering doesn't seem to be smart enough on its own
                    file.Dirty = false;
                }
			}

			/// <summary>
			/// Reads File.Local and DisplayName rather than the argument. Callers therefore assign
			/// File before FileName, or the label would describe the old source.
			/// </summary>
			private void OnFileNameChanged(string name)
			{
			    if (File == null || File.Local)
                {
                    toolStripStatusLabelCsv.Text = "FlexFit File: " + DisplayName;
                }
                else
                {
                    toolStripStatusLabelCsv.Text = @"Editing FlexFit Online";
                }
			}

            /// <summary>
            /// Returns true without asking when nothing is open, when the file has no unsaved
            /// edits, or when the source is online. Online edits are never held back by this
            /// prompt. Otherwise returns whether the user answered Yes.
            /// </summary>
            private bool ConfirmFileClose()
            {
                if (File != null && File.Dirty && File.Local)
                {
                    return (
                        MessageBox.Show(
                                "This will close the currently open file, which has unsaved changes.  Continue?",
                                "Confirm File Close",
                                MessageBoxButtons.YesNo) == DialogResult.Yes);
                }
                return true;
            }

			/// <summary>
			/// Replaces the current source with a default environment for the chosen definition
			/// version. FileName becomes null, so the first Save goes through Save As.
			/// </summary>
			private void ToolStripMenuItemNew_Click(object sender, EventArgs e)
			{
			    var selVersionForm = new SelVersionForm();
			    if (ConfirmFileClose() &&
                    selVersionForm.ShowDialogIfNeeded() == DialogResult.OK)
				{
				    File = (AgamaItemDef.GetItemDef(selVersionForm.SelectedVersion))
                        .NewDefaultPersistentEnvironment();
                    FileName = null;
                }
			}

            #region Comparison

            /// <summary>
            /// Compares the open local environment with a second file picked from disk. Files with
            /// errors are refused for the comparison. Picking a log file shows the log viewer
            /// instead, and QueryFileSelection then returns null. The result is either an
            /// "identical" message or a report window. Any exception from the comparison is shown
            /// as a message box instead of propagating.
            /// </summary>
            private void ToolStripMenuItemCompareFiles_Click(object sender, EventArgs e)
            {
                OpenedFile fileB = QueryFileSelection(false);
                if (fileB != null)
                {
                    AgamaItemEnvironment envB = fileB.File;
                    // The cast below needs a local environment, so online sources are skipped.
                    // envB is null when the second file failed to open.
                    if (File.Local && envB != null)
                    {
                        try
                        {
                            var differenceNames =
                                AgamaOp.CompareEnvironments(
                                    (AgamaItemEnvironment) File,
                                    envB);

                            // Report layout per differing item: a heading taken from file B's
                            // item, then the values from A and from B joined with commas, then a
                            // blank line. For example: "(1234)  Max Rate", "    File A: 80", "
                            // File B: 90".
                            if (differenceNames.Count > 0)
                            {
                                List<String> resultsLines = new List<String>();

                                resultsLines.Add("FlexFit File Comparison");
                                resultsLines.Add("");
                                resultsLines.Add(String.Format("File A (Open): {0}", DisplayName));
                                resultsLines.Add(String.Format("File B (Disk): {0}", Path.GetFileName(fileB.FilePath)));
                                resultsLines.Add("");

                                foreach (String name in differenceNames)
                                {
                                    AgamaItem itemA = File.GetItem(name);
                                    AgamaItem itemB = envB.GetItem(name);

                                    // The document number prefix is added only when the item has
                                    // one.
                                    if (itemB.DocNum.Count > 0)
                                    {
                                        resultsLines.Add("(" + itemB.DocNum[0] + ")  " + itemB.GetDescriptionDisplayString());
                                    }
                                    else
                                    {
                                        resultsLines.Add(itemB.GetDescriptionDisplayString());
                                    }
                                    resultsLines.Add("    File A: " + String.Join(", ", itemA.GetValueDisplayStrings()));
                                    resultsLines.Add("    File B: " + String.Join(", ", itemB.GetValueDisplayStrings()));
                                    resultsLines.Add("");
                                }
                                //Show the results
                                var resultsForm = new InformationalForm
                                {
                                    Text = "Comparison Results",
                                    InfoLines = resultsLines.ToArray()
                                };
                                resultsForm.Show();
                            }
                            else MessageBox.Show("The files you compared are identical", "Files are Identical");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "Compare Error");
                        }
                    }
                }
            }
            #endregion

			/// <summary>
			/// Reads a parameter CSV into a new environment and reports records that had to be
			/// dropped or filled with defaults. With acceptImperfectFile false, any such record
			/// rejects the file with a message and the method returns null. Any exception is shown
			/// in a message box. The return value is whatever file held by then, null if the read
			/// itself failed.
			/// </summary>
			private AgamaItemEnvironment OpenAndCheckFile(string filePath, bool acceptImperfectFile ) 
			{
			    AgamaItemEnvironment file = null;
				try
				{
                    List<String> unknownGroupedItemNames;
                    List<String> unbuiltItemNames;
                    //open a CSV file and capture its data lines in a new environment
                    file = AgamaCsv.ReadParameterCsv(
                        filePath,
                        out unknownGroupedItemNames,
                        out unbuiltItemNames);

                    // Either kind of problem rejects the file when imperfect files are not
                    // accepted. Both lists are checked before any warning is shown.
                    if ((unknownGroupedItemNames.Count > 0 || unbuiltItemNames.Count > 0)
                        && !acceptImperfectFile)
                    {
                        MessageBox.Show(
                            String.Format("{0} has errors.  Please open and re-save it to correct them, then try again.",
                            Path.GetFileName(filePath)),
                            "File has errors",
                            MessageBoxButtons.OK);
                        return null;
                    }
                    if (unknownGroupedItemNames.Count > 0)
                    {
                        MessageBox.Show(
                            String.Format("{0} contained the following unknown item records, which have been removed:\n{1}",
                            Path.GetFileName(filePath),
                            String.Join("\n", unknownGroupedItemNames)),
                            "Unknown item records",
                            MessageBoxButtons.OK);
                    }

                    // Missing items are named by their display descriptions, looked up in the
                    // environment's item definition rather than by raw names.
                    if (unbuiltItemNames.Count > 0)
                    {
                        List<String> descrips = new List<string>();
                        foreach (String itemName in unbuiltItemNames)
                        {
                            descrips.Add(file.ItemDef.GetItem(itemName).GetDescriptionDisplayString());
                        }
                        MessageBox.Show(
                            String.Format("{0} did not contain the following items, which have been initialized to their default values:\n{1}",
                            Path.GetFileName(filePath),
                            String.Join("\n",descrips)),
                            "Missing item records",
                            MessageBoxButtons.OK);
                    }
				}
				catch (Exception ex)
				{
					MessageBox.Show(
                        String.Format ("Couldn't open {0}: {1}",Path.GetFileName(filePath),ex.Message),
						"File Open Error", 
						MessageBoxButtons.OK );
				}
                return file;
			}

		    /// <summary>
		    /// Asks for a single file and routes it by the last three characters of the name. "fxf"
		    /// is opened through OpenAndCheckFile and returned with its path. "flg" opens the log
		    /// viewer and returns null. Any other ending, or a cancelled dialog, also returns null.
		    /// </summary>
		    private OpenedFile QueryFileSelection(bool acceptImperfectFile)
		    {
                OpenedFile openedFile = null;

			    openFileDialog1.Multiselect = false;
                openFileDialog1.Title = "Open FlexFit file";
                openFileDialog1.Filter = "FlexFit files (*.fxf)|*.fxf|All files (*.*)|*.*";
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
				{
				    var fileName = openFileDialog1.FileName;
                    var extension = fileName.Substring(fileName.Length - 3, 3);
                    if (extension == "fxf")
				    {
                        openedFile = new OpenedFile();
				        openedFile.File = OpenAndCheckFile(openFileDialog1.FileName, acceptImperfectFile);
				        openedFile.FilePath = openFileDialog1.FileName;
                    }
                    else if (extension == "flg")
                    {
                        ShowLogViewerForFile(openFileDialog1.FileName);
                    }
                }
                return openedFile;
            }

			/// <summary>
			/// Opens a file chosen on disk, accepting imperfect files with warnings, after the
			/// unsaved-changes check.
			/// </summary>
			private void ToolStripMenuItemOpen_Click(object sender, EventArgs e)
			{
			    if (ConfirmFileClose())
			    {
			        var openedFile = QueryFileSelection(true);
			        // A file that failed to open leaves the current one open and stays off the list.
			        if (openedFile != null && openedFile.File != null)
			        {
			            File = openedFile.File;
			            FileName = openedFile.FilePath;
                        // The recent list is updated and saved only when the new file actually
                        // became the current source.
                        mruMenu.AddFile(FileName);
                        mruMenu.SaveToRegistry();
			        }
			    }
            }

			/// <summary>
			/// Writes the local environment to FileName. An untitled source is sent to Save As,
			/// which sets FileName and calls back here. Only IOException is caught and reported. On
			/// that failure Dirty stays set, so closing will still prompt.
			/// </summary>
			private void ToolStripMenuItemSave_Click(object sender, EventArgs e)
			{
				if (File != null)
				{
				    if (FileName == null)
				    {
				        ToolStripMenuItemSaveAs_Click(sender, e);
				        return;
				    }
					try
					{
						AgamaCsv.WriteParameterCsv(FileName, (AgamaItemEnvironment)File);
					}
					catch (IOException ex)
					{
						MessageBox.Show(
							String.Format("Couldn't save {0}: {1}", Path.GetFileName(FileName), ex.Message),
							"File Save Error",
							MessageBoxButtons.OK);
						return;
					}
                    // Cleared only after a successful write.
                    File.Dirty = false;
				}
				else
				{
					toolStripStatusLabelStatus.Text = "Nothing to save";
					ToolStripMenuItemSave.Enabled = false;
				}
			}

			/// <summary>
			/// FileName is assigned before Save runs, so Save takes the write branch instead of
			/// looping back here. The path joins the recent list after the save attempt.
			/// </summary>
			private void ToolStripMenuItemSaveAs_Click(object sender, EventArgs e)
			{
				if (File != null)
				{
					// Seeds the dialog with the current path. It is null for an untitled source.
					saveFileDialog1.FileName = FileName;
					saveFileDialog1.Title = "Save FlexFit file";
					saveFileDialog1.Filter = "FlexFit files (*.fxf)|*.fxf|All files (*.*)|*.*";
					saveFileDialog1.RestoreDirectory = true;
					saveFileDialog1.OverwritePrompt = true;

					if (saveFileDialog1.ShowDialog() == DialogResult.OK)
					{
						FileName = saveFileDialog1.FileName;
						ToolStripMenuItemSave.Enabled = true;
						ToolStripMenuItemSave_Click(sender, e);
                        mruMenu.AddFile(FileName);
                        mruMenu.SaveToRegistry();
					}
				}
				else
				{
					toolStripStatusLabelStatus.Text = "Nothing to save";
					ToolStripMenuItemSaveAs.Enabled = false;
				}
			}

			private void ToolStripMenuItemExit_Click(object sender, EventArgs e)
			{
				this.Close();
            }

			/// <summary>
			/// Opens the write dialog over the local environment. The completion message appears
			/// only when that dialog reports OK.
			/// </summary>
			private void ToolStripMenuItemWriteAgama_Click(object sender, EventArgs e)
			{
				if (File != null)
				{
				    WriteAgamaForm writeAgamaForm = new WriteAgamaForm((AgamaItemEnvironment) File);
					if (writeAgamaForm.ShowDialog() == DialogResult.OK)
					    MessageBox.Show(this, "All items were written successfully.", "Write Complete");
				}
				else
				{
					toolStripStatusLabelStatus.Text = "Nothing to write";
					ToolStripMenuItemWriteAgama.Enabled = false;
				}
			}

			/// <summary>
			/// Closes any online connection before showing the read dialog. For a local file the
			/// cast throws and is ignored. A successful read replaces the source with the
			/// environment read and leaves it untitled. The status text is cleared.
			/// </summary>
			private void ToolStripMenuItemReadAgama_Click(object sender, EventArgs e)
			{
			    if (ConfirmFileClose())
			    {
			        try
			        {
			            ((AgamaConnection)File).Close();
			        }
			        catch
			        {
			            // Ignore this exception, it just means the file couldn't disconnect
			        }
			        ReadAgamaForm readAgamaForm = new ReadAgamaForm();
			        if (readAgamaForm.ShowDialog() == DialogResult.OK)
			        {
			            File = readAgamaForm.Environment;
			            FileName = null;
			            toolStripStatusLabelStatus.Text = "";
			        }
			        else if (File != null && !File.Local)
			        {
			            // The online connection was closed above, so it is opened again.
			            ToolStripMenuItemEditAgamaOnline_Click(sender, e);
			        }
			    }
			}
		#endregion


		#region Group and Item Handling

			/// <summary>
			/// Changing group clears the search text. When the box held text this fires
			/// TextChanged, so the list is rebuilt twice.
			/// </summary>
			private void treeViewGroups_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
			{
				textBoxSearch.Text = "";
				RebuildItemList();
			}

			/// <summary>
			/// Each keystroke rebuilds the whole item list with the selected group and current text
			/// as filters.
			/// </summary>
			private void textBoxSearch_TextChanged(object sender, System.EventArgs e)
			{
				RebuildItemList();
			}

			private void EnableTreeView()
			{
				treeViewGroups.Enabled = true;
			}

			private void DisableTreeView()
			{
				treeViewGroups.Enabled = false;
			}

			private void EnableItemSearch()
			{
				textBoxSearch.Enabled = true;
				labelItemSearch.ForeColor = SystemColors.ControlText;
			}

			private void DisableItemSearch()
			{
				textBoxSearch.Enabled = false;
				labelItemSearch.ForeColor = SystemColors.GrayText;
			}

			/// <summary>
			/// Fills the tree from the current definition inside BeginUpdate/EndUpdate. It then
			/// selects the first node, which fires AfterSelect and thereby builds the item list for
			/// the new source. An empty tree would make Nodes[0] throw.
			/// </summary>
			private void LoadGroupTree()
			{
				treeViewGroups.BeginUpdate();
				
				AgamaCatalogs.PopulateGroupTree(File.ItemDef, ref treeViewGroups);

				treeViewGroups.ExpandAll();
				treeViewGroups.Enabled = true;
				treeViewGroups.EndUpdate();
				treeViewGroups.SelectedNode = treeViewGroups.Nodes[0];
			}

			/// <summary>
			/// Clears the grid, then asks AgamaCatalogs for the item names matching the selected
			/// group and search text. It fetches the items and adds one row per item, each with its
			/// own "Jump to Group" context menu, then sorts by the "Pos" column.
			/// </summary>
			private void RebuildItemList()
			{
			    ItemsGridView.Enabled = true;

				ItemsGridView.Rows.Clear();

			    var itemNames =
			        AgamaCatalogs.GenerateItemList(
			            treeViewGroups.SelectedNode.Name,
			            textBoxSearch.Text,
			            File.ItemDef);

			    IEnumerable<AgamaItem> items;
                
                // Values come from the source itself for local files, or for online sources only
                // when the selected group is a leaf. For an online parent group the items come
                // from the definition, so no values are read and rows are built without them.
                bool includeValue = File.Local || treeViewGroups.SelectedNode.Nodes.Count == 0;
                if (includeValue)
                {
                    items = File.GetItems(itemNames, AgamaOp.NullProgressCallback);
                }
                else
                {
                    items = File.ItemDef.GetItems(itemNames, AgamaOp.NullProgressCallback);
                }
                

                foreach (AgamaItem item in items)
			    {
			        DataGridViewRow dataRow = AgamaCatalogs.GridRowForAgamaItem(item, includeValue);
			        // Each row gets its own menu whose item holds the row in Tag.
			        // ItemContextMenuItemGroupJump_Click reads the row's ItemTag from there.
			        ContextMenuStrip cmsItemContext = new ContextMenuStrip();
			        {
                        ToolStripMenuItem tsmiItemContextMenuItemGroupJump = new ToolStripMenuItem("Jump to &Group");
                        tsmiItemContextMenuItemGroupJump.Tag = dataRow;
                        tsmiItemContextMenuItemGroupJump.Click += ItemContextMenuItemGroupJump_Click;
                        cmsItemContext.Items.Add(tsmiItemContextMenuItemGroupJump);
                    }
                    dataRow.ContextMenuStrip = cmsItemContext;

                    ItemsGridView.Rows.Add(dataRow);
				}

                // Rows are added in fetch order, so this sort sets the displayed order.
                ItemsGridView.Sort(ItemsGridView.Columns["Pos"], ListSortDirection.Ascending);
			}

			private void SetListViewHelpKeyWord( string sKeyWord )
			{
				object objHelpKW    = new Object();
				objHelpKW           = "p" + sKeyWord + ".html";
			}
		#endregion


		#region Helpers

			/// <summary>
			/// Cancels closing when the user declines to discard unsaved local changes.
			/// </summary>
			private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
			{
			    e.Cancel = false;
                if (!ConfirmFileClose()) e.Cancel = true;
			}

			/// <summary>
			/// Start-up state before any source is loaded. Tree, grid and search are disabled,
			/// along with the save, write and rule-check commands. OnFileLoad turns them back on.
			/// </summary>
			private void EnablingPropStartup()
			{
				DisableTreeView();
				//Enable view after upper collection opens a file
				ItemsGridView.Enabled = false;
				DisableItemSearch();
				ToolStripMenuItemCommissioning.Enabled = false;
				ToolStripMenuItemSave.Enabled = false;
				ToolStripMenuItemSaveAs.Enabled = false;
				ToolStripMenuItemWriteAgama.Enabled = false;
				ToolStripMenuItemCheckRules.Enabled = false;
			}

			/// <summary>
			/// Setting the text fires TextChanged, which rebuilds the list unfiltered.
			/// </summary>
			private void buttonClearSearch_Click(object sender, EventArgs e)
			{
                textBoxSearch.Text = "";
			}
		#endregion
			
		private void ToolStripMenuItemCheckRules_Click(object sender, EventArgs e)
		{
		    // The cast requires a local file, which is why this command is disabled for online
		    // sources.
		    var invalidParameters = new List<string>(RulesEngine.CheckRules(((AgamaItemEnvironment)File).GetAllItems()));
			// Failures are listed one per line in a report window. Otherwise a message confirms
			// that all rules pass.
			if (invalidParameters.Count > 0)
			{
				var infoForm = new InformationalForm
				{
					Text = "Rule Check - Bad Parameters",
					Info = string.Join("\n", invalidParameters)
				};
				infoForm.Show();
			}
			else
			{
			    MessageBox.Show("All parameter rules pass", "Rules Pass");
			}
        }

		#region Conversion

			/// <summary>
			/// Converts the open environment to another definition version after the
			/// unsaved-changes check. The result replaces the source untitled, so it must be saved
			/// under a name. The conversion log, with a completion line appended, is shown in a
			/// report window.
			/// </summary>
			private void ToolStripMenuItemConvertVersion_Click(object sender, EventArgs e)
			{
			    if (ConfirmFileClose())
			    {
			        SelVersionForm selVersionForm = new SelVersionForm();
			        if (selVersionForm.ShowDialogIfNeeded() == System.Windows.Forms.DialogResult.OK)
			        {
			            List<String> conversionLog;
			            File = AgamaOp.ConvertVersion(
			                (AgamaItemEnvironment) File,
			                selVersionForm.SelectedVersion,
			                out conversionLog);
			            FileName = null;
			            var conversionDetails = new InformationalForm
			            {
			                Text = @"Conversion Results"
			            };
			            conversionLog.Add("Conversion Complete!");
			            conversionDetails.InfoLines = conversionLog.ToArray();
			            conversionDetails.Show();
			        }
			    }
			}


        #endregion

        /// <summary>
        /// The dialog gets both the source and the grid. The command is enabled only for online
        /// sources.
        /// </summary>
        private void ToolStripMenuItemSetSerialNumber_Click(object sender, EventArgs e)
        {
            new SerialNumForm(File, ItemsGridView).ShowDialog();
        }

        /// <summary>
        /// Replaces the current source with a connection chosen in the dialog. The File setter
        /// closes any previous online connection.
        /// </summary>
        private void ToolStripMenuItemEditAgamaOnline_Click(object sender, EventArgs e)
        {
            if (ConfirmFileClose())
            {
                AgamaSelectForm selConnForm = new AgamaSelectForm();
                if (selConnForm.ShowDialogIfNeeded() == DialogResult.OK)
                {
                    // Assigned before FileName so the status bar switches to the online label.
                    File = selConnForm.SelectedConnection;
                    FileName = null;
                }
            }
        }

        #region Item Context Menu

        private void ItemsGridView_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Mono's grid shows no row menu on right-click, so the row's own menu is shown here.
            // Rows rebuilt by RefreshItemValues have none.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && ItemsGridView.Rows[e.RowIndex].ContextMenuStrip != null)
                ItemsGridView.Rows[e.RowIndex].ContextMenuStrip.Show(Cursor.Position);
        }

        /// <summary>
        /// Reads the row from the menu item's Tag and the ItemTag from the row's Tag. It then
        /// selects the tree node named after the item's first group, which in turn rebuilds the
        /// list for that group.
        /// </summary>
        private void ItemContextMenuItemGroupJump_Click(object sender, EventArgs e)
        {
            ItemTag tag = (ItemTag)((DataGridViewRow)((ToolStripMenuItem)sender).Tag).Tag;
            AgamaItem item = File.GetItem(tag.ItemName);
            SelectGroup(treeViewGroups, treeViewGroups.Nodes, item.Groups[0].Name);
        }

        /// <summary>
        /// Builds a help path of the form &lt;exe
        /// folder&gt;\AgamaEditHelp\AgamaHelp&lt;release&gt;.chm. It opens that file's keyword
        /// index at "&lt;doc number&gt; - &lt;description&gt;". It needs the item to have at least
        /// one document number.
        /// </summary>
        private void ItemContextMenuItemHelpLaunch_Click(object sender, EventArgs e)
        {
            var dir = Path.GetDirectoryName(Application.ExecutablePath);
            var helpFile = string.Format(@"{0}\{1}", dir, @"AgamaEditHelp");

            var helpSpecification = string.Format(@"AgamaHelp{0}.chm", File.ItemDef.ReleaseName);

            string helpFileAndPagePath = string.Format(@"{0}\{1}", helpFile, helpSpecification);

            ItemTag tag = (ItemTag)((DataGridViewRow)((ToolStripMenuItem)sender).Tag).Tag;
            AgamaItem item = File.GetItem(tag.ItemName);
            string docNum = item.DocNum[0];
            string desc = item.Description;
            string searchKeywords = string.Format(@"{0} - {1}", docNum, desc);

            Help.ShowHelp(this, helpFileAndPagePath, HelpNavigator.KeywordIndex, searchKeywords);
        }
        #endregion

        /// <summary>
        /// Depth-first search by node Name. The return ends only the current level and the outer
        /// loops keep going. When several nodes share the name, the last one visited in pre-order
        /// ends up selected.
        /// </summary>
        private void SelectGroup(TreeView treeView, TreeNodeCollection nodes, String name)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Name == name)
                {
                    treeView.SelectedNode = node;
                    return;
                }
                SelectGroup(treeView, node.Nodes, name);
            }
        }

        private void ToolStripMenuItemCurveViewer_Click(object sender, EventArgs e)
        {
            CurveViewerForm curvForm = new CurveViewerForm(File);
            curvForm.ShowDialog();
        }

        /// <summary>
        /// Stores the section choices, then sizes the preview. The height is the screen working
        /// area less 1/25 of it, capped at 800, and the width is 3/4 of the height. For a
        /// 1040-pixel area: 1040 - 41 = 999, capped to 800, so the width is 600.
        /// </summary>
        private void ToolStripMenuItemPrintPreview_Click(object sender, EventArgs e)
        {
            PrintSelectorForm print = new PrintSelectorForm(PrintMetadata, PrintParameters, PrintCurves, PrintServos);
            if (print.ShowDialog() == DialogResult.OK)
            {
                PrintMetadata = print.Metadata;
                PrintParameters = print.Params;
                PrintCurves = print.Curves;
                PrintServos = print.Servos;
                AgamaCatalogs.GetGroupsPrintData(File);
                int screenHeight = SystemInformation.WorkingArea.Height;
                int previewHeight = screenHeight - screenHeight / 25;
                AgamaPrintPreviewDialog.Document = AgamaPrintDocument;
                AgamaPrintPreviewDialog.Height = previewHeight > 800 ? 800 : previewHeight;
                AgamaPrintPreviewDialog.Width = AgamaPrintPreviewDialog.Height * 3 / 4;
                AgamaPrintPreviewDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Measures each cell's rendered width in the given font and graphics. The result lines up
        /// index for index with the input row.
        /// </summary>
        private List<float> ColumnWidths(IEnumerable<String> row, Graphics g, Font font)
        {
            var widths = new List<float>();
            foreach (string col in row)
            {
                widths.Add(g.MeasureString(col, font).Width);
            }
            return widths;
        }

        /// <summary>
        /// Returns the largest width seen at each column index across all rows. Longer rows extend
        /// the list. For example, [[10,20],[15,5,30]] gives [15,20,30].
        /// </summary>
        private List<float> MinColumnWidths(List<List<float>> widths)
        {
            var minWidths = new List<float>();
            foreach (var row in widths)
            {
                for (int i = 0; i < row.Count; i++)
                {
                    if (minWidths.Count <= i)
                    {
                        minWidths.Add(row[i]);
                    }
                    else if (minWidths[i] < row[i])
                    {
                        minWidths[i] = row[i];
                    }
                }
            }
            return minWidths;
        }

        /// <summary>
        /// Builds one table per switch position and fuel, in that nesting order, named
        /// "&lt;fuel&gt; - &lt;position&gt;". Rows are labelled first and values are appended
        /// afterwards: one column per curve name for point and curve-special rows, and one value
        /// for each group-special row.
        /// </summary>
        private List<CurvePrintData> GetCurvesPrintData(CurveAdaptor ca)
        {
            var curvesPrintData = new List<CurvePrintData>();
            for (int posIndex = 0; posIndex < ca.SwitchPositionNames.Length; posIndex++)
            {
                for (int fuelIndex = 0; fuelIndex < ca.FuelNames.Length; fuelIndex++)
                {
                    CurvePrintData curveData = new CurvePrintData();
                    curveData.Name = ca.FuelNames[fuelIndex] + " - " + ca.SwitchPositionNames[posIndex];
                    // The group length item holds the number of curve points for this position and
                    // fuel.
                    int nPt = ca.GetGroupLengthItem(posIndex, fuelIndex).GetInt16Val(0);
                    // Index of the first curve-special row. It skips the point rows and the blank
                    // row after them. With nPt = 3 the layout is rows 0-2 points, row 3 blank, and
                    // off = 4. With no points there is no blank row and off = 0.
                    int off = nPt > 0 ? nPt+1 : 0;
                    for (int i = 0; i < nPt; i++) {
                        var rowValues = new List<String>();
                        rowValues.Add("Point " + (i + 1));
                        curveData.Values.Add(rowValues);
                    }
                    if (nPt > 0) curveData.Values.Add(new List<String>());
                    for (int special = 0; special < ca.CurveSpecialNames.Length; special++)
                    {
                        var specialName = new List<string>();
                        specialName.Add(ca.CurveSpecialNames[special]);
                        curveData.Values.Add(specialName);
                    }

                    // This blank row always separates curve specials from group specials, so the
                    // group-special index below adds 1.
                    curveData.Values.Add(new List<String>());

                    for (int special = 0; special < ca.GroupSpecialNames.Length; special++)
                    {
                        var specialName = new List<string>();
                        specialName.Add(ca.GroupSpecialNames[special]);
                        curveData.Values.Add(specialName);
                    }

                    // Appends each curve's column. Point rows get the value at that point, and
                    // curve-special rows get the property value or "" when this curve lacks it.
                    foreach (String curvName in ca.GetCurveNames())
                    {
                        AgamaItem curveItem = ca.GetCurveItem(curvName, posIndex, fuelIndex);
                        for (int pt = 0; pt < nPt; pt++)
                        {
                            curveData.Values[pt].Add(curveItem.GetValueDisplayString(pt));
                        }
                        for (int i = 0; i < ca.CurveSpecialNames.Length; i++)
                        {
                            if (ca.CurveHasProperty(curvName, ca.CurveSpecialNames[i], posIndex, fuelIndex))
                            {
                                curveData.Values[off + i].Add(
                                    ca.GetSpecialCurveProperty(curvName,
                                        ca.CurveSpecialTagFragments[i],
                                        posIndex, fuelIndex).GetValueDisplayString(0));
                            }
                            else
                            {
                                curveData.Values[off + i].Add("");
                            }
                        }
                    }

                    for (int i = 0; i < ca.GroupSpecialNames.Length; i++)
                    {
                        // Continuing the example with 2 curve specials: rows 4-5 are curve
                        // specials, row 6 is blank, and group special 0 lands on row 4 + 2 + 0 + 1
                        // = 7.
                        int groupSpecialRow = off + ca.CurveSpecialNames.Length + i + 1;
                        curveData.Values[groupSpecialRow].Add(
                            ca.GetSpecialGroupProperty(ca.GroupSpecialTagFragments[i], posIndex, fuelIndex)
                                .GetValueDisplayString(0));
                    }
                    curvesPrintData.Add(curveData);
                }
            }

            return curvesPrintData;
        }


        /// <summary>
        /// Draws at the current cursor and advances it by the font's line height, so consecutive
        /// calls stack lines.
        /// </summary>
        private void PrintText(Graphics g, int left, String text, Font font)
        {
            g.DrawString(text, font, Brushes.Black, left, PrintCursor);
            PrintCursor += font.Height;
        }

        /// <summary>
        /// Centres horizontally within bounds. With left 100, right 700 and a 200-wide text, x =
        /// 100 + (600 - 200) / 2 = 300.
        /// </summary>
        private void PrintTextCentered(Graphics g, Rectangle bounds, String text, Font font)
        {
            SizeF size = g.MeasureString(text, font);

            PrintText(g, (int)(bounds.Left + ((bounds.Right - bounds.Left) - size.Width)/2), text, font);
        }

        /// <summary>
        /// Draws wrapped text from the cursor into the rest of bounds, then advances the cursor by
        /// the measured wrapped height.
        /// </summary>
        private void PrintBlock(Graphics g, Rectangle bounds, String text, Font font)
        {
            SizeF size = g.MeasureString(text, font, bounds.Right - bounds.Left);

            var textBox = bounds;
            textBox.Location = new Point(textBox.Location.X, (int) PrintCursor);
            textBox.Height = bounds.Height - (int) PrintCursor;
            g.DrawString(text, font, Brushes.Black, textBox);

            PrintCursor += size.Height;
        }


        /// <summary>
        /// Called once per page by the print system. Page 0 rebuilds all print data and column
        /// widths from the current File and may draw the metadata block. Every page draws the
        /// footer, then prints the current section as far as it fits. Finishing a section only
        /// switches PrintSection, and since HasMorePages stays true the next section starts on a
        /// new page.
        /// </summary>
        private void AgamaPrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;

            float dataMargin = 10;

            // Assumed true until the section logic reaches eNone.
            e.HasMorePages = true;

            // Page 0 is the start of a run, both in preview and in real printing. Counters are
            // reset and data is reloaded, so each run reflects the file as it is now.
            if (PrintPageNumber == 0)
            {
                GroupsPrintData = AgamaCatalogs.GetGroupsPrintData(File);
                PrintGroupNumber = 0;
                PrintGroupRow = 0;
                PrintCurveNumber = 0;

                PrintCurveAdaptor = new CurveAdaptor(File);
                PrintServoData.GetServoData(File);

                PrintCurvesData = GetCurvesPrintData(PrintCurveAdaptor);

                // If every section is switched off this yields eNone, and the run ends after the
                // first page.
                PrintSection = GetNextPrintSection(PrintSectionEnum.eStart);
                PrintCursor = e.MarginBounds.Top;

                // Calculate params / metadata column widths:
                var rowWidths = new List<List<float>>();
                foreach (GroupPrintData groupPrintData in GroupsPrintData)
                {
                    foreach (var row in groupPrintData.Rows)
                    {
                        rowWidths.Add(ColumnWidths(row, g, PrintFont));
                    }
                }
                // One width list for all parameter groups, so their columns line up with each
                // other.
                PrintGroupColumnWidths = MinColumnWidths(rowWidths);

                // Calculate curve column widths:
                rowWidths.Clear();
                // The empty first header sits over the row-label column. Headers are measured in
                // the small bold font and cells in the small font, and the wider of the two sets
                // each column width.
                List<String> curvCols = new List<string>(new String[] { "" });
                curvCols.AddRange(PrintCurveAdaptor.GetCurveNames());
                rowWidths.Add(ColumnWidths(curvCols, g, PrintHeaderFontSmall));
                foreach (CurvePrintData curveData in PrintCurvesData)
                {
                    foreach (var row in curveData.Values)
                    {
                        rowWidths.Add(ColumnWidths(row, g, PrintFontSmall));
                    }
                }
                PrintCurveColumnWidths = MinColumnWidths(rowWidths);

                // Calculate servo column widths:
                rowWidths.Clear();
                // Servo column widths come from the header texts alone.
                rowWidths.Add(ColumnWidths(PrintServoData.ServoColumnHeaders, g, PrintFontSmall));
                PrintServoColumnWidths = MinColumnWidths(rowWidths);

                rowWidths.Clear();

                // Metadata appears only on the first page, above the title lines. The serial
                // number row is always present. Unit, name, location, file, comment and the save
                // date, when non-empty, are shown only for local files.
                if (PrintMetadata)
                {
                    var mData = new List<List<String>>();

                    mData.Add(new List<string>(new string[] { "S/N: ", AgamaOp.GetSerialNumber(File) }));
                    if (File.Local)
                    {
                        var envFile = (AgamaItemEnvironment) File;
                        mData.Add(new List<string>(new string[] { "Unit:", envFile.Unit }));
                        mData.Add(new List<string>(new string[] { "Name:", envFile.Name }));
                        mData.Add(new List<string>(new string[] { "Location:", envFile.Location }));
                        mData.Add(new List<string>(new string[] { "File:", FileName == null ? "(Untitled)" : FileName }));
                        if (envFile.Date != "")
                        {
                            mData.Add(new List<string>(new String[] {"Date Saved:", envFile.Date}));
                        }
                        mData.Add(new List<string>(new string[] {"Comment:", envFile.Comment}));
                    }
                    foreach (List<string> row in mData)
                    {
                        rowWidths.Add(ColumnWidths(row, g, PrintFont));
                    }
                    List<float> mdataWidths = MinColumnWidths(rowWidths);

                    PrintTextCentered(g, e.MarginBounds, "FlexFit", PrintDocHeaderProductFont);
                    PrintTextCentered(g, e.MarginBounds, "WelneRio, Exampleville", PrintDocHeaderCompanyFont);
                    PrintTextCentered(g, e.MarginBounds, "welnerio.com", PrintDocHeaderURLFont);
                    PrintTextCentered(g, e.MarginBounds, "", PrintDocHeaderURLFont);
                    PrintTextCentered(g, e.MarginBounds, "Configuration Data", PrintDocHeaderFont);
                    PrintTextCentered(g, e.MarginBounds, "", PrintHeaderFont);

                    float lineHeight = PrintFont.GetHeight(g);
                    foreach (List<string> row in mData)
                    {
                        float x = e.MarginBounds.Left;
                        float rowHeight = lineHeight;
                        for (int col = 0; col < row.Count; col++)
                        {
                            float allowWidth = e.MarginBounds.Right - x;
                            SizeF rectSize = g.MeasureString(row[col], PrintFont, (int) allowWidth);
                            // A row grows only for a cell that wraps to at least two lines. With a
                            // 16-unit line, a comment measuring 48 makes the row 48 tall. A
                            // single-line cell leaves it at 16.
                            if ((rectSize.Height >= lineHeight*2) && rectSize.Height > rowHeight)
                            {
                                rowHeight = rectSize.Height;
                            }
                            g.DrawString(row[col], PrintFont, Brushes.Black,
                                new RectangleF(x, PrintCursor, allowWidth, e.MarginBounds.Bottom - PrintCursor));
                            // The value column starts after the widest label plus the 10-unit gap,
                            // for example left + width("Date Saved:") + 10.
                            x += mdataWidths[col] + dataMargin;
                        }
                        PrintCursor += rowHeight;
                    }
                    // One blank line separates the metadata from the first section.
                    PrintCursor += lineHeight;
                }
            }


            const String docTitle = "";
            SizeF titleSize = g.MeasureString(DisplayName, PrintFont);
            g.DrawString(docTitle, PrintFont, Brushes.Black,
                (e.PageBounds.Right - titleSize.Width) / 2,
                (e.MarginBounds.Top - titleSize.Height) / 2);


            // Footer "<display name>: Page N", centred in the bottom margin. With margin bottom
            // 1000, page bottom 1100 and a 16-high text, y = 1000 + (100 - 16) / 2 = 1042.
            String pageNumber = DisplayName + @": Page " + (PrintPageNumber + 1);
            SizeF pageNumberSize = g.MeasureString(pageNumber, PrintFont);
            g.DrawString(pageNumber, PrintFont, Brushes.Black,
                (e.PageBounds.Right - pageNumberSize.Width) / 2,
                e.MarginBounds.Bottom + ((e.PageBounds.Bottom - e.MarginBounds.Bottom) - pageNumberSize.Height) / 2);


            switch (PrintSection)
            {
                case PrintSectionEnum.eParameters:
                    // A group is printed only if it fits whole: 1.5 header heights plus (rows +
                    // 0.5) lines. For example, with 6 rows, a 16 px line and an 18 px header it
                    // needs 27 + 104 = 131 px below the cursor; otherwise it moves to the next
                    // page. On a fresh page a group is started anyway, and one longer than the
                    // page goes on, under its header again, on the pages after.
                    while (PrintGroupNumber < GroupsPrintData.Count &&
                           (e.MarginBounds.Bottom > (PrintCursor +
                                                    PrintFont.GetHeight(g) * (0.5 + GroupsPrintData[PrintGroupNumber].Rows.Count) +
                                                    1.5 * PrintHeaderFont.GetHeight(g)) ||
                            PrintCursor == e.MarginBounds.Top))
                    {
                        // Print headers
                        String headerText = String.Join(" > ", GroupsPrintData[PrintGroupNumber].HeaderPath);
                        SizeF headerSize = g.MeasureString(headerText, PrintHeaderFont);
                        g.DrawString(headerText, PrintHeaderFont, Brushes.Black, e.MarginBounds.Left, PrintCursor);
                        PrintCursor += headerSize.Height;

                        PrintCursor += headerSize.Height / 4;
                        g.DrawLine(Pens.Black,
                            e.MarginBounds.Left, PrintCursor,
                            e.MarginBounds.Right, PrintCursor);
                        PrintCursor += headerSize.Height / 4;

                        // Resumes at PrintGroupRow, so a group split across pages continues where
                        // the previous page stopped.
                        for (; PrintGroupRow < GroupsPrintData[PrintGroupNumber].Rows.Count; PrintGroupRow++)
                        {
                            // Stops before a row whose bottom would pass the margin, leaving
                            // PrintGroupRow pointing at it for the next page.
                            if (PrintCursor + PrintFont.GetHeight(g) > e.MarginBounds.Bottom)
                                break;
                            List<String> dataRow = GroupsPrintData[PrintGroupNumber].Rows[PrintGroupRow];
                            // Rows are indented to 1.5 times the left margin, for example x = 150
                            // with a 100-unit margin.
                            float columnX = e.MarginBounds.Left * 1.5f;
                            for (int i = 0; i < dataRow.Count; i++)
                            {
                                g.DrawString(dataRow[i], PrintFont, Brushes.Black, columnX, PrintCursor);
                                columnX += PrintGroupColumnWidths[i] + dataMargin;
                            }
                            PrintCursor += PrintFont.GetHeight(g);
                        }
                        // An unfinished group ends the page. The next page starts at the top,
                        // where the fit test always lets it continue.
                        if (PrintGroupRow < GroupsPrintData[PrintGroupNumber].Rows.Count)
                            break;
                        PrintGroupRow = 0;
                        PrintGroupNumber++;
                        // Half a line of space between groups.
                        PrintCursor += PrintFont.GetHeight(g) / 2;
                    }
                    // Only when every group is printed does the section advance. Otherwise the
                    // next page stays in eParameters.
                    if (PrintGroupNumber >= GroupsPrintData.Count)
                        PrintSection = GetNextPrintSection(PrintSection);
                    break;

                case PrintSectionEnum.eCurves:
                    // A curve table is printed only if its heading, column header row and all
                    // value rows fit below the cursor. For example, with an 18 heading, a 14 small
                    // header (21 for 1.5 of them) and 10 rows of 12, it needs 159 units. Otherwise
                    // it waits for the next page, since tables are never split.
                    while (PrintCurveNumber < PrintCurvesData.Count &&
                           e.MarginBounds.Bottom > (PrintCursor +
                                                    PrintHeaderFont.GetHeight(g) + PrintHeaderFontSmall.GetHeight(g)*1.5 +
                                                    PrintCurvesData[PrintCurveNumber].Values.Count * PrintFontSmall.GetHeight(g)))
                    {
                        // Print header
                        SizeF nameSize = g.MeasureString(PrintCurvesData[PrintCurveNumber].Name, PrintHeaderFont);
                        g.DrawString(PrintCurvesData[PrintCurveNumber].Name, PrintHeaderFont, Brushes.Black,
                            e.MarginBounds.Left, PrintCursor);
                        PrintCursor += nameSize.Height * 5 / 4;

                        g.DrawLine(Pens.Black,
                            e.MarginBounds.Left, PrintCursor,
                            e.MarginBounds.Right, PrintCursor);
                        PrintCursor += nameSize.Height / 4;

                        List<String> curvCols = new List<String>(new string[] { "" });
                        curvCols.AddRange(PrintCurveAdaptor.GetCurveNames());
                        float columnX = e.MarginBounds.Left;
                        for (int i = 0; i < curvCols.Count; i++)
                        {
                            float width = g.MeasureString(curvCols[i], PrintHeaderFontSmall).Width;
                            // Right-aligns each header within its column width. The offset is the
                            // column width minus the text width.
                            float offset = PrintCurveColumnWidths[i] - width;
                            g.DrawString(curvCols[i], PrintHeaderFontSmall, Brushes.Black,
                                columnX + offset, PrintCursor);
                            columnX += PrintCurveColumnWidths[i] + dataMargin;
                        }
                        PrintCursor += PrintHeaderFontSmall.GetHeight(g);

                        for (int row = 0; row < PrintCurvesData[PrintCurveNumber].Values.Count; row++)
                        {
                            columnX = e.MarginBounds.Left;
                            for (int col = 0; col < PrintCurvesData[PrintCurveNumber].Values[row].Count; col++)
                            {
                                float width =
                                    g.MeasureString(PrintCurvesData[PrintCurveNumber].Values[row][col],
                                        PrintFontSmall).Width;
                                // The row-label column is left-aligned and value columns are
                                // right-aligned to the measured widths.
                                float offset = col == 0 ? 0 : PrintCurveColumnWidths[col] - width;
                                g.DrawString(PrintCurvesData[PrintCurveNumber].Values[row][col], PrintFontSmall,
                                    Brushes.Black, columnX + offset, PrintCursor);
                                columnX += PrintCurveColumnWidths[col] + dataMargin;
                            }
                            PrintCursor += PrintFontSmall.GetHeight(g);
                        }
                        // Two blank small lines between curve tables.
                        PrintCursor += 2*PrintFontSmall.GetHeight(g);
                        PrintCurveNumber++;
                    }
                    if (PrintCurveNumber >= PrintCurvesData.Count)
                        PrintSection = GetNextPrintSection(PrintSection);
                    break;
                // The servo table is drawn in full on the page where this section is reached, with
                // no fit test. The section then advances.
                case PrintSectionEnum.eServos:
                    // Print header
                    SizeF servoSize = g.MeasureString(PrintServoData.Description, PrintHeaderFont);
                    g.DrawString(PrintServoData.Description, PrintHeaderFont, Brushes.Black,
                        e.MarginBounds.Left, PrintCursor);
                    PrintCursor += servoSize.Height*5/4;

                    g.DrawLine(Pens.Black,
                        e.MarginBounds.Left, PrintCursor,
                        e.MarginBounds.Right, PrintCursor);
                    PrintCursor += servoSize.Height/4;


                    float colPos = e.MarginBounds.Left;
                    for (int i = 0; i < PrintServoData.ServoColumnHeaders.Count; i++)
                    {
                        float width = g.MeasureString(PrintServoData.ServoColumnHeaders[i], PrintHeaderFontSmall).Width;
                        float offset = PrintServoColumnWidths[i] - width;
                        g.DrawString(PrintServoData.ServoColumnHeaders[i], PrintHeaderFontSmall, Brushes.Black,
                            colPos + offset, PrintCursor);
                        colPos += PrintServoColumnWidths[i] + dataMargin;
                    }
                    PrintCursor += PrintHeaderFontSmall.GetHeight(g);

                    foreach (var row in PrintServoData.Values)
                    {
                        colPos = e.MarginBounds.Left;
                        for (int i = 0; i < row.Count; i++)
                        {
                            float width = g.MeasureString(row[i], PrintFontSmall).Width;
                            float offset = i == 0 ? 0 : PrintServoColumnWidths[i] - width;
                            g.DrawString(row[i], PrintFontSmall, Brushes.Black,
                                        colPos + offset, PrintCursor);
                            colPos += PrintServoColumnWidths[i] + dataMargin;
                        }
                        PrintCursor += PrintFontSmall.GetHeight(g);
                    }

                    PrintSection = GetNextPrintSection(PrintSection);
                    break;
            }

            // Only the eNone section ends the document.
            if (PrintSection == PrintSectionEnum.eNone)
                e.HasMorePages = false;


            // Each further page starts at the top margin.
            if (e.HasMorePages)
            {
                PrintPageNumber++;
                PrintCursor = e.MarginBounds.Top;
            }
            else
            {
                // Resetting to 0 makes the next run, such as a print after a preview, reload
                // everything on its first page.
                PrintPageNumber = 0;
            }
        }

        /// <summary>
        /// Returns the first enabled section after the given one, in order parameters, curves,
        /// servos, or eNone. For example, with only curves enabled: eStart gives eCurves, and
        /// eCurves gives eNone.
        /// </summary>
        private PrintSectionEnum GetNextPrintSection(PrintSectionEnum CurrentSection)
        {
            PrintSectionEnum nextSection = PrintSectionEnum.eNone;
            switch (CurrentSection)
            {
                case PrintSectionEnum.eStart:
                    if (PrintParameters) nextSection = PrintSectionEnum.eParameters;
                    else if (PrintCurves) nextSection = PrintSectionEnum.eCurves;
                    else if (PrintServos) nextSection = PrintSectionEnum.eServos;
                    break;
                case PrintSectionEnum.eParameters:
                    if (PrintCurves) nextSection = PrintSectionEnum.eCurves;
                    else if (PrintServos) nextSection = PrintSectionEnum.eServos;
                    break;
                case PrintSectionEnum.eCurves:
                    if (PrintServos) nextSection = PrintSectionEnum.eServos;
                    break;
            }
            return nextSection;
        }

        /// <summary>
        /// Stores the section choices, then shows the printer dialog. Print runs PrintPage once per
        /// page until HasMorePages is false.
        /// </summary>
        private void ToolStripMenuItemPrint_Click(object sender, EventArgs e)
        {
            PrintSelectorForm print = new PrintSelectorForm(PrintMetadata, PrintParameters, PrintCurves, PrintServos);
            if (print.ShowDialog() == DialogResult.OK)
            {
                PrintMetadata = print.Metadata;
                PrintParameters = print.Params;
                PrintCurves = print.Curves;
                PrintServos = print.Servos;
                AgamaPrintDialog.Document = AgamaPrintDocument;
                if (AgamaPrintDialog.ShowDialog() == DialogResult.OK)
                {
                    AgamaPrintDocument.Print();
                }
            }
        }

        /// <summary>
        /// Copies the local environment's unit, name, location and comment into the dialog and
        /// writes them back only on OK. Online sources are ignored.
        /// </summary>
        private void ToolStripMenuItemProperties_Click(object sender, EventArgs e)
        {
            if (File.Local)
            {
                var localFile = (AgamaItemEnvironment) File;
                MetadataForm form = new MetadataForm();
                form.FileUnit = localFile.Unit;
                form.FileName = localFile.Name;
                form.FileLocation = localFile.Location;
                form.FileComment = localFile.Comment;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    localFile.Unit = form.FileUnit;
                    localFile.Name = form.FileName;
                    localFile.Location = form.FileLocation;
                    localFile.Comment = form.FileComment;
                }
            }
        }

        /// <summary>
        /// Commits any cell edit still in progress when the menu closes, so the command chosen
        /// works with the committed value.
        /// </summary>
        private void menuStrip1_MenuDeactivate(object sender, EventArgs e)
        {
            ItemsGridView.EndEdit();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the servo viewer modally over the current source.
        /// </summary>
        private void ToolStripMenuItemServoViewer_Click(object sender, EventArgs e)
        {
            ServoViewerForm servoForm = new ServoViewerForm(File);
            servoForm.ShowDialog();
        }

        /// <summary>
        /// Called by the recent-files menu with the entry's index and path. Declining the
        /// unsaved-changes prompt leaves both the list and the current file unchanged.
        /// </summary>
        private void OnMruFile(int number, String filename)
        {
            if (!ConfirmFileClose())
                return;
            OpenedFile openedFile = new OpenedFile();
            openedFile.File = OpenAndCheckFile(filename, true);
            // An entry that fails to open is removed from the list, and the current file stays
            // open. One that opens moves to the top. Either way the list is saved.
            if (openedFile.File == null)
            {
                mruMenu.RemoveFile(number);
            }
            else
            {
                mruMenu.SetFirstFile(number);
                File = openedFile.File;
                FileName = filename;
            }
            mruMenu.SaveToRegistry();
        }

        /// <summary>
        /// Reads logs over a connection. If the current source is online, that connection is used
        /// and left open. Otherwise the user picks one, which is closed once the read dialog ends.
        /// The log viewer opens only when the read dialog returns OK.
        /// </summary>
        private void ToolStripMenuItemReadLogsFromFlexFit_Click(Object sender, EventArgs e)
        {
            AgamaConnection conn = null;
            bool closeConnAfterFinished = true;

            try
            {
                // The as cast yields null for a local file instead of throwing, so the selection
                // dialog below handles that case.
                conn = File as AgamaConnection;
                closeConnAfterFinished = false;
            }
            catch (Exception) { }
            
            if (conn == null)
            {
                AgamaSelectForm selConnForm = new AgamaSelectForm();
                if (selConnForm.ShowDialogIfNeeded() == DialogResult.OK)
                {
                    conn = selConnForm.SelectedConnection;
                    closeConnAfterFinished = true;
                }
            }

            if (conn != null)
            {
                ReadLogsForm form = new ReadLogsForm(conn);
                form.ShowDialog();
                // Closed before showing the viewer. The read results are already held by the form.
                if (closeConnAfterFinished) conn.Close();

                if (form.DialogResult == DialogResult.OK)
                {
                    LockoutSnapshot[] snaps = form.LockoutSnapshots;
                    EventRecord[] events = form.EventRecords;
                    LogViewerForm logForm = new LogViewerForm(snaps, events, null);
                    logForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Reads a flat log file (.flg) from disk and displays it in the log viewer
        /// </summary>
        /// <param name="fileName">Path to file to open</param>
        private void ShowLogViewerForFile(String fileName)
        {
            try
            {
                // The tuple's first item holds the lockout snapshots and the second the event
                // records. Any read or parse exception is reported as an open error.
                var contents = AgamaCsv.ReadLogCsv(fileName);
                LockoutSnapshot[] snapshots = contents.Item1;
                EventRecord[] events = contents.Item2;
                LogViewerForm viewer = new LogViewerForm(snapshots, events, fileName);
                viewer.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    String.Format("Couldn't open {0}: {1}", Path.GetFileName(fileName), ex.Message),
                    "File Open Error",
                    MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Shares openFileDialog1 with QueryFileSelection, so every setting it needs is reassigned
        /// here, including the log-file filter.
        /// </summary>
        private void ToolStripMenuItemOpenLog_Click(object sender, EventArgs e)
        {
            openFileDialog1.Multiselect = false;
            openFileDialog1.Title = "Open FlexFit file";
            openFileDialog1.Filter = "FlexFit logs (*.flg)|*.flg|All files (*.*)|*.*";
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                ShowLogViewerForFile(openFileDialog1.FileName);
            }
        }

        #region Windows Form Designer generated code
            /// <summary>
			/// Clean up any resources being used.
			/// </summary>
			protected override void Dispose( bool disposing )
			{
				// Releases the components container, which owns designer-created components such
				// as the tooltip, before the base form disposes its controls.
				if( disposing )
				{
					if (components != null) 
					{
						components.Dispose();
					}
				}
				base.Dispose( disposing );
			}
			
			/// <summary>
			/// Designer layout. It builds the menus and status bar and wires every click,
			/// selection, text-change, print-page and closing handler used above. Save, Save As,
			/// write, print, properties, recent files, grid and search start disabled, and the
			/// commissioning menu is hidden.
			/// </summary>
			private void InitializeComponent()
			{
            this.components = new System.ComponentModel.Container();
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemNew = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemOpenLogs = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemSave = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemPrintPreview = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemRecentFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemAgama = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemWriteAgama = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemReadAgama = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemReadLogsFromFlexFit = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemEditAgamaOnline = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemServoViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemCurveViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemLogViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemCheckRules = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemSetSerialNumber = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemConvertVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemCompareFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemCommissioning = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelCsv = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.panelLeft = new System.Windows.Forms.Panel();
            this.treeViewGroups = new System.Windows.Forms.TreeView();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.labelItemSearch = new System.Windows.Forms.Label();
            this.panelCenter = new System.Windows.Forms.Panel();
            this.ItemsGridView = new System.Windows.Forms.DataGridView();
            this.buttonClearSearch = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.AgamaPrintPreviewDialog = new System.Windows.Forms.PrintPreviewDialog();
            this.AgamaPrintDocument = new System.Drawing.Printing.PrintDocument();
            this.AgamaPrintDialog = new System.Windows.Forms.PrintDialog();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panelLeft.SuspendLayout();
            this.panelCenter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ItemsGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFile,
            this.ToolStripMenuItemAgama,
            this.ToolStripMenuItemTools,
            this.ToolStripMenuItemCommissioning});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(907, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.MenuDeactivate += new System.EventHandler(this.menuStrip1_MenuDeactivate);
            // 
            // toolStripMenuItemFile
            // 
            this.toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemNew,
            this.ToolStripMenuItemOpen,
            this.ToolStripMenuItemOpenLogs,
            this.ToolStripMenuItemSave,
            this.ToolStripMenuItemSaveAs,
            this.toolStripSeparator1,
            this.ToolStripMenuItemPrintPreview,
            this.ToolStripMenuItemPrint,
            this.toolStripSeparator3,
            this.ToolStripMenuItemProperties,
            this.toolStripSeparator5,
            this.ToolStripMenuItemRecentFiles,
            this.toolStripSeparator4,
            this.ToolStripMenuItemExit});
            this.toolStripMenuItemFile.Name = "toolStripMenuItemFile";
            this.toolStripMenuItemFile.Size = new System.Drawing.Size(37, 20);
            this.toolStripMenuItemFile.Text = "&File";
            this.toolStripMenuItemFile.ToolTipText = "File Menu";
            // 
            // ToolStripMenuItemNew
            // 
            this.ToolStripMenuItemNew.Name = "ToolStripMenuItemNew";
            this.ToolStripMenuItemNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.ToolStripMenuItemNew.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemNew.Text = "&New";
            this.ToolStripMenuItemNew.ToolTipText = "Start new edit session";
            this.ToolStripMenuItemNew.Click += new System.EventHandler(this.ToolStripMenuItemNew_Click);
            // 
            // ToolStripMenuItemOpen
            // 
            this.ToolStripMenuItemOpen.Name = "ToolStripMenuItemOpen";
            this.ToolStripMenuItemOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.ToolStripMenuItemOpen.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemOpen.Text = "&Open Configuration";
            this.ToolStripMenuItemOpen.ToolTipText = "Open File";
            this.ToolStripMenuItemOpen.Click += new System.EventHandler(this.ToolStripMenuItemOpen_Click);
            // 
            // ToolStripMenuItemOpenLogs
            // 
            this.ToolStripMenuItemOpenLogs.Name = "ToolStripMenuItemOpenLogs";
            this.ToolStripMenuItemOpenLogs.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemOpenLogs.Text = "Open Logs";
            this.ToolStripMenuItemOpenLogs.ToolTipText = "Open Log File";
            this.ToolStripMenuItemOpenLogs.Click += new System.EventHandler(this.ToolStripMenuItemOpenLog_Click);
            // 
            // ToolStripMenuItemSave
            // 
            this.ToolStripMenuItemSave.Enabled = false;
            this.ToolStripMenuItemSave.Name = "ToolStripMenuItemSave";
            this.ToolStripMenuItemSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.ToolStripMenuItemSave.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemSave.Text = "&Save ";
            this.ToolStripMenuItemSave.ToolTipText = "Save CSV File";
            this.ToolStripMenuItemSave.Click += new System.EventHandler(this.ToolStripMenuItemSave_Click);
            // 
            // ToolStripMenuItemSaveAs
            // 
            this.ToolStripMenuItemSaveAs.Enabled = false;
            this.ToolStripMenuItemSaveAs.Name = "ToolStripMenuItemSaveAs";
            this.ToolStripMenuItemSaveAs.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.S)));
            this.ToolStripMenuItemSaveAs.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemSaveAs.Text = "Save &As...";
            this.ToolStripMenuItemSaveAs.ToolTipText = "Name and save CSV File";
            this.ToolStripMenuItemSaveAs.Click += new System.EventHandler(this.ToolStripMenuItemSaveAs_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(220, 6);
            // 
            // ToolStripMenuItemPrintPreview
            // 
            this.ToolStripMenuItemPrintPreview.Enabled = false;
            this.ToolStripMenuItemPrintPreview.Name = "ToolStripMenuItemPrintPreview";
            this.ToolStripMenuItemPrintPreview.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemPrintPreview.Text = "Print Pre&view...";
            this.ToolStripMenuItemPrintPreview.Click += new System.EventHandler(this.ToolStripMenuItemPrintPreview_Click);
            // 
            // ToolStripMenuItemPrint
            // 
            this.ToolStripMenuItemPrint.Enabled = false;
            this.ToolStripMenuItemPrint.Name = "ToolStripMenuItemPrint";
            this.ToolStripMenuItemPrint.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemPrint.Text = "&Print...";
            this.ToolStripMenuItemPrint.Click += new System.EventHandler(this.ToolStripMenuItemPrint_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(220, 6);
            // 
            // ToolStripMenuItemProperties
            // 
            this.ToolStripMenuItemProperties.Enabled = false;
            this.ToolStripMenuItemProperties.Name = "ToolStripMenuItemProperties";
            this.ToolStripMenuItemProperties.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemProperties.Text = "FlexFit &Info...";
            this.ToolStripMenuItemProperties.Click += new System.EventHandler(this.ToolStripMenuItemProperties_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(220, 6);
            // 
            // ToolStripMenuItemRecentFiles
            // 
            this.ToolStripMenuItemRecentFiles.Enabled = false;
            this.ToolStripMenuItemRecentFiles.Name = "ToolStripMenuItemRecentFiles";
            this.ToolStripMenuItemRecentFiles.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemRecentFiles.Text = "Recent Files";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(220, 6);
            // 
            // ToolStripMenuItemExit
            // 
            this.ToolStripMenuItemExit.Name = "ToolStripMenuItemExit";
            this.ToolStripMenuItemExit.Size = new System.Drawing.Size(223, 22);
            this.ToolStripMenuItemExit.Text = "E&xit";
            this.ToolStripMenuItemExit.ToolTipText = "Exit application";
            this.ToolStripMenuItemExit.Click += new System.EventHandler(this.ToolStripMenuItemExit_Click);
            // 
            // ToolStripMenuItemAgama
            // 
            this.ToolStripMenuItemAgama.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemWriteAgama,
            this.ToolStripMenuItemReadAgama,
            this.ToolStripMenuItemReadLogsFromFlexFit,
            this.ToolStripMenuItemEditAgamaOnline});
            this.ToolStripMenuItemAgama.Name = "ToolStripMenuItemAgama";
            this.ToolStripMenuItemAgama.Size = new System.Drawing.Size(52, 20);
            this.ToolStripMenuItemAgama.Text = "F&lexFit";
            this.ToolStripMenuItemAgama.ToolTipText = "Agama Menu";
            // 
            // ToolStripMenuItemWriteAgama
            // 
            this.ToolStripMenuItemWriteAgama.Enabled = false;
            this.ToolStripMenuItemWriteAgama.Name = "ToolStripMenuItemWriteAgama";
            this.ToolStripMenuItemWriteAgama.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W)));
            this.ToolStripMenuItemWriteAgama.Size = new System.Drawing.Size(283, 22);
            this.ToolStripMenuItemWriteAgama.Text = "&Write Configuration to FlexFit";
            this.ToolStripMenuItemWriteAgama.ToolTipText = "Write Items to Agama";
            this.ToolStripMenuItemWriteAgama.Click += new System.EventHandler(this.ToolStripMenuItemWriteAgama_Click);
            // 
            // ToolStripMenuItemReadAgama
            // 
            this.ToolStripMenuItemReadAgama.Name = "ToolStripMenuItemReadAgama";
            this.ToolStripMenuItemReadAgama.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.ToolStripMenuItemReadAgama.Size = new System.Drawing.Size(283, 22);
            this.ToolStripMenuItemReadAgama.Text = "&Read Configuration from FlexFit";
            this.ToolStripMenuItemReadAgama.ToolTipText = "Read Items from Agama";
            this.ToolStripMenuItemReadAgama.Click += new System.EventHandler(this.ToolStripMenuItemReadAgama_Click);
            // 
            // ToolStripMenuItemReadLogsFromFlexFit
            // 
            this.ToolStripMenuItemReadLogsFromFlexFit.Name = "ToolStripMenuItemReadLogsFromFlexFit";
            this.ToolStripMenuItemReadLogsFromFlexFit.Size = new System.Drawing.Size(283, 22);
            this.ToolStripMenuItemReadLogsFromFlexFit.Text = "Read &Logs from FlexFit";
            this.ToolStripMenuItemReadLogsFromFlexFit.Click += new System.EventHandler(this.ToolStripMenuItemReadLogsFromFlexFit_Click);
            // 
            // ToolStripMenuItemEditAgamaOnline
            // 
            this.ToolStripMenuItemEditAgamaOnline.Name = "ToolStripMenuItemEditAgamaOnline";
            this.ToolStripMenuItemEditAgamaOnline.Size = new System.Drawing.Size(283, 22);
            this.ToolStripMenuItemEditAgamaOnline.Text = "Edit FlexFit &Online";
            this.ToolStripMenuItemEditAgamaOnline.Click += new System.EventHandler(this.ToolStripMenuItemEditAgamaOnline_Click);
            // 
            // ToolStripMenuItemTools
            // 
            this.ToolStripMenuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemServoViewer,
            this.ToolStripMenuItemCurveViewer,
            this.ToolStripMenuItemLogViewer,
            this.ToolStripMenuItemCheckRules,
            this.ToolStripMenuItemSetSerialNumber,
            this.ToolStripMenuItemConvertVersion,
            this.ToolStripMenuItemCompareFiles});
            this.ToolStripMenuItemTools.Name = "ToolStripMenuItemTools";
            this.ToolStripMenuItemTools.Size = new System.Drawing.Size(48, 20);
            this.ToolStripMenuItemTools.Text = "&Tools";
            // 
            // ToolStripMenuItemServoViewer
            // 
            this.ToolStripMenuItemServoViewer.Enabled = false;
            this.ToolStripMenuItemServoViewer.Name = "ToolStripMenuItemServoViewer";
            this.ToolStripMenuItemServoViewer.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemServoViewer.Text = "&Servo Viewer";
            this.ToolStripMenuItemServoViewer.Click += new System.EventHandler(this.ToolStripMenuItemServoViewer_Click);
            // 
            // ToolStripMenuItemCurveViewer
            // 
            this.ToolStripMenuItemCurveViewer.Enabled = false;
            this.ToolStripMenuItemCurveViewer.Name = "ToolStripMenuItemCurveViewer";
            this.ToolStripMenuItemCurveViewer.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemCurveViewer.Text = "&Curve Viewer";
            this.ToolStripMenuItemCurveViewer.Click += new System.EventHandler(this.ToolStripMenuItemCurveViewer_Click);
            // 
            // ToolStripMenuItemLogViewer
            // 
            this.ToolStripMenuItemLogViewer.Name = "ToolStripMenuItemLogViewer";
            this.ToolStripMenuItemLogViewer.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemLogViewer.Text = "Log Viewer";
            this.ToolStripMenuItemLogViewer.ToolTipText = "Open Log File";
            this.ToolStripMenuItemLogViewer.Click += new System.EventHandler(this.ToolStripMenuItemOpenLog_Click);
            // 
            // ToolStripMenuItemCheckRules
            // 
            this.ToolStripMenuItemCheckRules.Name = "ToolStripMenuItemCheckRules";
            this.ToolStripMenuItemCheckRules.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemCheckRules.Text = "Check &Rules";
            this.ToolStripMenuItemCheckRules.Click += new System.EventHandler(this.ToolStripMenuItemCheckRules_Click);
            // 
            // ToolStripMenuItemSetSerialNumber
            // 
            this.ToolStripMenuItemSetSerialNumber.Enabled = false;
            this.ToolStripMenuItemSetSerialNumber.Name = "ToolStripMenuItemSetSerialNumber";
            this.ToolStripMenuItemSetSerialNumber.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemSetSerialNumber.Text = "Set Serial &Number...";
            this.ToolStripMenuItemSetSerialNumber.Click += new System.EventHandler(this.ToolStripMenuItemSetSerialNumber_Click);
            // 
            // ToolStripMenuItemConvertVersion
            // 
            this.ToolStripMenuItemConvertVersion.Enabled = false;
            this.ToolStripMenuItemConvertVersion.Name = "ToolStripMenuItemConvertVersion";
            this.ToolStripMenuItemConvertVersion.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemConvertVersion.Text = "Convert &Version...";
            this.ToolStripMenuItemConvertVersion.Click += new System.EventHandler(this.ToolStripMenuItemConvertVersion_Click);
            // 
            // ToolStripMenuItemCompareFiles
            // 
            this.ToolStripMenuItemCompareFiles.Enabled = false;
            this.ToolStripMenuItemCompareFiles.Name = "ToolStripMenuItemCompareFiles";
            this.ToolStripMenuItemCompareFiles.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemCompareFiles.Text = "Co&mpare...";
            this.ToolStripMenuItemCompareFiles.Click += new System.EventHandler(this.ToolStripMenuItemCompareFiles_Click);
            // 
            // ToolStripMenuItemCommissioning
            // 
            this.ToolStripMenuItemCommissioning.Enabled = false;
            this.ToolStripMenuItemCommissioning.Name = "ToolStripMenuItemCommissioning";
            this.ToolStripMenuItemCommissioning.Size = new System.Drawing.Size(137, 20);
            this.ToolStripMenuItemCommissioning.Text = "&Commissioning Mode";
            this.ToolStripMenuItemCommissioning.ToolTipText = "Commissioning Mode Menu";
            this.ToolStripMenuItemCommissioning.Visible = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelCsv,
            this.toolStripStatusLabelVersion,
            this.toolStripStatusLabelStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 540);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(907, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabelCsv
            // 
            this.toolStripStatusLabelCsv.Name = "toolStripStatusLabelCsv";
            this.toolStripStatusLabelCsv.Size = new System.Drawing.Size(67, 17);
            this.toolStripStatusLabelCsv.Text = "FlexFit File: ";
            this.toolStripStatusLabelCsv.ToolTipText = "Currently loaded CSV Item file";
            // 
            // toolStripStatusLabelVersion
            // 
            this.toolStripStatusLabelVersion.Margin = new System.Windows.Forms.Padding(30, 3, 0, 2);
            this.toolStripStatusLabelVersion.Name = "toolStripStatusLabelVersion";
            this.toolStripStatusLabelVersion.Size = new System.Drawing.Size(85, 17);
            this.toolStripStatusLabelVersion.Text = "FlexFit Version:";
            this.toolStripStatusLabelVersion.ToolTipText = "Current FlexFit Parameter Version";
            // 
            // toolStripStatusLabelStatus
            // 
            this.toolStripStatusLabelStatus.Margin = new System.Windows.Forms.Padding(30, 3, 0, 2);
            this.toolStripStatusLabelStatus.Name = "toolStripStatusLabelStatus";
            this.toolStripStatusLabelStatus.Size = new System.Drawing.Size(44, 17);
            this.toolStripStatusLabelStatus.Text = "  status";
            // 
            // panelLeft
            // 
            this.panelLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelLeft.Controls.Add(this.treeViewGroups);
            this.panelLeft.Location = new System.Drawing.Point(6, 28);
            this.panelLeft.MinimumSize = new System.Drawing.Size(100, 200);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new System.Drawing.Size(250, 509);
            this.panelLeft.TabIndex = 2;
            // 
            // treeViewGroups
            // 
            this.treeViewGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewGroups.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeViewGroups.HideSelection = false;
            this.treeViewGroups.Location = new System.Drawing.Point(6, 3);
            this.treeViewGroups.Name = "treeViewGroups";
            this.treeViewGroups.Size = new System.Drawing.Size(239, 496);
            this.treeViewGroups.TabIndex = 1;
            this.treeViewGroups.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewGroups_AfterSelect);
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxSearch.Enabled = false;
            this.textBoxSearch.Location = new System.Drawing.Point(73, 9);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(484, 20);
            this.textBoxSearch.TabIndex = 4;
            this.toolTip1.SetToolTip(this.textBoxSearch, "Type desired Item to find");
            this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
            // 
            // labelItemSearch
            // 
            this.labelItemSearch.AutoSize = true;
            this.labelItemSearch.Location = new System.Drawing.Point(3, 11);
            this.labelItemSearch.Name = "labelItemSearch";
            this.labelItemSearch.Size = new System.Drawing.Size(64, 13);
            this.labelItemSearch.TabIndex = 3;
            this.labelItemSearch.Text = "Item &Search";
            // 
            // panelCenter
            // 
            this.panelCenter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelCenter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelCenter.Controls.Add(this.ItemsGridView);
            this.panelCenter.Controls.Add(this.buttonClearSearch);
            this.panelCenter.Controls.Add(this.textBoxSearch);
            this.panelCenter.Controls.Add(this.labelItemSearch);
            this.panelCenter.Location = new System.Drawing.Point(262, 28);
            this.panelCenter.MinimumSize = new System.Drawing.Size(300, 200);
            this.panelCenter.Name = "panelCenter";
            this.panelCenter.Size = new System.Drawing.Size(645, 509);
            this.panelCenter.TabIndex = 4;
            // 
            // ItemsGridView
            // 
            this.ItemsGridView.AllowUserToAddRows = false;
            this.ItemsGridView.AllowUserToDeleteRows = false;
            this.ItemsGridView.AllowUserToResizeRows = false;
            this.ItemsGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ItemsGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.ItemsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ItemsGridView.Enabled = false;
            this.ItemsGridView.GridColor = System.Drawing.SystemColors.Control;
            this.ItemsGridView.Location = new System.Drawing.Point(6, 35);
            this.ItemsGridView.MultiSelect = false;
            this.ItemsGridView.Name = "ItemsGridView";
            this.ItemsGridView.RowHeadersVisible = false;
            this.ItemsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ItemsGridView.Size = new System.Drawing.Size(626, 464);
            this.ItemsGridView.TabIndex = 6;
            this.ItemsGridView.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ItemsGridView_CellMouseClick);
            // 
            // buttonClearSearch
            // 
            this.buttonClearSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClearSearch.Location = new System.Drawing.Point(563, 5);
            this.buttonClearSearch.Name = "buttonClearSearch";
            this.buttonClearSearch.Size = new System.Drawing.Size(69, 24);
            this.buttonClearSearch.TabIndex = 5;
            this.buttonClearSearch.Text = "&Clear";
            this.buttonClearSearch.UseVisualStyleBackColor = true;
            this.buttonClearSearch.Click += new System.EventHandler(this.buttonClearSearch_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.IsBalloon = true;
            // 
            // AgamaPrintPreviewDialog
            // 
            this.AgamaPrintPreviewDialog.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.AgamaPrintPreviewDialog.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.AgamaPrintPreviewDialog.ClientSize = new System.Drawing.Size(400, 300);
            this.AgamaPrintPreviewDialog.Enabled = true;
            this.AgamaPrintPreviewDialog.Icon = ((System.Drawing.Icon)(resources.GetObject("AgamaPrintPreviewDialog.Icon")));
            this.AgamaPrintPreviewDialog.Name = "AgamaPrintPreviewDialog";
            this.AgamaPrintPreviewDialog.Visible = false;
            // 
            // AgamaPrintDocument
            // 
            this.AgamaPrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.AgamaPrintDocument_PrintPage);
            // 
            // AgamaPrintDialog
            // 
            this.AgamaPrintDialog.UseEXDialog = true;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(907, 562);
            this.Controls.Add(this.panelCenter);
            this.Controls.Add(this.panelLeft);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(770, 399);
            this.Name = "MainForm";
            this.Text = "FlexFit Edit";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panelLeft.ResumeLayout(false);
            this.panelCenter.ResumeLayout(false);
            this.panelCenter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ItemsGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion


	}
}
