/*
 * Runs a drag-and-drop of a FileDataObject on a thread of its own in a single-threaded apartment.
 * The constructor stores its arguments and starts that thread at once. The thread hosts and shows
 * this control, then blocks in DoDragDrop offering a copy until the drag ends, with Escape
 * cancelling it.
 */
namespace DragHost {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    internal sealed class DragInitiator : UserControl {
        public readonly Thread DragThread;
        public Control Owner;
        public global::FileDragging.FileDataObject Data;
        public global::Ordering.DropEffectHandler Source;

        public DragInitiator(global::FileDragging.FileDataObject data, Control owner, global::Ordering.DropEffectHandler source) {
            this.DragThread = new Thread(new ParameterizedThreadStart(DragInitiator.ThreadProc));
            // DoDragDrop needs a single-threaded apartment.
            this.DragThread.SetApartmentState(ApartmentState.STA);
            this.Owner = owner;
            this.Data = data;
            this.Source = source;
            // If Start throws, the control is disposed.
            bool started = false;
            try {
                this.DragThread.Start(this);
                started = true;
            } finally {
                if (!(started)) {
                    base.Dispose(true);
                }
            }
        }

        private void HandleGiveFeedback(Object sender, System.Windows.Forms.GiveFeedbackEventArgs e) {
        }

        private void HandleQueryContinueDrag(Object sender, System.Windows.Forms.QueryContinueDragEventArgs e) {
            // Escape cancels the drag; otherwise the action the drag loop proposes stands.
            if (e.EscapePressed) {
                e.Action = DragAction.Cancel;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsDragging() {
            // True while the drag thread runs, that is until DoDragDrop returns.
            return this.DragThread.IsAlive;
        }

        private void StartDrag() {
            this.DragThread.Start(this);
        }

        private void AbortDrag() {
            this.DragThread.Abort();
        }

        private void RunDrag() {
            Console.WriteLine("Main");
            new Container().Add(this);
            this.AllowDrop = true;
            this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.HandleQueryContinueDrag);
            this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.HandleGiveFeedback);
            this.Name = "";
            this.Size = new Size(38, 17);
            base.Text = "";
            this.Show();
            this.Visible = true;
            // Blocks this thread until the drop completes or is cancelled; a drop target reads the
            // files through FileDataObject.GetData.
            this.DoDragDrop(this.Data, DragDropEffects.Copy);
            Console.WriteLine("Main ended");
        }

        private static void ThreadProc(Object initiator) {
            ((DragInitiator)initiator).RunDrag();
        }
    }
}
