namespace AudioChannels {
    using System;
    using System.Drawing;

    public partial class AnglePositioner {
        /// <summary>
        /// Moves the dragged point to the mouse in unit coordinates, snapped to the default points
        /// while SnapToDefaultPoints is on, and reports it so that its channel plays alone.
        /// </summary>
        private unsafe void HandleMouseMove(Object i, System.Windows.Forms.MouseEventArgs j) {
            int k = this.SelectedIndex;
            if (k >= 0) {
                float x = (j.X - this.CenterX) / this.Scale;
                float y = (this.CenterY - j.Y) / this.Scale;
                if (this.SnapToDefaultPoints && !this.SnapPoint(&x, &y, 0.7071f, 0.7071f) && !this.SnapPoint(&x, &y, 1f, 0f)) {
                    this.SnapPoint(&x, &y, 0.3827f, 0.9239f);
                }
                this.Positions[k] = new PointF(x, y);
                this.Invalidate();
                this.RaiseIndexChanged(k);
            }
        }
    }
}
