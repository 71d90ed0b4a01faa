/*
 * Plays one EntryReader at a time through DirectSound in a small topmost tool window, where an
 * AnglePositioner places each channel's 3D buffer. Load creates the sound device and sets up the
 * listener. Play does nothing until that device exists; it stops any previous player before
 * starting a new StreamingPlayer. Positioner callbacks, the snap checkbox and key '1' all lead to
 * UpdateChannels, which recomputes every buffer's direction and volume.
 */
using DirectSoundPlayback;
using Ordering;
using Markers;
using Weighting;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;

namespace AudioChannels {
	public class ChannelForm : Form {
		Device soundDevice;
		StreamingPlayer currentPlayer;

		Button btnOk;
		AnglePositioner positioner;

		public ChannelForm() {
			InitializeComponent();
			positioner = new AnglePositioner();
			// The positioner is built after InitializeComponent because it is added to panel1,
			// which must already exist.
			positioner.AddStateChanged(new FlagChangedHandler(this.SetSnap));
			positioner.AddIndexChanged(new IndexCallback(OnIndexChanged));
			positioner.Location = new Point(0, 0);
			positioner.Name = "positioner";
			positioner.Size = new Size(798, 22);
			panel1.Controls.Add(positioner);
		}

		Panel panel1;
		CheckBox bSnap;
		CheckBox bRepeat;
		StatusStrip statusStrip;
		ToolStripStatusLabel statusLabel;
		ToolStripProgressBar pbPlayPosition;
		System.ComponentModel.Container components;

		private void DisposeComponents() {
			System.ComponentModel.Container container = components;
			if (container != null) {
				container.Dispose();
			}
		}

		private void InitializeComponent() {
			btnOk = new Button();
			panel1 = new Panel();
			bSnap = new CheckBox();
			bRepeat = new CheckBox();
			statusStrip = new StatusStrip();
			statusLabel = new ToolStripStatusLabel();
			pbPlayPosition = new ToolStripProgressBar();
			statusStrip.SuspendLayout();
			SuspendLayout();
			btnOk.Location = new Point(242, 341);
			btnOk.Name = "btnOk";
			btnOk.Size = new Size(70, 23);
			btnOk.TabIndex = 1;
			btnOk.Text = "Close";
			btnOk.UseVisualStyleBackColor = true;
			btnOk.Click += new EventHandler(this.btnOk_Click);
			panel1.Location = new Point(12, 12);
			panel1.Name = "panel1";
			panel1.Size = new Size(300, 300);
			panel1.TabIndex = 2;
			bSnap.AutoSize = true;
			bSnap.Checked = true;
			bSnap.CheckState = CheckState.Checked;
			bSnap.Location = new Point(12, 327);
			bSnap.Name = "bSnap";
			bSnap.Size = new Size(129, 17);
			bSnap.TabIndex = 0;
			bSnap.Text = "Snap to default points";
			bSnap.UseVisualStyleBackColor = true;
			bSnap.CheckedChanged += new EventHandler(bSnap_CheckedChanged);
			bRepeat.AutoSize = true;
			bRepeat.Location = new Point(12, 350);
			bRepeat.Name = "bRepeat";
			bRepeat.Size = new Size(61, 17);
			bRepeat.TabIndex = 0;
			bRepeat.Text = "Repeat";
			bRepeat.UseVisualStyleBackColor = true;
			bRepeat.CheckedChanged += new EventHandler(this.bRepeat_CheckedChanged);
			statusStrip.Items.AddRange(new ToolStripItem[] { statusLabel, pbPlayPosition });
			statusStrip.Location = new Point(0, 375);
			statusStrip.Name = "statusStrip1";
			statusStrip.Size = new Size(326, 22);
			statusStrip.SizingGrip = false;
			statusStrip.TabIndex = 3;
			statusStrip.Text = "statusStrip1";
			statusLabel.Name = "statusLabel";
			statusLabel.Size = new Size(11, 17);
			statusLabel.Text = ".";
			pbPlayPosition.Name = "pbPlayPosition";
			pbPlayPosition.Size = new Size(100, 16);
			pbPlayPosition.Style = ProgressBarStyle.Continuous;
			pbPlayPosition.Visible = false;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(326, 397);
			ControlBox = false;
			Controls.Add(statusStrip);
			Controls.Add(bRepeat);
			Controls.Add(bSnap);
			Controls.Add(panel1);
			Controls.Add(btnOk);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ChannelForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			Text = "Audio channels";
			TopMost = true;
			// The form sees key '1' first, whichever of its controls has the focus.
			KeyPreview = true;
			KeyPress += new KeyPressEventHandler(this.ChannelForm_KeyPress);
			Load += new EventHandler(this.ChannelForm_Load);
			statusStrip.ResumeLayout(false);
			statusStrip.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Hides instead of closing, so the form and its device stay available for later Play
		/// calls.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e) {
			Stop();
			Hide();
		}

		/// <summary>
		/// An index of 0 or more solos that channel; -1 plays the channels marked in PointEnabled.
		/// Positions and PointEnabled must have at least Buffers3D.Length entries.
		/// </summary>
		void UpdateChannels(int index) {
			StreamingPlayer player = currentPlayer;
			if (player != null) {
				for (int i = 0; i < player.Buffers3D.Length; i++) {
					double x = positioner.Positions[i].X;
					double y = positioner.Positions[i].Y;
					double dist = Math.Sqrt(y * y + x * x);
					// A point at the origin has no direction, so it is moved just in front with
					// dist 0.1, giving direction (0, 0, 0.01).
					if (dist < 0.001) {
						dist = 0.1;
						x = 0;
						y = 0.001;
					}
					// Volume is in hundredths of a decibel and falls with distance to the fourth
					// power: dist 1 gives -100, dist 2 gives -1600.
					int attenuation = (int)(Math.Pow(dist, 4) * -100);
					currentPlayer.Buffers3D[i].Position = new Microsoft.DirectX.Vector3((float)(x / dist), 0, (float)(y / dist));
					int volume;
					if (index >= 0) volume = index == i ? attenuation : -10000;
					else volume = positioner.PointEnabled[i] ? attenuation : -10000;
					// dist 4 gives -25600, which is raised to -10000, the same value used for
					// muted channels.
					volume = Math.Max(volume, -10000);
					currentPlayer.Buffers[i].Volume = volume;
				}
			}
		}

		private void SetSnap(bool snap) {
			bSnap.Checked = snap;
		}

		private void bSnap_CheckedChanged(object sender, EventArgs e) {
			positioner.SnapToDefaultPoints = bSnap.Checked;
			this.UpdateChannels(-1);
		}

		/// <summary>
		/// A null player clears the status label and resets the progress bar to 0.
		/// </summary>
		private void SetPlayer(StreamingPlayer player) {
			currentPlayer = player;
			if (player != null) {
				EntryReader source = player.Source;
				// 441000 samples at 44100 Hz give 10.00 s.
				TimeSpan duration = TimeSpan.FromSeconds((double)source.SampleCount / source.SampleRate);
				statusLabel.Text = string.Format("{0} channels, {1} Hz, {2:F2} s",
				source.ChannelCount, source.SampleRate, duration.TotalSeconds);
				pbPlayPosition.Value = 0;
				pbPlayPosition.Maximum = (int)player.Source.SampleCount;
				positioner.ActiveCount = (int)player.Source.ChannelCount;
				positioner.Invalidate();
				this.UpdateChannels(-1);
			} else {
				statusLabel.Text = "";
				pbPlayPosition.Value = 0;
			}
		}

		private void OnIndexChanged(int index) {
			this.UpdateChannels(index);
		}

		public void Stop() {
			StreamingPlayer player = currentPlayer;
			if (player != null) {
				player.Stop();
				currentPlayer = null;
				this.SetPlayer(null);
			}
		}

		public void Play(EntryReader entry) {
			if (soundDevice != null) {
				this.Stop();
				currentPlayer = new StreamingPlayer(soundDevice, entry, bRepeat.Checked);
				// Channels are positioned before playback starts, so no channel is heard at its
				// default placement first.
				this.UpdateChannels(-1);
				currentPlayer.StartPlayback();
				this.SetPlayer(currentPlayer);
			}
		}

		private void ChannelForm_Load(object sender, EventArgs e) {
			soundDevice = new Device();
			soundDevice.SetCooperativeLevel(this, CooperativeLevel.Priority);
			BufferDescription bufferDescription = null;
			try {
				bufferDescription = new BufferDescription();
				bufferDescription.PrimaryBuffer = true;
				bufferDescription.Control3D = true;
				Listener3D listener = new Listener3D(
					new Microsoft.DirectX.DirectSound.Buffer(bufferDescription, soundDevice));
				// The listener sits at the origin facing +z with +y up, matching the x-z plane
				// where UpdateChannels places the buffers.
				var up = new Microsoft.DirectX.Vector3(0f, 1, 0f);
				var forward = new Microsoft.DirectX.Vector3(0f, 0, 1f);
				Listener3DOrientation orientation = new Listener3DOrientation(forward, up);
				var pos = new Microsoft.DirectX.Vector3(0, 0, 0f);
				listener.Position = pos;
				listener.Orientation = orientation;
			} finally {
				if (bufferDescription != null) bufferDescription.Dispose();
			}

		}

		private void bRepeat_CheckedChanged(object sender, EventArgs e) {
			if (currentPlayer != null) currentPlayer.Looping = bRepeat.Checked;
		}

		private void ChannelForm_KeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == '1') {
				var ch = positioner.PointEnabled;
				// Toggles the first channel, then raises the index change with -1 so the enabled
				// flags are applied rather than a solo.
				ch[0] = !ch[0];
				positioner.RaiseIndexChanged(-1);
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				try {
					// The player is stopped and the sound device released with the form.
					this.Stop();
					if (soundDevice != null) soundDevice.Dispose();
					DisposeComponents();
				} finally {
					base.Dispose(true);
				}
			} else {
				base.Dispose(false);
			}
		}
	}
}
