/*
 * Moves the load screen along z to 10 minus the first UI root's manual height when it starts.
 */
using UnityEngine;

public class LoadScreen : ScreenBase
{
	[SerializeField]
	private UILabel _label;

	private void Start()
	{
		transform.localPosition = new Vector3(0f, 0f, -UIRoot.list[0].manualHeight + 10f);
	}
}
