/*
 * Holds Win32's window rectangle, with position and size derived from its edges.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Talrotro.Util
{
    public static class WindowLocation
    {
        /// <summary>
        /// A window rectangle in screen coordinates, as user32's GetWindowRect fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Sequential layout keeps this field order for marshaling to the native struct.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public Point Location
            {
                get { return new Point(Left, Top); }
            }

            /// <summary>
            /// Left 100 and Right 300 give Width 200; Height subtracts Top from Bottom the same
            /// way.
            /// </summary>
            public int Width
            {
                get { return Right - Left; }
            }

            public int Height
            {
                get { return Bottom - Top; }
            }
        }
    }
}
