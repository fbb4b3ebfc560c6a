/*
 * Tells whether a key action fires on key up or on key down.
 */
namespace TorraTia.Utility
{
    public enum KeyEventAction { KeyUp, KeyDown }
}
