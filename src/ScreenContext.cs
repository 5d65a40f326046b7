/// <summary>
/// Generic container to send information between screens.  Be warey
/// abusing this's flexibility.  Add data minamially only as needed.
/// When the screen explode, you'll prefer typed screen state.
/// </summary>
public class ScreenContext
{
    public int Points { get; set; }
    public string RoadTime { get; set; }
    public string DriverName { get; set; }
}
