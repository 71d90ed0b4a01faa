namespace AudioChannels {
    using System;

    public partial class AnglePositioner {
        private void HandleMouseMove(Object i, System.Windows.Forms.MouseEventArgs j) {
            throw new NotImplementedException();
        }
    }
}
