/*
 * Base for widgets that UIController shows and hides. Show pushes a widget implementing
 * IBackButtonResponder onto the back-button stack and, for modals, tells the current screen; Hide
 * undoes both before deactivating.
 */
using UnityEngine;

public class WidgetBase : MonoBehaviour
{
    public virtual bool IsModal
    {
        get { return false; }
    }

    protected virtual void Awake()
    {
    }

    public virtual void Show()
    {
        if (this is IBackButtonResponder)
        {
            MonoSingleton<UIController>.Instance.PushBackResponder(this as IBackButtonResponder);
        }

        if (MonoSingleton<UIController>.Instance.CurrentScreen != null && IsModal)
        {
            MonoSingleton<UIController>.Instance.CurrentScreen.OnModalOpened();
        }

        UIUtil.FixButtonAnimationState(gameObject);
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        if (this is IBackButtonResponder)
        {
            // The pop is ignored with a warning unless this widget is on top, so such widgets must
            // hide in reverse order of showing.
            MonoSingleton<UIController>.Instance.PopBackResponder(this as IBackButtonResponder);
        }

        if (MonoSingleton<UIController>.Instance.CurrentScreen != null && IsModal)
        {
            MonoSingleton<UIController>.Instance.CurrentScreen.OnModalClosed();
        }

        gameObject.SetActive(false);
    }
}
