/*
 * Names six button positions, each pairing a left, middle or right column with top or bottom.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velocity.Themes.Futuristic
{
    public enum FutureButtonTypes
    {
        LeftTop,
        LeftBottom,
        MiddleTop,
        MiddleBottom,
        RightTop,
        RightBottom
    }
}
