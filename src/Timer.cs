/*
 * Stores Time.time plus the given seconds; Expired turns true once game time reaches that moment.
 */
using UnityEngine;

public class Timer
{
    public Timer(float seconds)
    {
        _expireTime = Time.time + seconds;
    }

    public void Start(float seconds)
    {
        _expireTime = Time.time + seconds;
    }

    public bool Expired
    {
        get { return Time.time >= _expireTime; }
    }

    private float	_expireTime;
}
