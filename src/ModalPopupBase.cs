/// <summary>
/// A widget base whose IsModal property always returns true.
/// </summary>
public class ModalPopupBase : WidgetBase
{
	public override bool IsModal { get { return true; } }
}
