/// <summary>
/// Gets the back key (Escape, or Android's back button) while it is the topmost responder on
/// UIController's back-key stack.
/// </summary>
public interface IBackButtonResponder
{
	void BackButtonPressed();
}
