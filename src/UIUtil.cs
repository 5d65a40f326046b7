using UnityEngine;

public static class UIUtil 
{
    /// <summary>
    /// The query is a Transform.Find path relative to parent, so it looks at children, not
    /// descendants in general. Returns null when no such child exists, and adds T when it is
    /// missing.
    /// </summary>
    public static T GetOrAddComponentOnGameObject<T>(string gameObjectQuery, Transform parent) 
        where T : MonoBehaviour
    {
        Transform child = parent.Find(gameObjectQuery);
        if (child != null)
        {
            T component = child.gameObject.GetComponent<T>();
            if (component == null)
            {
                component = child.gameObject.AddComponent<T>();
            }
			return component;
		}
		return null;
	}

    /// <summary>
    /// Convert a number to a comma-formatted string.
    /// </summary>
    /// <returns>
    /// The formatted string.
    /// </returns>
    /// <param name='number'>
    /// The number to convert.
    /// </param>
    public static string ToFormattedString(int number)
    {
        // N0 groups digits with the current culture's separator and drops decimals, e.g. 1234567
        // becomes "1,234,567" under en-US.
        return number.ToString("N0");
    }

    /// <summary>
    /// Sets the state of all interactive UI elements within the root GameObject to the specified state.
    /// Continues disabling until we reach a root of another UI.
    /// </summary>
    /// <param name="rootGameObject">The root GameObject to start disabling from.</param>
    /// <param name="enabled">Should we enable or disable?</param>
    public static void SetInteractiveUiElementsEnabled(GameObject rootGameObject, bool enabled)
    {
        // Inactive children are skipped, so elements activated later keep their previous state.
        UIButton[] buttons = rootGameObject.GetComponentsInChildren<UIButton>();
        foreach (UIButton button in buttons)
        {
            button.isEnabled = enabled;
        }

        UIScrollView[] scrollViews = rootGameObject.GetComponentsInChildren<UIScrollView>();
        foreach (UIScrollView scrollView in scrollViews)
        {
            scrollView.enabled = enabled;
        }
    }

    public static void FixButtonAnimationState(GameObject root)
    {
        // true includes inactive children, so a screen can be reset before it is activated.
        UIPlayAnimation[] animPlayingComponents = root.GetComponentsInChildren<UIPlayAnimation>(true);
        foreach (UIPlayAnimation animPlayingComp in animPlayingComponents)
        {
            // Need to reset the animation in case it happened to be mid-animation when it got disabled
            animPlayingComp.animation.Stop();
            animPlayingComp.transform.localScale = Vector3.one;
        }
    }

    // Checks whether or not the given bitmapped font has the
    // character support necessary to display the given string.
    public static bool CanRenderAllGlyphs(BMFont bitmapFont, string text)
    {
        // An empty string returns true. Each UTF-16 char is matched against glyph indices by a
        // linear scan of the glyph list.
        for( int textIndex = 0; textIndex < text.Length; ++textIndex )
        {
            bool foundGlyph = false;
            for( int glyphIndex = 0; glyphIndex < bitmapFont.glyphs.Count; ++glyphIndex )
            {
                if( text[textIndex] == bitmapFont.glyphs[glyphIndex].index )
                {
                    foundGlyph = true;
                    break;
                }
            }

            if( foundGlyph == false )
            {
                return false;
            }
        }

        return true;
    }
}
