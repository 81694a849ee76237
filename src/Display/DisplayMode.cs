namespace Quavilor.SecondScreen.Display
{
    /// <summary>
    /// The display topology; the values are Windows' DISPLAYCONFIG_TOPOLOGY_ID. SecondScreenOnly is
    /// the external topology ("Second screen only" in Windows' Project menu).
    /// </summary>
    public enum DisplayMode
    {
        Internal = 1,
        Clone = 2,
        Extended = 4,
        SecondScreenOnly = 8
    }
}
