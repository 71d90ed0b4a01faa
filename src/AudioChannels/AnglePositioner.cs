/*
 * Draws eight movable points over a grid with two circles and lets the user select or toggle them
 * with the mouse. Positions hold unit coordinates with Y pointing up. HandleResize derives the
 * pixel scale and center that HandlePaint and HandleMouseDown both use to map those coordinates to
 * pixels; until a resize has run, Scale and the center are zero and every point maps to the
 * top-left corner. A left click selects a point and saves its position, and left mouse-up clears
 * the selection. Leaving the control restores the saved position instead. Selection changes and
 * snap-mode changes go out through the two callback lists, where -1 means no point is selected.
 */
namespace AudioChannels {
    using Markers;
    using Weighting;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class AnglePositioner : UserControl {
        /// <summary>
        /// Point coordinates in units of Scale pixels, X to the right and Y up; the array length is
        /// PointCount.
        /// </summary>
        public System.Drawing.PointF[] Positions;
        /// <summary>
        /// Per-point enabled flag, parallel to Positions; a right click flips it, and it picks
        /// green or red when painting.
        /// </summary>
        public bool[] PointEnabled;
        private IndexCallback indexChanged;
        private FlagChangedHandler stateChanged;
        /// <summary>
        /// True while Shift is not held; OnStateChanged reports each change.
        /// </summary>
        public bool SnapToDefaultPoints;
        public static float HitRadius;
        /// <summary>
        /// Index of the point being dragged, or -1 for none; HandlePaint draws this point in
        /// yellow, on top of the others.
        /// </summary>
        public int SelectedIndex;
        /// <summary>
        /// Position of the selected point at mouse-down, written back if the mouse leaves the
        /// control before release.
        /// </summary>
        public System.Drawing.PointF SavedPoint;
        /// <summary>
        /// MaxX and MaxY are the last pixel column and row of the client area.
        /// </summary>
        public float MaxX;
        public float MaxY;
        /// <summary>
        /// Pixels per unit, a quarter of the smaller client dimension, so the outer circle of
        /// radius 2 units fits the control. Example: a 142x142 client gives MaxX 141, Scale 35.25
        /// and CenterX 70.5.
        /// </summary>
        public float Scale;
        public float CenterX;
        public float CenterY;
        /// <summary>
        /// Points with an index below this count get the brighter colors; the constructor sets 0,
        /// so every point starts dim.
        /// </summary>
        public int ActiveCount;
        /// <summary>
        /// Length of Positions and PointEnabled; the constructor writes indices 0 through 7, so it
        /// must be at least 8.
        /// </summary>
        public static int PointCount;
        private System.Drawing.Font labelFont;
        private System.Drawing.SolidBrush labelBrush;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Synchronized locks on this instance, so concurrent adds and removes cannot lose a
        /// handler from the combined delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddIndexChanged(IndexCallback handler) {
            this.indexChanged = (IndexCallback)Delegate.Combine(this.indexChanged, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveIndexChanged(IndexCallback handler) {
            this.indexChanged = (IndexCallback)Delegate.Remove(this.indexChanged, handler);
        }

        protected void OnIndexChanged(Int32 index) {
            // Reading the field once into a local means a concurrent removal cannot null it
            // between the check and the call.
            IndexCallback handler = this.indexChanged;
            if ((handler != null)) {
                handler.Invoke(index);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddStateChanged(FlagChangedHandler handler) {
            this.stateChanged = (FlagChangedHandler)Delegate.Combine(this.stateChanged, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveStateChanged(FlagChangedHandler handler) {
            this.stateChanged = (FlagChangedHandler)Delegate.Remove(this.stateChanged, handler);
        }

        protected void OnStateChanged([MarshalAs(UnmanagedType.U1)] bool snap) {
            FlagChangedHandler handler = this.stateChanged;
            if ((handler != null)) {
                handler.Invoke(snap);
            }
        }

        /// <summary>
        /// Joins the given container; if Add throws, the partly built control is disposed.
        /// </summary>
        public AnglePositioner(IContainer container) : this() {
            bool added = false;
            try {
                container.Add(this);
                added = true;
            } finally {
                if (!(added)) {
                    base.Dispose(true);
                }
            }
        }

        public AnglePositioner() : base() {
            bool done = false;
            try {
                this.InitializeComponent();
                this.labelFont = new Font("Arial", 16.0f);
                this.labelBrush = new SolidBrush(Color.Green);
                this.SelectedIndex = -1;
                this.Dock = DockStyle.Fill;
                this.ActiveCount = 0;
                this.SnapToDefaultPoints = true;
                // Runs before any handler can have been added, so no subscriber receives this
                // first notice.
                this.OnStateChanged(true);
                this.PointEnabled = new bool[PointCount];
                int n = 0;
                // The do-while body runs at least once, so a PointCount of 0 would throw here.
                do {
                    this.PointEnabled[n] = true;
                    n = n + 1;
                } while (n < PointCount);
                this.Positions = new PointF[PointCount];
                // All eight defaults lie on the unit circle, since 0.7071² + 0.7071² and 0.3827² +
                // 0.9239² both come to about 1, so they sit on the inner circle HandlePaint draws.
                this.Positions[0] = new PointF(-0.7071f, 0.7071f);
                this.Positions[1] = new PointF(0.7071f, 0.7071f);
                this.Positions[2] = new PointF(-0.7071f, -0.7071f);
                this.Positions[3] = new PointF(0.7071f, -0.7071f);
                this.Positions[4] = new PointF(-1f, 0f);
                this.Positions[5] = new PointF(1f, 0f);
                this.Positions[6] = new PointF(-0.3827f, -0.9239f);
                this.Positions[7] = new PointF(0.3827f, -0.9239f);
                done = true;
            } finally {
                if (!(done)) {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Lets outside code raise the index callback; the mouse handlers go through it as well.
        /// </summary>
        public void RaiseIndexChanged(int index) {
            this.OnIndexChanged(index);
        }

        private void DisposeComponents() {
            Container container = this.components;
            if (container != null) {
                container.Dispose();
            }
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.BorderStyle = BorderStyle.Fixed3D;
            this.DoubleBuffered = true;
            this.Name = "Positioner";
            this.Size = new Size(146, 146);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HandleMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.HandleMouseMove);
            this.Resize += new System.EventHandler(this.HandleResize);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.HandleKeyUp);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HandlePaint);
            this.MouseLeave += new System.EventHandler(this.HandleMouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HandleMouseUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Subtracting 1 gives the last addressable pixel, so lines drawn out to MaxX and MaxY end
        /// inside the client area.
        /// </summary>
        private void HandleResize(Object sender, EventArgs e) {
            this.MaxX = this.ClientSize.Width - 1;
            float height = this.ClientSize.Height - 1;
            this.MaxY = height;
            this.Scale = Math.Min(this.MaxX, height) * 0.25f;
            this.CenterX = this.MaxX * 0.5f;
            this.CenterY = this.MaxY * 0.5f;
        }

        private void HandlePaint(Object sender, PaintEventArgs e) {
            Brush brush;
            Pen gridPen = new Pen(Color.Gray);
            // Five lines per axis, at -2 through 2 Scale steps from the center, matching the outer
            // circle's radius of 2 units.
            int step = -2;
            do {
                float x = (float)((double)this.Scale * step + this.CenterX);
                e.Graphics.DrawLine(gridPen, x, 0f, x, this.MaxY);
                step = step + 1;
            } while (step <= 2);
            step = -2;
            do {
                float y = (float)((double)this.Scale * step + this.CenterY);
                e.Graphics.DrawLine(gridPen, 0f, y, this.MaxX, y);
                step = step + 1;
            } while (step <= 2);
            gridPen.Dispose();
            Pen circlePen = new Pen(Color.Black);
            float outerSize = this.Scale * 4f;
            double outerRadius = this.Scale * 2d;
            // DrawEllipse takes the bounding box, so its corner is the center minus the radius of
            // 2 Scale.
            e.Graphics.DrawEllipse(circlePen, (float)(this.CenterX - outerRadius), (float)(this.CenterY - outerRadius), outerSize, outerSize);
            float innerSize = this.Scale * 2f;
            // The inner circle has radius Scale, the unit circle on which the default points lie.
            e.Graphics.DrawEllipse(circlePen, (float)((double)this.CenterX - this.Scale), (float)((double)this.CenterY - this.Scale), innerSize, innerSize);
            circlePen.Dispose();
            int count = this.Positions.Length;
            for (int k = 0; k < count; k++) {
                PointF point = this.Positions[k];
                float x = (float)((double)point.X * this.Scale + this.CenterX);
                // Screen Y grows downward, so unit Y is subtracted from CenterY. With Scale 35.25
                // and center 70.5, point (0.7071, 0.7071) lands near pixel (95.4, 45.6).
                float y = (float)(this.CenterY - (double)point.Y * this.Scale);
                // Enabled points are green and disabled ones red, at full intensity below
                // ActiveCount and half intensity from ActiveCount on.
                if (k >= this.ActiveCount) {
                    if (this.PointEnabled[k]) {
                        brush = new SolidBrush(Color.FromArgb(0, 128, 0));
                    }
                    else {
                        brush = new SolidBrush(Color.FromArgb(128, 0, 0));
                    }
                }
                else if (this.PointEnabled[k]) {
                    brush = new SolidBrush(Color.FromArgb(0, 255, 0));
                }
                else {
                    brush = new SolidBrush(Color.FromArgb(255, 0, 0));
                }
                // The selected point's regular dot is skipped and painted yellow after the loop,
                // but its label is still drawn.
                if (k != this.SelectedIndex) {
                    e.Graphics.FillEllipse(brush, (float)(x - HitRadius * 0.5), (float)(y - HitRadius * 0.5), HitRadius, HitRadius);
                }
                e.Graphics.DrawString(k.ToString(), this.labelFont, this.labelBrush, x, y);
                brush.Dispose();
            }
            int selected = this.SelectedIndex;
            if (selected >= 0) {
                PointF point = this.Positions[selected];
                double y = this.CenterY - (double)point.Y * this.Scale;
                double x = (double)point.X * this.Scale + this.CenterX;
                e.Graphics.FillEllipse(Brushes.Yellow, (float)(x - HitRadius * 0.5), (float)(y - HitRadius * 0.5), HitRadius, HitRadius);
            }
        }

        /// <summary>
        /// Hit-test: the first point by index whose center lies within HitRadius pixels of the
        /// cursor wins, so a lower index takes precedence where dots overlap.
        /// </summary>
        private void HandleMouseDown(Object sender, System.Windows.Forms.MouseEventArgs e) {
            int count = this.Positions.Length;
            int hit = -1;
            for (int k = 0; k < count; k++) {
                PointF point = this.Positions[k];
                float dx = (float)((float)e.X - ((double)point.X * this.Scale + this.CenterX));
                float dy = (float)((float)e.Y - (this.CenterY - (double)point.Y * this.Scale));
                if (Math.Sqrt((double)dx * dx + (double)dy * dy) <= HitRadius) {
                    hit = k;
                    break;
                }
            }
            if (hit >= 0) {
                // Left starts a drag by selecting the point and saving its position; right toggles
                // the point's enabled flag and reports -1, since it selects nothing.
                if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                    this.SelectedIndex = hit;
                    this.SavedPoint = this.Positions[hit];
                    this.RaiseIndexChanged(hit);
                } else if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                    this.PointEnabled[hit] = !this.PointEnabled[hit];
                    this.RaiseIndexChanged(-1);
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Moves a coordinate onto target, -target, 2·target or -2·target when it lies in the
        /// window from 0.1 below (exclusive) to 0.1 above (inclusive), trying them in that order.
        /// Example: with target 0.7071, 0.65 lies in (0.6071, 0.8071] and becomes 0.7071, while 1.3
        /// misses every window and stays put.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool SnapAxis(float* coordinate, float target) {
            double tolerance = 0.1f;
            if (*coordinate > target - tolerance && *coordinate <= target + tolerance) {
                *coordinate = target;
                return true;
            }
            float mirrored = -target;
            // The upper bound tolerance - target equals -target + tolerance, which mirrors the first test.
            if (*coordinate > mirrored - tolerance && *coordinate <= tolerance - target) {
                *coordinate = mirrored;
                return true;
            }
            double doubled = target * 2d;
            if (*coordinate > doubled - tolerance && *coordinate <= doubled + tolerance) {
                *coordinate = target * 2f;
                return true;
            }
            if (*coordinate > mirrored * 2d - tolerance && *coordinate <= tolerance - doubled) {
                *coordinate = target * -2f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Snaps a point to one target pair, first as (targetX, targetY) and then swapped, each
        /// axis allowing the sign and doubling variants of SnapAxis.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool SnapPoint(float* x, float* y, float targetX, float targetY) {
            // Saved because SnapAxis changes X before Y is tried, so a pair where only X matched
            // must be undone.
            float savedX = *x;
            float savedY = *y;
            if (this.SnapAxis(x, targetX) && this.SnapAxis(y, targetY)) {
                return true;
            }
            *x = savedX;
            *y = savedY;
            if (this.SnapAxis(x, targetY) && this.SnapAxis(y, targetX)) {
                return true;
            }
            *x = savedX;
            *y = savedY;
            return false;
        }

        /// <summary>
        /// Leaving mid-drag cancels the move: the saved position is restored, the selection cleared
        /// and -1 reported.
        /// </summary>
        private void HandleMouseLeave(Object sender, EventArgs e) {
            int selected = this.SelectedIndex;
            if (selected >= 0) {
                this.Positions[selected] = this.SavedPoint;
                this.SelectedIndex = -1;
                this.Invalidate();
                this.RaiseIndexChanged(-1);
            }
        }

        /// <summary>
        /// Releasing the left button keeps the current position, unlike HandleMouseLeave, which
        /// reverts it.
        /// </summary>
        private void HandleMouseUp(Object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                this.SelectedIndex = -1;
                this.Invalidate();
                this.RaiseIndexChanged(-1);
            }
        }

        private void HandleKeyDown(Object sender, System.Windows.Forms.KeyEventArgs e) {
            // Holding Shift turns snapping off and releasing it turns snapping back on.
            if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey) {
                this.SnapToDefaultPoints = false;
                this.OnStateChanged(false);
            }
        }

        private void HandleKeyUp(Object sender, System.Windows.Forms.KeyEventArgs e) {
            if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey) {
                this.SnapToDefaultPoints = true;
                this.OnStateChanged(true);
            }
        }

        /// <summary>
        /// The container, label font and brush are released only on an explicit Dispose, not from a
        /// finalizer; the finally block runs the base Dispose even if one of them throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.DisposeComponents();
                    this.labelFont?.Dispose();
                    this.labelBrush?.Dispose();
                }
                finally {
                    base.Dispose(true);
                }
            }
            else {
                base.Dispose(false);
            }
        }

        static AnglePositioner() {
            PointCount = 8;
            // Hit radius in pixels, also used as the drawn dot's width and height.
            HitRadius = 8f;
        }
    }
}
