/*
 * Runs the main window. Main starts the form with visual styles on, and the constructor creates
 * the bigfile, the visible-entry list, the channel window, the comparer and a monospace font
 * before InitializeComponent. Load fills the language and type lists from the static tables and
 * selects every item. Verify recomputes each entry's CRC32 from its partition file and then
 * redraws the list.
 */
using System;
using System.Windows.Forms;

namespace AudioChannels {
	public partial class MainForm : Form {
		/// <summary>
		/// Console.Out as it was when the form was built, kept so that checking the console box
		/// again can restore it after TextWriter.Null replaced it.
		/// </summary>
		private readonly System.IO.TextWriter console = System.Console.Out;
		[STAThread]
		private static void Main() {
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
		public MainForm() {
			this.bigfile = new H.Bigfile();
			this.visibleEntries = new System.Collections.Generic.List<FileDragging.IndexEntry>();
			this.channelForm = new ChannelForm();
			this.comparer = new global::FileDragging.AscendingHashComparer();
			this.fixedFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8.25f);
			InitializeComponent();
		}
		private void MainForm_Load(object sender, System.EventArgs e) {
			// Item n stands for language n and file type n, as MatchesFilter reads them.
			foreach (global::Keys.RecordKey language in global::ClipboardNames.LanguageTable.Languages) {
				this.lbLanguages.Items.Add(language.Secondary);
			}
			foreach (global::Headers.TextKey type in global::Weighting.FileTypeTable.Types) {
				this.lbExtensions.Items.Add(type.Alias);
			}
			for (int index = 0; index < this.lbLanguages.Items.Count; index++) {
				this.lbLanguages.SetSelected(index, true);
			}
			for (int index = 0; index < this.lbExtensions.Items.Count; index++) {
				this.lbExtensions.SetSelected(index, true);
			}
			UpdateLanguageMask();
		}
		private unsafe void btnVerify_Click(object sender, System.EventArgs e) {
			SetStatus("Verifying CRC32s...");
			// One 1 MiB buffer serves every entry, so a 2.5 MiB entry is read as 1 MiB, 1 MiB and
			// 0.5 MiB.
			byte[] buffer = new byte[1048576];
			foreach (FileDragging.IndexEntry entry in this.bigfile.Entries) {
				System.IO.BinaryReader reader = this.bigfile.GetPartition((int)entry.Partition).OpenReader((ulong)entry.Offset);
				// The CRC starts from all ones and is inverted at the end, and the running value
				// goes into each ComputeChecksum call so the chunks chain.
				uint crc = uint.MaxValue;
				uint remaining = entry.Length;
				int read;
				// The loop ends at the entry's length or when the stream returns no bytes; in the
				// second case the CRC covers fewer bytes.
				while (remaining != 0 && (read = reader.Read(buffer, 0, (int)System.Math.Min(remaining, (uint)buffer.Length))) != 0) {
					fixed (byte* data = buffer) {
						crc = global::Collation.SamiExtractor.ComputeChecksum(data, (uint)read, crc);
					}
					remaining -= (uint)read;
				}
				reader.Close();
				entry.Crc32 = ~crc;
			}
			this.listView.Refresh();
			RestartStatusTimer();
		}
		private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// The web address the label shows, opened by the system's URL opener.
			string text = this.linkLabel.Text;
			int start = text.IndexOf("http://");
			string address = text.Substring(start, text.IndexOf(' ', start) - start);
			try {
				System.Diagnostics.Process.Start(address);
			} catch (System.ComponentModel.Win32Exception) {
				// Mono starts no opener for a web address by itself; xdg-open is the freedesktop one.
				System.Diagnostics.Process.Start("xdg-open", address);
			}
		}
		private void cbShowConsole_CheckedChanged(object sender, System.EventArgs e) {
			// Unchecked, the debug lines go nowhere.
			System.Console.SetOut(this.cbShowConsole.Checked ? this.console : System.IO.TextWriter.Null);
		}
	}
}
