/// <summary>
/// Grid state. Holds states or flags for individual game grids desired to be kept persistant.
/// </summary>
public class GridState
{
    /// <summary>
    /// Holds the number of traffic jam indicators at save time.
    /// </summary>
    public int trafficJamCount;
    public bool oneCardMovedOut;
    public bool bridgeBlown;
    public bool canBypass;
    public SupplyState.SupplyStates supplyState;
}
