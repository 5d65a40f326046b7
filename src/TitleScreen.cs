/*
 * A title screen whose play button raises PlayClickedEvent when clicked, if anything is
 * subscribed.
 */
using System;
using UnityEngine;

public class TitleScreen : ScreenBase
{
	[SerializeField] 
	private UIButton _playButton;

	public event Action PlayClickedEvent;

	protected override void Awake()
	{
		base.Awake();
		UIEventListener.Get(_playButton.gameObject).onClick += delegate { if (PlayClickedEvent != null) PlayClickedEvent(); };
	}
}
