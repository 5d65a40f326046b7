/// <summary>
/// A screen with no behavior of its own; TitleState shows it first on a first-time entry.
/// </summary>
public class SimulatorScreen : ScreenBase 
{

}
