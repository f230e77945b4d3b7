/*
 * Input enums for axes and mouse buttons.
 */
namespace HotKey
{
    public enum AxisState
    {
        Vertical,
        Horizontal,
        MouseScrollWheel,
    }

    public enum MouseButton
    {
        LeftButton,
        RightButton,
        MiddleButton,
    }
}
