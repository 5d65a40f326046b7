/// <summary>
/// A screen with no behavior of its own; EndOfRunState shows it after a tow and waits for a confirm
/// press.
/// </summary>
public class TowScreen : ScreenBase
{
}
