/*
 * Declares a callback that takes a sender and a DragDropEffects value and returns a
 * DragDropEffects value.
 */
using System.Windows.Forms;

namespace Ordering
{
    internal delegate DragDropEffects DropEffectHandler(object sender,
        System.Windows.Forms.DragDropEffects effects);
}
