using System;
using System.Windows.Forms;

namespace AudioChannels {
	public partial class MainForm : Form {
		private readonly H.Bigfile bigfile;
		private uint languageMask;
		private readonly System.Collections.Generic.List<FileDragging.IndexEntry> visibleEntries;
		private System.Collections.Generic.IComparer<FileDragging.IndexEntry> comparer;
		private bool sortDescending;
		private ColumnHeader sortColumn;
		private System.Drawing.Font fixedFont;
		private FileDragging.FileDataObject dragData;
		private readonly ChannelForm channelForm;
		private ListView listView;
		private ImageList imageList;
		private ColumnHeader colFilename;
		private ColumnHeader colHash;
		private ColumnHeader colPart;
		private ColumnHeader colOffset;
		private ColumnHeader colLength;
		private ColumnHeader colIcon;
		private ColumnHeader colLanguage;
		private TextBox tbQuickSearch;
		private LinkLabel linkLabel;
		private CheckBox cbMulToWav;
		private CheckBox cbRawToBmp;
		private System.ComponentModel.IContainer components;
		private ListBox lbLanguages;
		private SplitContainer splitContainer1;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel statusLabel;
		private SplitContainer splitContainer2;
		private CheckBox cbShowConsole;
		private CheckBox cbWithFileName;
		private CheckBox cbWithHash;
		private Label lblExtractOptions;
		private Label lblFilter;
		private CheckBox cbWithPath;
		private ListBox lbExtensions;
		private Button btnSave;
		private FolderBrowserDialog folderBrowserDialog;
		private Button btnChannels;
		private Button btnCompact;
		private ContextMenuStrip contextMenuStrip;
		private Timer statusTimer;
		private ToolStripMenuItem copyInfoMenuItem;
		private ToolStripMenuItem deleteMenuItem;
		private ComboBox cbOpenGame;
		private Button btnVerify;
		private ColumnHeader colCrc32;
		private Timer filterTimer;
		private void DisposeComponents() {
			System.ComponentModel.IContainer container = this.components;
			if (container != null) {
				container.Dispose();
			}
		}
		private void UpdateLanguageMask() {
			uint mask = 0u;
			for (int index = 0; index < this.lbLanguages.Items.Count; index++) {
				if (this.lbLanguages.GetSelected(index)) {
					// Bit n is set when list item n is selected, so the language list order must
					// match the numeric language values of entries; with three items selected at
					// 0, 2 and 3 the mask is 0x0D.
					mask |= 1u << index;
				}
			}
			this.languageMask = mask;
		}
		private bool MatchesFilter(FileDragging.IndexEntry entry) {
			// The language bitmask holds only 32 bits, so languages with index 32 or more never
			// match; the shift count for such a value wraps around in C#.
			if ((1 << (int)entry.Language & (int)languageMask) == 0) {
				return false;
			}
			// The entry's resource TypeIndex is used as an index into the extension list, so that
			// list must have one item per such id, in the same order as the image list used for
			// icons.
			if (!this.lbExtensions.GetSelected((int)entry.Resource.TypeIndex)) {
				return false;
			}
			string search = this.tbQuickSearch.Text;
			// Search text matches either anywhere in the path, ignoring case, or as a prefix of
			// the eight-digit hexadecimal hash; for hash 0x00A1B2C3, "00a1" matches but "a1b2"
			// does not. An empty search matches everything.
			if (search.Length != 0 && entry.Resource.DisplayPath.IndexOf(search, System.StringComparison.OrdinalIgnoreCase) < 0 && !string.Format("{0:X8}", entry.Hash).StartsWith(search, System.StringComparison.OrdinalIgnoreCase)) {
				return false;
			}
			return true;
		}
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.listView = new System.Windows.Forms.ListView();
			this.colIcon = new System.Windows.Forms.ColumnHeader();
			this.colFilename = new System.Windows.Forms.ColumnHeader();
			this.colHash = new System.Windows.Forms.ColumnHeader();
			this.colPart = new System.Windows.Forms.ColumnHeader();
			this.colOffset = new System.Windows.Forms.ColumnHeader();
			this.colLength = new System.Windows.Forms.ColumnHeader();
			this.colLanguage = new System.Windows.Forms.ColumnHeader();
			this.colCrc32 = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyInfoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.tbQuickSearch = new System.Windows.Forms.TextBox();
			this.linkLabel = new System.Windows.Forms.LinkLabel();
			this.cbMulToWav = new System.Windows.Forms.CheckBox();
			this.cbRawToBmp = new System.Windows.Forms.CheckBox();
			this.lbLanguages = new System.Windows.Forms.ListBox();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.btnVerify = new System.Windows.Forms.Button();
			this.cbOpenGame = new System.Windows.Forms.ComboBox();
			this.btnCompact = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.cbShowConsole = new System.Windows.Forms.CheckBox();
			this.lblExtractOptions = new System.Windows.Forms.Label();
			this.btnChannels = new System.Windows.Forms.Button();
			this.lblFilter = new System.Windows.Forms.Label();
			this.cbWithPath = new System.Windows.Forms.CheckBox();
			this.cbWithFileName = new System.Windows.Forms.CheckBox();
			this.cbWithHash = new System.Windows.Forms.CheckBox();
			this.lbExtensions = new System.Windows.Forms.ListBox();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.filterTimer = new System.Windows.Forms.Timer(this.components);
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.statusTimer = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStrip.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.SuspendLayout();
			this.listView.AllowColumnReorder = true;
			this.listView.AllowDrop = true;
			this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colIcon,
				this.colFilename,
				this.colHash,
				this.colPart,
				this.colOffset,
				this.colLength,
				this.colLanguage,
				this.colCrc32
			});
			this.listView.ContextMenuStrip = this.contextMenuStrip;
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.GridLines = true;
			this.listView.HideSelection = false;
			this.listView.LargeImageList = this.imageList;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(746, 426);
			this.listView.SmallImageList = this.imageList;
			this.listView.TabIndex = 0;
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.VirtualMode = true;
			this.listView.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.listView_QueryContinueDrag);
			this.listView.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView_DragEnter);
			this.listView.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView_DragDrop);
			this.listView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listView_MouseClick);
			this.listView.VirtualItemsSelectionRangeChanged += new System.Windows.Forms.ListViewVirtualItemsSelectionRangeChangedEventHandler(this.listView_VirtualItemsSelectionRangeChanged);
			this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			this.listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
			this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
			this.listView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listView_RetrieveVirtualItem);
			this.listView.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.listView_GiveFeedback);
			this.listView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listView_ItemDrag);
			this.listView.Click += new System.EventHandler(this.listView_Click);
			this.colIcon.Text = "";
			this.colIcon.Width = 24;
			this.colFilename.DisplayIndex = 2;
			this.colFilename.Text = "Filename";
			this.colFilename.Width = 284;
			this.colHash.DisplayIndex = 1;
			this.colHash.Text = "Hash";
			this.colHash.Width = 76;
			this.colPart.Text = "Part";
			this.colPart.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colPart.Width = 42;
			this.colOffset.Text = "Offset";
			this.colOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colOffset.Width = 67;
			this.colLength.Text = "Length";
			this.colLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colLength.Width = 66;
			this.colLanguage.Text = "Language";
			this.colLanguage.Width = 97;
			this.colCrc32.Text = "CRC32";
			this.colCrc32.Width = 76;
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.copyInfoMenuItem,
				this.deleteMenuItem
			});
			this.contextMenuStrip.Name = "contextMenuStrip1";
			this.contextMenuStrip.Size = new System.Drawing.Size(219, 48);
			this.copyInfoMenuItem.Name = "copyFieldToolStripMenuItem";
			this.copyInfoMenuItem.ShortcutKeyDisplayString = "Ctrl+C";
			this.copyInfoMenuItem.Size = new System.Drawing.Size(218, 22);
			this.copyInfoMenuItem.Text = "&Copy info to clipboard";
			this.copyInfoMenuItem.Click += new System.EventHandler(this.copyInfoMenuItem_Click);
			this.deleteMenuItem.Name = "deleteEntryToolStripMenuItem";
			this.deleteMenuItem.ShortcutKeyDisplayString = "Del";
			this.deleteMenuItem.Size = new System.Drawing.Size(218, 22);
			this.deleteMenuItem.Text = "&Delete";
			this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
			this.imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList.ImageStream");
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			this.imageList.Images.SetKeyName(2, "");
			this.imageList.Images.SetKeyName(3, "");
			this.imageList.Images.SetKeyName(4, "");
			this.imageList.Images.SetKeyName(5, "");
			this.tbQuickSearch.Location = new System.Drawing.Point(1, 183);
			this.tbQuickSearch.Name = "tbQuickSearch";
			this.tbQuickSearch.Size = new System.Drawing.Size(79, 20);
			this.tbQuickSearch.TabIndex = 1;
			this.tbQuickSearch.TextChanged += new System.EventHandler(this.tbQuickSearch_TextChanged);
			this.tbQuickSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbQuickSearch_KeyDown);
			this.linkLabel.AutoSize = true;
			this.linkLabel.Location = new System.Drawing.Point(3, 26);
			this.linkLabel.Name = "linkLabel1";
			this.linkLabel.Size = new System.Drawing.Size(537, 13);
			this.linkLabel.TabIndex = 2;
			this.linkLabel.TabStop = true;
			this.linkLabel.Text = "● Copyright © Example Author ● author@example.com ● http://tool.example/ ● Click to make a PayPal donation ●";
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			this.cbMulToWav.AutoSize = true;
			this.cbMulToWav.Checked = true;
			this.cbMulToWav.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbMulToWav.Location = new System.Drawing.Point(1, 300);
			this.cbMulToWav.Name = "cbMulToWav";
			this.cbMulToWav.Size = new System.Drawing.Size(81, 17);
			this.cbMulToWav.TabIndex = 3;
			this.cbMulToWav.Text = "Mul -> Wav";
			this.cbMulToWav.UseVisualStyleBackColor = true;
			this.cbRawToBmp.AutoSize = true;
			this.cbRawToBmp.Checked = true;
			this.cbRawToBmp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbRawToBmp.Location = new System.Drawing.Point(1, 323);
			this.cbRawToBmp.Name = "cbRawToBmp";
			this.cbRawToBmp.Size = new System.Drawing.Size(84, 17);
			this.cbRawToBmp.TabIndex = 3;
			this.cbRawToBmp.Text = "Raw -> Bmp";
			this.cbRawToBmp.UseVisualStyleBackColor = true;
			this.lbLanguages.FormattingEnabled = true;
			this.lbLanguages.Location = new System.Drawing.Point(3, 20);
			this.lbLanguages.Name = "lbLanguages";
			this.lbLanguages.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
			this.lbLanguages.Size = new System.Drawing.Size(79, 69);
			this.lbLanguages.TabIndex = 5;
			this.lbLanguages.SelectedIndexChanged += new System.EventHandler(this.lbFilter_SelectedIndexChanged);
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			this.splitContainer1.Panel2.Controls.Add(this.lblExtractOptions);
			this.splitContainer1.Panel2.Controls.Add(this.btnChannels);
			this.splitContainer1.Panel2.Controls.Add(this.lblFilter);
			this.splitContainer1.Panel2.Controls.Add(this.cbWithPath);
			this.splitContainer1.Panel2.Controls.Add(this.cbWithFileName);
			this.splitContainer1.Panel2.Controls.Add(this.tbQuickSearch);
			this.splitContainer1.Panel2.Controls.Add(this.cbWithHash);
			this.splitContainer1.Panel2.Controls.Add(this.cbMulToWav);
			this.splitContainer1.Panel2.Controls.Add(this.cbRawToBmp);
			this.splitContainer1.Panel2.Controls.Add(this.lbExtensions);
			this.splitContainer1.Panel2.Controls.Add(this.lbLanguages);
			this.splitContainer1.Size = new System.Drawing.Size(838, 495);
			this.splitContainer1.SplitterDistance = 746;
			this.splitContainer1.TabIndex = 6;
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer2.Panel1.Controls.Add(this.listView);
			this.splitContainer2.Panel2.Controls.Add(this.btnVerify);
			this.splitContainer2.Panel2.Controls.Add(this.cbOpenGame);
			this.splitContainer2.Panel2.Controls.Add(this.btnCompact);
			this.splitContainer2.Panel2.Controls.Add(this.btnSave);
			this.splitContainer2.Panel2.Controls.Add(this.cbShowConsole);
			this.splitContainer2.Panel2.Controls.Add(this.linkLabel);
			this.splitContainer2.Size = new System.Drawing.Size(746, 495);
			this.splitContainer2.SplitterDistance = 426;
			this.splitContainer2.TabIndex = 3;
			this.btnVerify.Location = new System.Drawing.Point(617, 1);
			this.btnVerify.Name = "btnVerify";
			this.btnVerify.Size = new System.Drawing.Size(89, 23);
			this.btnVerify.TabIndex = 7;
			this.btnVerify.Text = "Verify CRC32s";
			this.btnVerify.UseVisualStyleBackColor = true;
			this.btnVerify.Click += new System.EventHandler(this.btnVerify_Click);
			this.cbOpenGame.FormattingEnabled = true;
			this.cbOpenGame.Items.AddRange(new object[] {
				"",
				"Tomb Raider: Legend",
				"Tomb Raider: Anniversary"
			});
			this.cbOpenGame.Location = new System.Drawing.Point(0, 1);
			this.cbOpenGame.Name = "cbOpenGame";
			this.cbOpenGame.Size = new System.Drawing.Size(226, 21);
			this.cbOpenGame.TabIndex = 6;
			this.cbOpenGame.SelectedIndexChanged += new System.EventHandler(this.cbOpenGame_SelectedIndexChanged);
			this.btnCompact.Enabled = false;
			this.btnCompact.Location = new System.Drawing.Point(293, 0);
			this.btnCompact.Name = "btnCompact";
			this.btnCompact.Size = new System.Drawing.Size(68, 23);
			this.btnCompact.TabIndex = 4;
			this.btnCompact.Text = "Compact";
			this.btnCompact.UseVisualStyleBackColor = true;
			this.btnCompact.Click += new System.EventHandler(this.btnCompact_Click);
			this.btnSave.Enabled = false;
			this.btnSave.Location = new System.Drawing.Point(232, 0);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(55, 23);
			this.btnSave.TabIndex = 4;
			this.btnSave.Text = "Save";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.cbShowConsole.AutoSize = true;
			this.cbShowConsole.Checked = true;
			this.cbShowConsole.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbShowConsole.Location = new System.Drawing.Point(398, 3);
			this.cbShowConsole.Name = "cbShowConsole";
			this.cbShowConsole.Size = new System.Drawing.Size(126, 17);
			this.cbShowConsole.TabIndex = 3;
			this.cbShowConsole.Text = "Show debug console";
			this.cbShowConsole.UseVisualStyleBackColor = true;
			this.cbShowConsole.CheckedChanged += new System.EventHandler(this.cbShowConsole_CheckedChanged);
			this.lblExtractOptions.AutoSize = true;
			this.lblExtractOptions.Location = new System.Drawing.Point(5, 279);
			this.lblExtractOptions.Name = "label2";
			this.lblExtractOptions.Size = new System.Drawing.Size(77, 13);
			this.lblExtractOptions.TabIndex = 6;
			this.lblExtractOptions.Text = "Extract options";
			this.btnChannels.Location = new System.Drawing.Point(3, 417);
			this.btnChannels.Name = "btnChannels";
			this.btnChannels.Size = new System.Drawing.Size(82, 23);
			this.btnChannels.TabIndex = 4;
			this.btnChannels.Text = "Channels";
			this.btnChannels.UseVisualStyleBackColor = true;
			this.btnChannels.Click += new System.EventHandler(this.btnChannels_Click);
			this.lblFilter.AutoSize = true;
			this.lblFilter.Location = new System.Drawing.Point(4, 4);
			this.lblFilter.Name = "label1";
			this.lblFilter.Size = new System.Drawing.Size(29, 13);
			this.lblFilter.TabIndex = 6;
			this.lblFilter.Text = "Filter";
			this.cbWithPath.AutoSize = true;
			this.cbWithPath.Enabled = false;
			this.cbWithPath.Location = new System.Drawing.Point(1, 392);
			this.cbWithPath.Name = "cbWithPath";
			this.cbWithPath.Size = new System.Drawing.Size(72, 17);
			this.cbWithPath.TabIndex = 3;
			this.cbWithPath.Text = "With path";
			this.cbWithPath.UseVisualStyleBackColor = true;
			this.cbWithPath.Visible = false;
			this.cbWithFileName.AutoSize = true;
			this.cbWithFileName.Checked = true;
			this.cbWithFileName.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbWithFileName.Location = new System.Drawing.Point(1, 369);
			this.cbWithFileName.Name = "cbWithFileName";
			this.cbWithFileName.Size = new System.Drawing.Size(90, 17);
			this.cbWithFileName.TabIndex = 3;
			this.cbWithFileName.Text = "With filename";
			this.cbWithFileName.UseVisualStyleBackColor = true;
			this.cbWithHash.AutoSize = true;
			this.cbWithHash.Checked = true;
			this.cbWithHash.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbWithHash.Location = new System.Drawing.Point(1, 346);
			this.cbWithHash.Name = "cbWithHash";
			this.cbWithHash.Size = new System.Drawing.Size(74, 17);
			this.cbWithHash.TabIndex = 3;
			this.cbWithHash.Text = "With hash";
			this.cbWithHash.UseVisualStyleBackColor = true;
			this.lbExtensions.FormattingEnabled = true;
			this.lbExtensions.Location = new System.Drawing.Point(1, 95);
			this.lbExtensions.Name = "lbExtensions";
			this.lbExtensions.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
			this.lbExtensions.Size = new System.Drawing.Size(79, 82);
			this.lbExtensions.TabIndex = 5;
			this.lbExtensions.SelectedIndexChanged += new System.EventHandler(this.lbFilter_SelectedIndexChanged);
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.statusLabel
			});
			this.statusStrip.Location = new System.Drawing.Point(0, 473);
			this.statusStrip.Name = "statusStrip1";
			this.statusStrip.Size = new System.Drawing.Size(838, 22);
			this.statusStrip.TabIndex = 7;
			this.statusStrip.Text = "statusStrip1";
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(90, 17);
			this.statusLabel.Text = "No bigfile opened";
			this.filterTimer.Interval = 500;
			this.filterTimer.Tick += new System.EventHandler(this.filterTimer_Tick);
			this.folderBrowserDialog.Description = "Select the \"Tomb Raider - Legend/Anniversary\" folder.";
			this.folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
			this.folderBrowserDialog.ShowNewFolderButton = false;
			this.statusTimer.Interval = 10;
			this.statusTimer.Tick += new System.EventHandler(this.statusTimer_Tick);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(838, 495);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.splitContainer1);
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Name = "MainForm";
			this.Text = "Tomb Raider Legend/Anniversary tool";
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.contextMenuStrip.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.Panel2.PerformLayout();
			this.splitContainer2.ResumeLayout(false);
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		
		private void listView_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e) {
			SetStatus("listView_QueryContinueDrag");
			if (e.EscapePressed) {
				e.Action = System.Windows.Forms.DragAction.Cancel;
			} else if (e.Action == System.Windows.Forms.DragAction.Drop) {
				// The action comes as Drop once the button is released (Mono's KeyState holds only
				// the modifier keys). Setting the shell's in-drag-loop format to 0 tells the shell
				// the drag loop is over, so drop targets can ask for the file contents only after
				// this point; the files are written now for targets that took the names earlier.
				this.dragData.SetData(global::ClipboardNames.ClipboardFormats.InShellDragLoop, 0);
				this.dragData.GetData(System.Windows.Forms.DataFormats.FileDrop);
				e.Action = System.Windows.Forms.DragAction.Drop;
			} else {
				e.Action = System.Windows.Forms.DragAction.Continue;
			}
		}
		private void tbQuickSearch_TextChanged(object sender, System.EventArgs e) {
			// Stopping and restarting the timer debounces typing: the list is only rebuilt 500 ms
			// after the last change.
			this.filterTimer.Stop();
			this.filterTimer.Start();
		}
		private void tbQuickSearch_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
		}
		private void filterTimer_Tick(object sender, System.EventArgs e) {
			this.filterTimer.Stop();
			// Selection is cleared first because selected indices point into visibleEntries, which
			// is about to be rebuilt and may be reordered or shortened.
			this.listView.SelectedIndices.Clear();
			this.visibleEntries.Clear();
			// Capacity is raised to the full entry count so that adding matches never has to
			// reallocate, even when every entry passes the filter.
			this.visibleEntries.Capacity = this.bigfile.Entries.Count;
			foreach (FileDragging.IndexEntry entry in this.bigfile.Entries) {
				if (MatchesFilter(entry)) {
					this.visibleEntries.Add(entry);
				}
			}
			this.visibleEntries.Sort(comparer);
			try {
				// Shrinking the virtual size can throw if the control still refers to an index
				// beyond the new count; the exception is swallowed and the list is refreshed
				// anyway.
				this.listView.VirtualListSize = this.visibleEntries.Count;
			} catch (System.ArgumentOutOfRangeException) {
			}
			this.listView.Refresh();
			RestartStatusTimer();
		}
		private void listView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {
			SetStatus("listView_ItemDrag");
			System.Collections.Generic.LinkedList<FileDragging.IndexEntry> entries = new System.Collections.Generic.LinkedList<FileDragging.IndexEntry>();
			foreach (int index in this.listView.SelectedIndices) {
				entries.AddLast(this.visibleEntries[index]);
			}
			FileDragging.FileDataObject data = new FileDragging.FileDataObject(this.bigfile, entries, this.cbMulToWav.Checked, this.cbRawToBmp.Checked, this.cbWithHash.Checked, this.cbWithFileName.Checked);
			this.dragData = data;
			this.listView.DoDragDrop(data, System.Windows.Forms.DragDropEffects.Copy);
			// DoDragDrop blocks until the drag ends, so dragData is only non-null while a drag
			// from this list is in progress; QueryContinueDrag relies on that.
			this.dragData = null;
		}
		private void listView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
			SetStatus("listView_DragEnter");
			e.Effect = System.Windows.Forms.DragDropEffects.None;
			if (e.Data.GetDataPresent("FileName")) {
				e.Effect = System.Windows.Forms.DragDropEffects.Copy;
			}
		}
		private void listView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			SetStatus("listView_DragDrop");
			if (e.Data.GetDataPresent("FileName")) {
				// Windows hands the name over as a string[], Mono as a string.
				object data = e.Data.GetData("FileName");
				string[] files = data as string[] ?? new string[] { (string)data };
				foreach (string file in files) {
					System.Console.WriteLine(file);
				}
			}
		}
		private void lbFilter_SelectedIndexChanged(object sender, System.EventArgs e) {
			UpdateLanguageMask();
			RestartFilterTimer();
		}
		private void RestartFilterTimer() {
			this.filterTimer.Stop();
			this.filterTimer.Start();
		}
		private void listView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			ColumnHeader column = this.listView.Columns[e.Column];
			// Clicking the current sort column toggles direction; any other column starts
			// ascending.
			if (column == this.sortColumn) {
				this.sortDescending = !this.sortDescending;
			} else {
				this.sortDescending = false;
			}
			if (column == this.colHash) {
				if (this.sortDescending) {
					this.comparer = new global::Ordering.DescendingHashComparer();
				} else {
					this.comparer = new global::FileDragging.AscendingHashComparer();
				}
			} else if (column == this.colIcon) {
				if (this.sortDescending) {
					this.comparer = new global::Comparisons.DescendingTailComparer();
				} else {
					this.comparer = new global::Keys.AscendingTailComparer();
				}
			} else if (column == this.colLength) {
				if (this.sortDescending) {
					this.comparer = new global::Ranking.DescendingLengthComparer();
				} else {
					this.comparer = new global::Keys.AscendingLengthComparer();
				}
			} else if (column == this.colPart) {
				if (this.sortDescending) {
					this.comparer = new global::DirectSoundPlayback.DescendingPositionComparer();
				} else {
					this.comparer = new global::Ranking.AscendingPositionComparer();
				}
			} else if (column == this.colOffset) {
				if (this.sortDescending) {
					this.comparer = new global::DirectSoundPlayback.DescendingPositionComparer();
				} else {
					this.comparer = new global::Ranking.AscendingPositionComparer();
				}
			} else if (column == this.colFilename) {
				if (this.sortDescending) {
					this.comparer = new global::Ordering.DescendingTextComparer();
				} else {
					this.comparer = new global::Collation.AscendingTextComparer();
				}
			} else if (column == this.colLanguage) {
				if (this.sortDescending) {
					this.comparer = new global::Indexing.DescendingLanguageComparer();
				} else {
					this.comparer = new global::Weighting.AscendingLanguageComparer();
				}
			} else {
				// Clicks on columns with no comparer return before sortColumn is updated, so the
				// previous sort stays in effect.
				if (column != this.colCrc32) {
					return;
				}
				if (this.sortDescending) {
					this.comparer = new global::ClipboardNames.DescendingCrc32Comparer();
				} else {
					this.comparer = new global::Ranking.AscendingCrc32Comparer();
				}
			}
			this.sortColumn = column;
			// Sorting happens when the filter timer rebuilds the list, so a new sort order shows
			// after the timer interval.
			RestartFilterTimer();
		}
		private void listView_RetrieveVirtualItem(object sender, System.Windows.Forms.RetrieveVirtualItemEventArgs e) {
			// The list view must never ask beyond visibleEntries; VirtualListSize is set from its
			// count after each rebuild.
			if (e.ItemIndex >= this.visibleEntries.Count) {
				throw new System.ArgumentOutOfRangeException("RetrieveVirtualItem item index out of bounds");
			}
			FileDragging.IndexEntry entry = this.visibleEntries[e.ItemIndex];
			System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
			// Needed so the per-column fonts and colours below take effect instead of the item's
			// style.
			item.UseItemStyleForSubItems = false;
			item.ImageIndex = (int)entry.Resource.TypeIndex;
			System.Windows.Forms.ListViewItem.ListViewSubItem subItem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
			subItem.Text = entry.Resource.DisplayPath;
			item.SubItems.Add(subItem);
			subItem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
			subItem.Text = string.Format("{0:X8}", entry.Hash);
			subItem.Font = this.fixedFont;
			item.SubItems.Add(subItem);
			subItem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
			subItem.Text = entry.Partition.ToString();
			item.SubItems.Add(subItem);
			subItem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
			subItem.Text = entry.Offset.ToString();
			item.SubItems.Add(subItem);
			subItem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
			subItem.Text = entry.Length.ToString();
			item.SubItems.Add(subItem);
			subItem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
			subItem.Text = global::ClipboardNames.LanguageTable.Languages[(int)entry.Language].Primary;
			subItem.Font = this.fixedFont;
			item.SubItems.Add(subItem);
			subItem = new System.Windows.Forms.ListViewItem.ListViewSubItem();
			uint? crc32 = entry.Crc32;
			uint? originalCrc32 = entry.OriginalCrc32;
			// Green means the computed CRC32 equals the original value, red means they differ,
			// black means only the computed one is known and dark grey means only the original is known.
			if (crc32 != null && originalCrc32 != null) {
				subItem.Text = string.Format("{0:X8}", crc32);
				if (crc32 == originalCrc32) {
					subItem.ForeColor = System.Drawing.Color.Green;
				} else {
					subItem.ForeColor = System.Drawing.Color.Red;
				}
			} else if (crc32 != null) {
				subItem.Text = string.Format("{0:X8}", crc32);
				subItem.ForeColor = System.Drawing.Color.Black;
			} else if (originalCrc32 != null) {
				subItem.Text = string.Format("{0:X8}", originalCrc32);
				subItem.ForeColor = System.Drawing.Color.DarkGray;
			} else {
				subItem.Text = "";
			}
			subItem.Font = this.fixedFont;
			item.SubItems.Add(subItem);
			e.Item = item;
		}
		private void listView_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e) {
		}
		private void SelectAll() {
			this.listView.BeginUpdate();
			for (int index = 0; index < this.listView.VirtualListSize; index++) {
				this.listView.SelectedIndices.Add(index);
			}
			this.listView.EndUpdate();
		}
		private void DeleteSelected() {
			if (this.listView.SelectedIndices.Count != 0) {
				// Entries are looked up through visibleEntries before the list is rebuilt, so the
				// indices still refer to the current view while removing.
				foreach (int index in this.listView.SelectedIndices) {
					this.bigfile.Entries.Remove(this.visibleEntries[index]);
				}
				// The index is written at once, so a delete cannot be undone by closing without
				// saving.
				this.bigfile.SaveIndex();
				RestartFilterTimer();
			}
		}
		private void CopySelectedInfo() {
			string text = "";
			foreach (int index in this.listView.SelectedIndices) {
				FileDragging.IndexEntry entry = this.visibleEntries[index];
				this.bigfile.EntryIndex.GetOrAddEntry(entry.Hash);
				text += string.Format("{0:X8}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6:X8}\t{7}\t{8}\t{9:X8}\t{10:X8}" + System.Environment.NewLine, entry.Hash, entry.Resource.DisplayPath, entry.Partition, entry.Offset, entry.Length, entry.Language, 0u, entry.Resource.TypeIndex, entry.AbsolutePosition(), entry.Crc32, entry.OriginalCrc32);
			}
			if (text.Length != 0) {
				System.Windows.Forms.Clipboard.SetText(text);
			}
		}
		private void listView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			System.Console.WriteLine("KeyDown");
			// The key is marked handled up front and only released in the final branch, so Ctrl+A,
			// Ctrl+C and Delete are not also processed by the list view.
			e.Handled = true;
			if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.A) {
				SelectAll();
			} else if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.C) {
				CopySelectedInfo();
			} else if (e.KeyCode == System.Windows.Forms.Keys.Delete) {
				DeleteSelected();
			} else {
				e.Handled = false;
			}
		}
		private void btnSave_Click(object sender, System.EventArgs e) {
			SetStatus("Saving index table...");
			this.bigfile.SaveIndex();
			RestartStatusTimer();
		}
		private void btnChannels_Click(object sender, System.EventArgs e) {
			if (!this.channelForm.Visible) {
				this.channelForm.Show(this);
			}
		}
		private void MainForm_Shown(object sender, System.EventArgs e) {
		}
		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			this.channelForm.Stop();
		}
		private void listView_SelectedIndexChanged(object sender, System.EventArgs e) {
			RestartStatusTimer();
		}
		private void listView_Click(object sender, System.EventArgs e) {
			System.Console.WriteLine("Click");
		}
		private void listView_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
			System.Console.WriteLine("MouseClick {0}", this.listView.SelectedIndices.Count);
			// Playback only starts for a single selected .mul entry and only while the channel
			// window is open; any playing sound is stopped first.
			if (this.listView.SelectedIndices.Count == 1) {
				FileDragging.IndexEntry entry = this.visibleEntries[this.listView.SelectedIndices[0]];
				if (this.channelForm.Visible) {
					this.channelForm.Stop();
					if (entry.Resource.DisplayPath.EndsWith(".mul")) {
						try {
							this.channelForm.Play(new global::Ordering.EntryReader(this.bigfile.GetPartition((int)entry.Partition).OpenReader((ulong)entry.Offset), entry));
						} catch (global::DirectSoundPlayback.InvalidFileException) {
							this.channelForm.Stop();
						}
					}
				}
			}
		}
		private void listView_VirtualItemsSelectionRangeChanged(object sender, System.Windows.Forms.ListViewVirtualItemsSelectionRangeChangedEventArgs e) {
			System.Console.WriteLine("VirtualItemsSelectionRangeChanged {0} {1} {2}", e.StartIndex, e.EndIndex, this.listView.SelectedIndices.Count);
			RestartStatusTimer();
		}
		private void btnCompact_Click(object sender, System.EventArgs e) {
			SetStatus("Compacting...");
			this.bigfile.Compact();
			RestartStatusTimer();
		}
		private void RestartStatusTimer() {
			this.statusTimer.Stop();
			this.statusTimer.Start();
		}
		private void SetStatus(string text) {
			// The status timer is stopped so the summary text does not overwrite this message
			// until RestartStatusTimer is called; the strip is repainted at once because the work
			// that follows blocks the message loop.
			this.statusTimer.Stop();
			this.statusLabel.Text = text;
			this.statusStrip.Refresh();
		}
		private void statusTimer_Tick(object sender, System.EventArgs e) {
			this.statusTimer.Stop();
			// Totals use ulong so summing many lengths cannot overflow.
			ulong totalBytes = 0uL;
			foreach (FileDragging.IndexEntry entry in this.visibleEntries) {
				totalBytes += entry.Length;
			}
			ulong selectedBytes = 0uL;
			foreach (int index in this.listView.SelectedIndices) {
				selectedBytes += this.visibleEntries[index].Length;
			}
			this.statusLabel.Text = string.Format("Selection: {0:#,0} of {1:#,0} entries, {2:#,0} of {3:#,0} bytes", this.listView.SelectedIndices.Count, this.visibleEntries.Count, selectedBytes, totalBytes);
		}
		private void deleteMenuItem_Click(object sender, System.EventArgs e) {
			DeleteSelected();
		}
		private void copyInfoMenuItem_Click(object sender, System.EventArgs e) {
			CopySelectedInfo();
		}
		private void cbOpenGame_SelectedIndexChanged(object sender, System.EventArgs e) {
			this.bigfile.Reset();
			this.bigfile.DataDirectory = null;
			this.btnCompact.Enabled = false;
			this.btnSave.Enabled = false;
			// Item 0 is the empty entry meaning no game; selecting it just leaves the bigfile
			// reset and empty.
			if (this.cbOpenGame.SelectedIndex != 0) {
				object installPath;
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Crystal Dynamics\\" + this.cbOpenGame.SelectedItem.ToString());
				if (key != null) {
					installPath = key.GetValue("InstallPath");
					key.Close();
				} else {
					installPath = null;
				}
				// The install path from the registry wins; otherwise the user is asked for the
				// folder, and a cancelled dialog leaves no data directory.
				if (key != null && installPath != null) {
					this.bigfile.DataDirectory = installPath as string;
				} else if (this.folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					this.bigfile.DataDirectory = this.folderBrowserDialog.SelectedPath;
				} else {
					this.bigfile.DataDirectory = null;
				}
				try {
					// The metadata folder is named after the game with colons turned into dots,
					// since colons are not valid in folder names.
					string folder = this.cbOpenGame.SelectedItem.ToString().Replace(":", ".") + "/";
					this.bigfile.EntryIndex.Reset();
					this.bigfile.OriginalCrc32s.Clear();
					SetStatus("Loading file properties...");
					this.bigfile.LoadFileNames(folder + "filenames.txt");
					// The second and third name files are optional; a missing file is ignored,
					// while a missing first name list, type list, CRC32 list or bigfile aborts
					// loading.
					try {
						this.bigfile.LoadFileNames(folder + "filenames2.txt");
					} catch (System.IO.FileNotFoundException) {
					}
					try {
						this.bigfile.LoadFileNames(folder + "filenames3.txt");
					} catch (System.IO.FileNotFoundException) {
					}
					this.bigfile.LoadFileTypes(folder + "filetypes.txt");
					SetStatus("Loading original CRC32s...");
					this.bigfile.LoadOriginalCrc32s(folder + "filecrc32.txt");
					SetStatus("Opening bigfile...");
					this.bigfile.LoadEntries();
					this.btnCompact.Enabled = true;
					this.btnSave.Enabled = true;
				} catch (System.IO.FileNotFoundException ex) {
					System.Windows.Forms.MessageBox.Show("Unable to open metadata or bigfile (" + ex.FileName + ").", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					// Resetting to item 0 re-enters this handler, which resets the bigfile and
					// leaves Save and Compact disabled.
					this.cbOpenGame.SelectedIndex = 0;
				}
			}
			RestartFilterTimer();
		}
		protected override void Dispose(bool disposing) {
			if (disposing) {
				try {
					DisposeComponents();
				} finally {
					try {
						base.Dispose(true);
					} finally {
						// The channel form is disposed last, in a finally block, so it is released
						// even if disposing the components or the base form throws.
						this.channelForm.Dispose();
					}
				}
			} else {
				base.Dispose(false);
			}
		}
	}
}
