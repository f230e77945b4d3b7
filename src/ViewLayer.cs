/// <summary>
/// The layers UICreator.CreateView puts views on. A view on a higher layer is drawn above the views
/// on lower ones; views on the same layer are drawn in the order they were made. Callers also pass
/// the numbers themselves: 0 pages and the edit page's 2D root, 1 to 3 the edit page's panels,
/// 2 to 4 the home page's popups, 5 popups (alarms, selects, the menu's windows), 6 windows above
/// popups, 7 the debug frame, 8 the redeem-code popup, 9 the loading popup.
/// </summary>
public static class ViewLayer
{
    /// <summary>
    /// Pages; the layer a view gets when none is given.
    /// </summary>
    public const int PageLayer = 0;

    /// <summary>
    /// Popups above every page and panel: alarms, select popups, hints, the menu's popups.
    /// </summary>
    public const int PopupLayer = 5;

    /// <summary>
    /// Windows above the popups: the external resource window, the quiz trigger popup.
    /// </summary>
    public const int TopLayer = 6;
}
