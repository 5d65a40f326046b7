using UnityEngine;

/// <summary>
/// This script, when added to a panel, will make it possible to select the language on the fly in both NGUI and in the inspector.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Start ()
	{
		mList = GetComponent<UIPopupList>();

		// Without known languages, the popup keeps the items set in the inspector.
		if (Localization.knownLanguages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);

			// Set before the handler is added below, so this initial selection never calls
			// OnChange.
			mList.value = Localization.language;
		}
		// OnChange reads UIPopupList.current, which NGUI sets to the list whose change is being
		// reported.
		EventDelegate.Add(mList.onChange, OnChange);
	}

	/// <summary>
	/// Language selection has changed.
	/// </summary>

	void OnChange () { Localization.language = UIPopupList.current.value; }
}
