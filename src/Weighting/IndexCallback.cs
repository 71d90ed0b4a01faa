/*
 * Declares a callback that receives a single int index and returns nothing.
 */
namespace Weighting
{
    public delegate void IndexCallback(int index);
}
