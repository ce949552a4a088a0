/*
 * Presents a window where the user types rule lines, expands them into candidate domain names, and
 * hands those names to Whois objects run on the thread pool. Populate turns each rule line into
 * one set of alternatives, and fillList builds every combination into the list, keeping names
 * unique through m_htdomains. Search runs on a background thread that snapshots the list on the UI
 * thread, queues up to ten Whois jobs sharing m_htCache, and waits on their events to move the
 * progress bar. m_htCache is read from cache.bin beside the executable on load, filtered through
 * CacheBinder, and written back on close. Rules files are plain text handled by the File menu.
 */
namespace VelleLix.Utilities.DomainFinder
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Threading;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.IO;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Text.RegularExpressions;

	public class MainForm : System.Windows.Forms.Form
	{

		// members
		private ListView lvwDomains;
		/// <summary>
		/// Lookup cache keyed by the full name with its extension, such as "shop.com", holding
		/// DomainInfo values; btnRegister_Click and RefreshItem use those keys, and workers receive
		/// it only through a Hashtable.Synchronized wrapper.
		/// </summary>
		private Hashtable m_htCache;
		/// <summary>
		/// Maps each generated name to its ListViewItem so fillList adds a name only once; it is
		/// replaced with a new table on every populate.
		/// </summary>
		private Hashtable m_htdomains;
		private System.Windows.Forms.Button btnFillList;
		/// <summary>
		/// Background search thread, started and stopped by btnRun_Click.
		/// </summary>
		private System.Threading.Thread m_threadRun;
		private System.Windows.Forms.Button btnRun;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mNew;
		private System.Windows.Forms.MenuItem mOpen;
		private System.Windows.Forms.MenuItem mSave;
		private System.Windows.Forms.MenuItem mSaveAs;
		private System.Windows.Forms.MenuItem mAbout;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem mExit;
		private System.Windows.Forms.MenuItem mHelp;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel sbPanel1;
		private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Empty means the rules have no file yet, which makes DoSave fall through to DoSaveAs.
		/// </summary>
		private string m_filepath = "";
		private System.Windows.Forms.StatusBarPanel sbPanel2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.MenuItem mFile;
		private System.Windows.Forms.MenuItem mHelpMain;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.Button btnRegister;
		private System.Windows.Forms.CheckBox chkHyphen;
		private System.Windows.Forms.TextBox txtRules;
		/// <summary>
		/// Set by any change to txtRules, including assignments made by code, so the loaders clear
		/// it after setting the text.
		/// </summary>
		private bool m_rulesChanged = false;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// The first argument, if any, is taken as a rules file path and opened by MainForm_Load;
		/// further arguments are ignored.
		/// </summary>
		public MainForm( string[] args )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			if ( args.Length > 0 )
				m_filepath = args[0];
		}

		/// <summary>
		/// WinForms and its common dialogs need a single-threaded apartment on the main thread.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run( new MainForm(args) );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.txtRules = new System.Windows.Forms.TextBox();
			this.lvwDomains = new System.Windows.Forms.ListView();
			this.btnFillList = new System.Windows.Forms.Button();
			this.btnRun = new System.Windows.Forms.Button();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mFile = new System.Windows.Forms.MenuItem();
			this.mNew = new System.Windows.Forms.MenuItem();
			this.mOpen = new System.Windows.Forms.MenuItem();
			this.mSave = new System.Windows.Forms.MenuItem();
			this.mSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.mExit = new System.Windows.Forms.MenuItem();
			this.mHelpMain = new System.Windows.Forms.MenuItem();
			this.mHelp = new System.Windows.Forms.MenuItem();
			this.mAbout = new System.Windows.Forms.MenuItem();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.sbPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.sbPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.btnRegister = new System.Windows.Forms.Button();
			this.chkHyphen = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.sbPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanel2)).BeginInit();
			this.SuspendLayout();
			// 
			// txtRules
			// 
			this.txtRules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.helpProvider1.SetHelpKeyword(this.txtRules, "Keyword");
			this.helpProvider1.SetHelpNavigator(this.txtRules, System.Windows.Forms.HelpNavigator.Topic);
			this.helpProvider1.SetHelpString(this.txtRules, "Rules Help String");
			this.txtRules.Location = new System.Drawing.Point(8, 24);
			this.txtRules.Multiline = true;
			this.txtRules.Name = "txtRules";
			this.helpProvider1.SetShowHelp(this.txtRules, true);
			this.txtRules.Size = new System.Drawing.Size(488, 72);
			this.txtRules.TabIndex = 0;
			this.txtRules.Text = "";
			this.txtRules.WordWrap = false;
			this.txtRules.TextChanged += new System.EventHandler(this.txtRules_TextChanged);
			// 
			// lvwDomains
			// 
			this.lvwDomains.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvwDomains.FullRowSelect = true;
			this.lvwDomains.GridLines = true;
			this.lvwDomains.HideSelection = false;
			this.lvwDomains.LabelWrap = false;
			this.lvwDomains.Location = new System.Drawing.Point(8, 128);
			this.lvwDomains.MultiSelect = false;
			this.lvwDomains.Name = "lvwDomains";
			this.lvwDomains.Size = new System.Drawing.Size(488, 192);
			this.lvwDomains.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvwDomains.TabIndex = 3;
			this.lvwDomains.View = System.Windows.Forms.View.Details;
			this.lvwDomains.DoubleClick += new System.EventHandler(this.lvwDomains_DoubleClick);
			this.lvwDomains.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwDomains_ColumnClick);
			this.lvwDomains.SelectedIndexChanged += new System.EventHandler(this.lvwDomains_SelectedIndexChanged);
			// 
			// btnFillList
			// 
			this.btnFillList.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnFillList.Location = new System.Drawing.Point(156, 328);
			this.btnFillList.Name = "btnFillList";
			this.btnFillList.Size = new System.Drawing.Size(88, 23);
			this.btnFillList.TabIndex = 1;
			this.btnFillList.Text = "&Populate List";
			this.btnFillList.Click += new System.EventHandler(this.btnFillList_Click);
			// 
			// btnRun
			// 
			this.btnRun.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnRun.Enabled = false;
			this.btnRun.Location = new System.Drawing.Point(260, 328);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(88, 23);
			this.btnRun.TabIndex = 2;
			this.btnRun.Text = "&Search List";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mFile,
																					  this.mHelpMain});
			// 
			// mFile
			// 
			this.mFile.Index = 0;
			this.mFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				  this.mNew,
																				  this.mOpen,
																				  this.mSave,
																				  this.mSaveAs,
																				  this.menuItem3,
																				  this.mExit});
			this.mFile.Text = "&File";
			// 
			// mNew
			// 
			this.mNew.Index = 0;
			this.mNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.mNew.Text = "&New";
			this.mNew.Click += new System.EventHandler(this.mNew_Click);
			// 
			// mOpen
			// 
			this.mOpen.Index = 1;
			this.mOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.mOpen.Text = "&Open...";
			this.mOpen.Click += new System.EventHandler(this.mOpen_Click);
			// 
			// mSave
			// 
			this.mSave.Index = 2;
			this.mSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.mSave.Text = "&Save";
			this.mSave.Click += new System.EventHandler(this.mSave_Click);
			// 
			// mSaveAs
			// 
			this.mSaveAs.Index = 3;
			this.mSaveAs.Text = "Save &As...";
			this.mSaveAs.Click += new System.EventHandler(this.mSaveAs_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 4;
			this.menuItem3.Text = "-";
			// 
			// mExit
			// 
			this.mExit.Index = 5;
			this.mExit.Text = "E&xit";
			this.mExit.Click += new System.EventHandler(this.mExit_Click);
			// 
			// mHelpMain
			// 
			this.mHelpMain.Index = 1;
			this.mHelpMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mHelp,
																					  this.mAbout});
			this.mHelpMain.Text = "&Help";
			// 
			// mHelp
			// 
			this.mHelp.Index = 0;
			this.mHelp.Text = "&Help Topics";
			this.mHelp.Click += new System.EventHandler(this.mHelp_Click);
			// 
			// mAbout
			// 
			this.mAbout.Index = 1;
			this.mAbout.Text = "&About Domain Finder";
			this.mAbout.Click += new System.EventHandler(this.mAbout_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 355);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.sbPanel1,
																						 this.sbPanel2});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(504, 22);
			this.statusBar.SizingGrip = false;
			this.statusBar.TabIndex = 4;
			this.statusBar.Text = "statusBar1";
			this.statusBar.DrawItem += new System.Windows.Forms.StatusBarDrawItemEventHandler(this.statusBar_DrawItem);
			// 
			// sbPanel1
			// 
			this.sbPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbPanel1.Width = 252;
			// 
			// sbPanel2
			// 
			this.sbPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbPanel2.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.sbPanel2.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
			this.sbPanel2.Width = 252;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.progressBar1.Location = new System.Drawing.Point(320, 360);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(168, 16);
			this.progressBar1.TabIndex = 5;
			this.progressBar1.Visible = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "Rules to Search:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Domain Name Search List:";
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnRefresh.Enabled = false;
			this.btnRefresh.Location = new System.Drawing.Point(312, 56);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(88, 23);
			this.btnRefresh.TabIndex = 8;
			this.btnRefresh.Text = "Refresh Item";
			this.btnRefresh.Visible = false;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// btnRegister
			// 
			this.btnRegister.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnRegister.Enabled = false;
			this.btnRegister.Location = new System.Drawing.Point(408, 56);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(88, 23);
			this.btnRegister.TabIndex = 9;
			this.btnRegister.Text = "&Register Item";
			this.btnRegister.Visible = false;
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// chkHyphen
			// 
			this.chkHyphen.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.chkHyphen.Location = new System.Drawing.Point(323, 8);
			this.chkHyphen.Name = "chkHyphen";
			this.chkHyphen.Size = new System.Drawing.Size(184, 16);
			this.chkHyphen.TabIndex = 10;
			this.chkHyphen.Text = "&Add Hyphens to Populated List";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 377);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.chkHyphen,
																		  this.btnRegister,
																		  this.btnRefresh,
																		  this.label2,
																		  this.label1,
																		  this.progressBar1,
																		  this.statusBar,
																		  this.btnRun,
																		  this.btnFillList,
																		  this.lvwDomains,
																		  this.txtRules});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.helpProvider1.SetShowHelp(this, true);
			this.Text = "Untitled - Domain Finder";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.sbPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanel2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void mNew_Click(object sender, System.EventArgs e)
		{
			if ( m_rulesChanged )
			{
				// Yes saves first, No discards the edits, and Cancel keeps everything as it is.
				DialogResult res = MessageBox.Show( "You have made changes to the rules list.\r\n\r\nDo you want to save changes?", Application.ProductName, MessageBoxButtons.YesNoCancel );
				if ( res == DialogResult.Cancel )
					return;
				if ( res == DialogResult.Yes )
				{
					// A save the user cancels in the Save As dialog leaves the current rules in
					// place.
					if ( false == DoSave() )
						return;
				}
			}

			// Setting Text raises TextChanged and marks the rules changed, so the flag is cleared
			// after it.
			txtRules.Text = "";
			m_rulesChanged = false;
			m_filepath = "";
			this.Text = "Untitled - " + Application.ProductName;
		}

		private void mSaveAs_Click(object sender, System.EventArgs e)
		{
			// The flag is cleared only when a file was actually written.
			if ( DoSaveAs() )
				m_rulesChanged = false;
		}

		private void mSave_Click(object sender, System.EventArgs e)
		{
			if ( DoSave() )
				m_rulesChanged = false;
		}

		private void mOpen_Click(object sender, System.EventArgs e)
		{
			if ( m_rulesChanged )
			{
				DialogResult res = MessageBox.Show( "You have made changes to the rules list.\r\n\r\nDo you want to save changes?", Application.ProductName, MessageBoxButtons.YesNoCancel );
				if ( res == DialogResult.Cancel )
					return;
				if ( res == DialogResult.Yes )
				{
					if ( false == DoSave() )
						return;
				}
			}
			// DoOpen clears the changed flag itself, and only when a file is chosen.
			DoOpen();
		}

		private void mAbout_Click(object sender, System.EventArgs e)
		{
			AboutBox box = new AboutBox();
			box.SetIcon( this.Icon.ToBitmap() );
			box.ShowDialog();
		}

		private void mExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void mHelp_Click(object sender, System.EventArgs e)
		{
			// HelpNamespace is set in MainForm_Load to the help file path.
			Help.ShowHelp( this, helpProvider1.HelpNamespace );
		}
		
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			mAbout.Text = "&About " + Application.ProductName;
			this.Text = "Untitled - " + Application.ProductName;

			// add the columns to the domain list
			lvwDomains.Columns.Add( "Domain Name", lvwDomains.Size.Width / 2 - 3, HorizontalAlignment.Left );
			// For a 488-pixel-wide list the columns come to 241, 81, 81 and 81 pixels.
			lvwDomains.Columns.Add( ".COM", lvwDomains.Size.Width / 6, HorizontalAlignment.Left );
			lvwDomains.Columns.Add( ".NET", lvwDomains.Size.Width / 6, HorizontalAlignment.Left );
			lvwDomains.Columns.Add( "Cache Age", lvwDomains.Size.Width / 6, HorizontalAlignment.Left );
			// ColumnClick later changes this sorter's column and re-sorts.
			lvwDomains.ListViewItemSorter = new ColumnSorter();

			// load the cache
			if ( File.Exists( GetCachePath() ) )
			{
				Stream s = File.Open( GetCachePath(), FileMode.Open );
				BinaryFormatter formatter = new BinaryFormatter();
				// CacheBinder throws on unexpected types, and that exception lands in the catch
				// below, leaving an empty cache.
				formatter.Binder = new CacheBinder();
				try 
				{
					m_htCache = (Hashtable)formatter.Deserialize( s );
				} 
				catch
				{
					// begin with a clean slate
					m_htCache = new Hashtable();
				}
				s.Close();
			}
			else
				m_htCache = new Hashtable();

			// set the help file
			string str = Application.ExecutablePath;
			// For example, DomainFinder.exe becomes DomainFinderHelp.chm in the same folder.
			str = str.Replace( ".exe", "Help.chm" );
			helpProvider1.HelpNamespace = str;

			// load the file passed in on the command line
			if ( m_filepath != "" )
				LoadFile();
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if ( m_rulesChanged )
			{
				DialogResult res = MessageBox.Show( "You have made changes to the rules list.\r\n\r\nDo you want to save changes?", Application.ProductName, MessageBoxButtons.YesNoCancel );
				// Cancel, or a cancelled save dialog, keeps the window open.
				if ( res == DialogResult.Cancel || ( res == DialogResult.Yes && false == DoSave() ) )
				{
					e.Cancel = true;
					return;
				}
			}
			// The cache is written only when the close goes ahead, after any save prompt.
			DumpCache();
		}
	
		private void btnFillList_Click(object sender, System.EventArgs e)
		{
			lvwDomains.Items.Clear();
			// With no lines there is nothing to expand, so Search stays disabled.
			if ( txtRules.Lines.Length == 0 )
			{
				btnRun.Enabled = false;
				return;
			}

			m_htdomains = new Hashtable();
			string line;
			string [][] sets = new string[txtRules.Lines.Length][];
			int csets = 0;
			foreach( string str in txtRules.Lines )
			{
				line = str;
				// Each line becomes one set: text before the first brace is dropped, each "}...{"
				// gap becomes a comma, everything from the last "}" on is dropped and whitespace
				// is removed, so "x{foo, bar}y{baz}z" gives "foo,bar,baz". A line without braces
				// stays one literal entry, and an empty line yields a single empty entry.
				line = Regex.Replace( line, "^[^{]*{", "" );
				line = Regex.Replace( line, "}[^{]*{", "," );
				line = Regex.Replace( line, "}.*$", "" );
				line = Regex.Replace( line, "\\s+", "" );

				// csets ends equal to the number of lines, so every slot of sets is filled.
				sets[csets++] = line.Split(',');
			}

			// Names take one entry from each line in order, so their count is at most the product
			// of the set sizes.
			fillList( "", sets, 0, csets );
			sbPanel1.Text = lvwDomains.Items.Count + " domain names to search.";
			btnRun.Enabled = true;
			btnRefresh.Enabled = false;
			btnRegister.Enabled = false;
		}

		private void btnRun_Click(object sender, System.EventArgs e)
		{
			// The button text doubles as the run state: "&Search List" starts a search, and any
			// other text cancels it.
			if ( btnRun.Text == "&Search List" )
			{
				MessageBox.Show( "DomainFinder Liter is limited to searching 10 domain names at a time.\r\nPlease visit our website for information on how to upgrade to the full version.", "Please Upgrade", MessageBoxButtons.OK, MessageBoxIcon.Information );
				bool b = false;
				btnFillList.Enabled = b;
				mFile.Enabled = b;
				mHelpMain.Enabled = b;
				txtRules.Enabled = b;
				lvwDomains.Enabled = b;
				btnRefresh.Enabled = b;
				btnRegister.Enabled = b;

				btnRun.Text = "&Cancel";
				// Whois.Reset is called before new jobs are made, here and in RefreshItem.
				Whois.Reset();
				m_threadRun = new Thread( new ThreadStart( this.ThreadedRunWhois ) );
				// A background thread does not keep the process alive after the form closes.
				m_threadRun.IsBackground = true;
				m_threadRun.Start();
			}
			else
			{
				// Aborting stops the wait loop, so its final BeginInvoke never runs and this
				// branch restores the controls itself.
				m_threadRun.Abort();
				// AbortAll is given the number queued, which is at most ten.
				Whois.AbortAll( Math.Min( lvwDomains.Items.Count, 10 ) );
				progressBar1.Value = 0;
				bool b = true;
				btnFillList.Enabled = b;
				mFile.Enabled = b;
				mHelpMain.Enabled = b;
				txtRules.Enabled = b;
				lvwDomains.Enabled = b;
				btnRefresh.Enabled = b;
				btnRegister.Enabled = b;
				btnRun.Text = "&Search List";
			}
		}

		private void lvwDomains_DoubleClick(object sender, System.EventArgs e)
		{
			RefreshItem();
		}

		private void txtRules_TextChanged(object sender, System.EventArgs e)
		{
			m_rulesChanged = true;
		}

		private void statusBar_DrawItem(object sender, System.Windows.Forms.StatusBarDrawItemEventArgs sbdevent)
		{
			Rectangle r = sbdevent.Bounds;
			// The bar is laid over the owner-drawn second panel and grown one pixel on each side;
			// Bounds are relative to the status bar, so its location is added to get form
			// coordinates.
			progressBar1.Location = new Point( r.X + statusBar.Location.X - 1, r.Y + statusBar.Location.Y - 1 );
			progressBar1.Size = new Size( r.Width + 2, r.Height + 2 );
			progressBar1.Visible = true;
		}

		private void lvwDomains_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnRefresh.Enabled = true;
			btnRegister.Enabled = true;
		}

		private void lvwDomains_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// The sorter is the one set in MainForm_Load; it is given the clicked column's index.
			ColumnSorter sorter = (ColumnSorter)lvwDomains.ListViewItemSorter;
			sorter.CurrentColumn = e.Column;
			lvwDomains.Sort();
		}

		private void btnRegister_Click(object sender, System.EventArgs e)
		{
			// Uses the first selected item; MultiSelect is off, so there is at most one.
			string name = lvwDomains.SelectedItems[0].Text;
			string tld="";
			DomainInfo di = (DomainInfo)m_htCache[name + ".com"];
			DomainInfo di2 = (DomainInfo)m_htCache[name + ".net"];
			// .net is chosen only when the cached .com entry is taken and the .net entry is free;
			// every other case gets .com.
			if ( false == di.m_avail && di2.m_avail )
				tld = ".net";
			else
				tld = ".com";
			name += tld;
			string urlstr = String.Format( "https://www.registryrocket.com/check.asp?ec=YOUR_AFFILIATE_ID&sld={0}&action=check", name);
			// Help.ShowHelp is given a URL here, which it opens rather than a help file.
			Help.ShowHelp( this, urlstr );
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			RefreshItem();
		}

		// recursive function to generate domain names
		private void fillList( string domain, string[][] sets, int iset, int cset)
		{
			ListViewItem lvi;
			// iset counts the sets used so far; when it reaches cset the accumulated name is
			// complete.
			if ( iset == cset )
			{
				// make sure the hyphens are not on the beginning or end of the name
				domain = domain.Trim();
				// This removes the trailing hyphen left by the last set, so "big-shop-" becomes
				// "big-shop"; a name made only of hyphens becomes empty and is dropped.
				domain = domain.Trim( new char[]{'-'} );
				if ( domain == "" )
					return;

				// see if this name exists
				if ( false == m_htdomains.Contains( domain ) )
				{
					lvi = new ListViewItem();
					lvi.Text = domain;
					lvi.SubItems.Add("?");
					lvi.SubItems.Add("?");
					lvi.SubItems.Add("?");
					lvwDomains.Items.Add( lvi );
					m_htdomains.Add( domain, lvi );
				}
			}
			else
			{
				string mid;
				foreach( string midref in sets[iset] )
				{
					// Parentheses and asterisks mark an entry as optional: they are removed from
					// the text, and because midref then differs from mid, the set is also skipped.
					// With sets ["my"], ["(big)","red"], ["shop"] this yields mybigshop, myshop
					// and myredshop.
					mid = Regex.Replace( midref, "[()*]", "" );
					fillList( domain + mid, sets, iset+1, cset );
					// With the box ticked, each entry also appears followed by a hyphen, doubling
					// the branches at every level.
					if ( chkHyphen.Checked )
						fillList( domain + mid + "-", sets, iset+1, cset );
					if ( midref != mid )
						fillList( domain, sets, iset+1, cset );
				}
			}
		}

		private void ThreadedRunWhois()
		{
			Whois who;
			// Controls are read and changed on the form's own thread, because Mono's drawing library
			// breaks when another thread paints them at the same time.
			ListViewItem[] items = null;
			// Invoke blocks until the delegate has run, so items is filled before the array below
			// is sized from it.
			Invoke( new MethodInvoker( delegate
			{
				items = new ListViewItem[lvwDomains.Items.Count];
				lvwDomains.Items.CopyTo( items, 0 );
				progressBar1.Maximum = lvwDomains.Items.Count;
				progressBar1.Value = 0;
			} ) );
			ManualResetEvent[] arrResetEvents = new ManualResetEvent[items.Length];
			int index = 0;
			ManualResetEvent reset;
			foreach( ListViewItem item in items )
			{
				reset = new ManualResetEvent( false );
				// Each job gets its list item, a synchronized wrapper of the shared cache and the
				// event this thread later waits on.
				who = new Whois( item, Hashtable.Synchronized( m_htCache ), reset );
				ThreadPool.QueueUserWorkItem( new WaitCallback( who.GoPool ) );
				arrResetEvents[index++] = reset;

				// With 25 items only the first ten are queued and index stops at 10; the wait loop
				// below runs to index, not to the item count.
				if ( index == 10 ) // stop after ten for the liter version
					break;
			}

			// Asks the UI thread to repaint after the jobs are queued.
			BeginInvoke( new MethodInvoker( Update ) );
			// wait for all threads to complete
			for( int i=0; i<index; i++ )
			{
				// Events are awaited in queue order, so the bar advances only as each earlier job
				// finishes; done is a fresh copy on each pass, so each delegate posts its own
				// count.
				arrResetEvents[i].WaitOne();
				int done = i + 1;
				BeginInvoke( new MethodInvoker( delegate { progressBar1.Value = done; } ) );
			}
			// Posted last, so it runs after every progress update already queued to the UI thread.
			BeginInvoke( new MethodInvoker( delegate
			{
				progressBar1.Value = 0;
				bool b = true;
				btnFillList.Enabled = b;
				mFile.Enabled = b;
				mHelpMain.Enabled = b;
				txtRules.Enabled = b;
				lvwDomains.Enabled = b;
				btnRun.Text = "&Search List";
			} ) );
		}

		private void DumpCache()
		{
			// write the cache out for reuse
			Stream s = File.Open( GetCachePath(), FileMode.Create, FileAccess.ReadWrite);
			// The file was opened with FileMode.Create and is truncated first, so the whole table
			// replaces the previous cache.
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize( s, m_htCache );
			s.Close();
		}

		private void RefreshItem()
		{
			ManualResetEvent reset;
			Whois who;
			foreach( ListViewItem item in lvwDomains.SelectedItems )
			{
				// make sure we don't use the cache for this lookup
				string name = item.Text;
				// The keys are the name with each extension, the same keys btnRegister_Click
				// reads.
				m_htCache.Remove( name + ".com" );
				m_htCache.Remove( name + ".net" );

				// queue up a worker thread to refresh this item
				reset = new ManualResetEvent( false );
				Whois.Reset();
				who = new Whois( item, Hashtable.Synchronized( m_htCache ), reset );
				ThreadPool.QueueUserWorkItem( new WaitCallback( who.GoPool ) );
				// The form is disabled while this thread blocks on the event, and selected items
				// are refreshed one after another.
				this.Enabled = false;
				reset.WaitOne();
				this.Enabled = true;
			}
		}

		private bool DoSaveAs()
		{
			// save the file 
			Stream fs;
			SaveFileDialog fdlg = new SaveFileDialog();
			fdlg.Filter = Application.ProductName + " Rules (*.dfr)|*.dfr|All files (*.*)|*.*";
			fdlg.FilterIndex = 1 ;
			fdlg.RestoreDirectory = true ;
			// Cancelling the dialog returns false, which callers treat as not saved.
			if ( fdlg.ShowDialog() == DialogResult.OK )
			{
				if ( (fs = fdlg.OpenFile()) != null )
				{
					m_filepath = fdlg.FileName;
					StreamWriter sw = new StreamWriter( fs );
					sw.Write( txtRules.Text );
					sw.Close();
					fs.Close();
				}
			}
			else
				return false;

			// set the window text
			string title = m_filepath;
			// The window title shows only the file name after the last directory separator.
			int separatoridx = title.LastIndexOf( Path.DirectorySeparatorChar );
			if ( separatoridx >= 0 )
				title = title.Substring( separatoridx + 1 );
			this.Text = title + " - " + Application.ProductName;

			return true;
		}

		private bool DoSave()
		{
			// save the file if we know where it is and we don't need to save as
			if ( m_filepath == "" )
				return DoSaveAs();

			// just resave the file
			Stream fs = File.Open( m_filepath, FileMode.Create, FileAccess.Write );
			// FileMode.Create replaces the file's old contents with the full rules text.
			StreamWriter sw = new StreamWriter( fs );
			sw.Write( txtRules.Text );
			sw.Close();
			fs.Close();

			return true;
		}

		private void DoOpen()
		{
			// load the file
			Stream fs;
			OpenFileDialog fdlg = new OpenFileDialog();
			fdlg.Filter = Application.ProductName + " Rules (*.dfr)|*.dfr|All files (*.*)|*.*";
			fdlg.FilterIndex = 1 ;
			fdlg.RestoreDirectory = true ;
			// Cancelling the dialog leaves the rules, path and title untouched.
			if ( fdlg.ShowDialog() == DialogResult.OK )
			{
				if ( (fs = fdlg.OpenFile()) != null )
				{
					m_filepath = fdlg.FileName;
					StreamReader sr = new StreamReader( fs );
					txtRules.Text = sr.ReadToEnd();
					sr.Close();
					fs.Close();
				}

				// set the window text
				string title = m_filepath;
				int separatoridx = title.LastIndexOf( Path.DirectorySeparatorChar );
				if ( separatoridx >= 0 )
					title = title.Substring( separatoridx + 1 );
				this.Text = title + " - " + Application.ProductName;

				// Cleared after Text is set, since setting it raises TextChanged.
				m_rulesChanged = false;
			}
		}

		private void LoadFile()
		{
			// A path that does not exist leaves the rules empty.
			Stream fs = File.Exists( m_filepath ) ? File.Open( m_filepath, FileMode.Open ) : null;
			if ( fs != null )
			{
				StreamReader sr = new StreamReader( fs );
				txtRules.Text = sr.ReadToEnd();
				sr.Close();
				fs.Close();

				// set the window text
				string title = m_filepath;
				int separatoridx = title.LastIndexOf( Path.DirectorySeparatorChar );
				if ( separatoridx >= 0 )
					title = title.Substring( separatoridx + 1 );
				this.Text = title + " - " + Application.ProductName;
				// Cleared last for the same reason: loading the text has just marked the rules
				// changed.
				m_rulesChanged = false;
			}
		}

		// helpers
		private string GetCachePath()
		{
			string path = Application.ExecutablePath;
			// The cache sits beside the executable, for example C:\Tools\DomainFinder.exe gives
			// C:\Tools\cache.bin, and /opt/tools/DomainFinder.exe gives /opt/tools/cache.bin.
			int lastSeparator = path.LastIndexOf(Path.DirectorySeparatorChar);
			path = path.Substring(0,lastSeparator);
			path += Path.DirectorySeparatorChar + "cache.bin";
			return path;
		}

		// only lets the cache's own kinds of data be read back
		private sealed class CacheBinder : System.Runtime.Serialization.SerializationBinder
		{
			/// <summary>
			/// Every type from this program's assembly is accepted. From the core library, only
			/// Hashtable, object arrays, strings, DateTime, TimeSpan, decimal and primitive types
			/// pass, and anything else throws.
			/// </summary>
			public override Type BindToType( string assemblyName, string typeName )
			{
				System.Reflection.Assembly own = typeof(MainForm).Assembly;
				System.Reflection.Assembly core = typeof(object).Assembly;
				Type type = null;
				// Assembly names must match the full name exactly, version included, so a cache
				// from a differently built assembly fails and MainForm_Load starts with an empty
				// cache.
				if ( assemblyName == own.FullName )
					type = own.GetType( typeName );
				else if ( assemblyName == core.FullName )
				{
					type = core.GetType( typeName );
					if ( type != null && false == ( type == typeof(Hashtable) || type == typeof(object[]) || type == typeof(string)
						|| type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal) || type.IsPrimitive ) )
						type = null;
				}
				if ( type == null )
					throw new System.Runtime.Serialization.SerializationException( "Unexpected type in cache: " + typeName );
				return type;
			}
		}

	}
}
