/*
 * Fills the name, road time and points labels from the ScreenContext on entry. UpdateNameLabel
 * rewrites only the name while the player types.
 */
using UnityEngine;

public class NameEntryAndScoreScreen : ScreenBase
{
	[SerializeField]
	private UILabel _playerNameLabel;
	
	[SerializeField]
	private UILabel _driveTimeLabel;
	
	[SerializeField]
	private UILabel _pointsLabel;

    public override void EnterScreen(ScreenContext context)
    {
        base.EnterScreen(context);
        _playerNameLabel.text = context.DriverName;
        _driveTimeLabel.text = context.RoadTime;
        // Points are padded to eight digits, so 3 shows as "00000003".
        _pointsLabel.text = context.Points.ToString("00000000");
    }

	public void UpdateNameLabel(string newName)
	{
		_playerNameLabel.text = newName;
	}
}
