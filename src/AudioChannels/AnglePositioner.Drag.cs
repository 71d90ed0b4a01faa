namespace AudioChannels {
    using System;
    using System.Drawing;

    public partial class AnglePositioner {
        /// <summary>
        /// Moves the dragged point to the mouse in unit coordinates, snapped to the default points
        /// while SnapToDefaultPoints is on, and reports it so that its channel plays alone.
        /// </summary>
        private unsafe void HandleMouseMove(Object sender, System.Windows.Forms.MouseEventArgs e) {
            int selected = this.SelectedIndex;
            if (selected >= 0) {
                float x = (e.X - this.CenterX) / this.Scale;
                float y = (this.CenterY - e.Y) / this.Scale;
                if (this.SnapToDefaultPoints && !this.SnapPoint(&x, &y, 0.7071f, 0.7071f) && !this.SnapPoint(&x, &y, 1f, 0f)) {
                    this.SnapPoint(&x, &y, 0.3827f, 0.9239f);
                }
                this.Positions[selected] = new PointF(x, y);
                this.Invalidate();
                this.RaiseIndexChanged(selected);
            }
        }
    }
}
