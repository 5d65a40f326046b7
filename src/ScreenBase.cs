/*
 * Base for screens. Entering enables all interactive child elements and, when
 * _respondsToBackButton is set, pushes the screen as a back responder; exiting pops it again. A
 * back press calls the UI controller's GoBack.
 */
using UnityEngine;

public class ScreenBase : MonoBehaviour, IBackButtonResponder
{
	[SerializeField] 
	private bool _respondsToBackButton;

	public bool AllButtonsEnabled 
	{ 
		get
		{ 
			// Flimsy, assuming our button group has a single button
			UIButton button = GetComponentInChildren<UIButton>();
			// With no UIButton among the children, this getter throws.
			return button.isEnabled;
		} 
		set
		{
			UIUtil.SetInteractiveUiElementsEnabled(gameObject, value);
		}
	}

	protected virtual void Awake()
	{
	}

	public virtual void EnterScreen(ScreenContext context)
	{
		AllButtonsEnabled = true;
		if (_respondsToBackButton)
			UIController.Instance.PushBackResponder(this);
	}

	public virtual void ExitScreen()
	{
		if (_respondsToBackButton)
			UIController.Instance.PopBackResponder(this);
	}

	public virtual void OnModalOpened()
	{
		
	}

	public virtual void OnModalClosed()
	{
		
	}

	public virtual void BackButtonPressed()
	{
		UIController.Instance.GoBack();
	}
}
