using UnityEngine;
using System;
using System.Collections;
using System.Reflection;

public static class Extensions
{
	/// <summary>
	/// Returns null for members that are neither a property nor a field, such as methods.
	/// </summary>
	public static Type GetPropertyOrFieldType(this MemberInfo memberInfo)
	{
		PropertyInfo propInfo = memberInfo as PropertyInfo;
		if (propInfo != null)
		{
			return propInfo.PropertyType;
		}

		FieldInfo fieldInfo = memberInfo as FieldInfo;
		return fieldInfo != null ? fieldInfo.FieldType : null;
	}

    public static void TeleportToPosition(this UIPanel panel, Vector3 position)
    {
        // The panel moves by minus position while the clip offset moves by plus position, so the
        // clip area stays in place on screen as the content shifts. z becomes 0.
        panel.transform.localPosition = new Vector3(-position.x, -position.y);
        panel.clipOffset = new Vector2(position.x, position.y);
    }

    public static IEnumerator Fade(this UIPanel panel, float targetAlpha, float time)
    {
        // Bail early for linear tweens that last less than a single frame.
        // Ideally this function wouldn't even be called and the method that called it would check the same thing.
        // However, UIPanel doesn't currently have the means to do this kind of check at the moment.
        if( time < 0.016f )
        {
            panel.alpha = targetAlpha;
            yield break;
        }

        float endTime = Time.time + time;
        // Starts from the panel's current alpha, not from 0 or 1.
        float alphaStart = panel.alpha;
        float alphaEnd = Mathf.Clamp01(targetAlpha);

        while (Time.time < endTime)
        {
            // For example, with time 0.5 and 0.1 s left, 1 - 0.1 / 0.5 = 0.8.
            float tweenValue = 1f - ((endTime - Time.time) / time); // 0-1
            panel.alpha = Mathf.Lerp(alphaStart, alphaEnd, tweenValue);
            yield return false;
        }

        panel.alpha = targetAlpha;
    }

    /// <summary>
    /// Depth first, in sibling order, with case-sensitive matching. The first child whose name
    /// contains the substring wins, and transform itself is never checked.
    /// </summary>
    public static Transform FindChildSubstringMatch(this Transform transform, string substring)
    {
        foreach( Transform child in transform )
        {
            if( child.name.Contains(substring) )
            {
                return child;
            }

            if( child.childCount > 0 )
            {
                Transform match = child.FindChildSubstringMatch(substring);
                if( match != null )
                {
                    return match;
                }
            }
        }
        return null;
    }
}
