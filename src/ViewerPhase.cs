/// <summary>
/// Loading state of a Viewer or MatDataHandler page: STANDBY before a page is set, LOADING while its
/// materials download, then LOADED, or FAILED after repeated download errors.
/// </summary>
public enum ViewerPhase
{
    STANDBY,
    LOADING,
    LOADED,
    FAILED
}
