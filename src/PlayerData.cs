/*
 * Holds one player's VR flag, name, travel time and points.
 */
using System;

public class PlayerData
{
    public bool IsVR { get; set; }
    public string Name { get; set; }
    public DateTime TotalTimeTraveled { get; set; }
    public int Points { get; set; }
}
