/*
 * Shows a 24-hour clock on four digit meshes by shifting their UVs. SetTime splits the hour and
 * the minute into tens and ones, and SetUV moves each mesh's window onto that digit's strip of the
 * texture.
 */
using UnityEngine;
using System;

public class BusClock
{
    private Mesh[] _timeMeshes = new Mesh[4];

    public BusClock(Mesh hoursTens, Mesh hoursOnes, Mesh minutesTens, Mesh minutesOnes)
    {
        _timeMeshes[0] = hoursTens;
        _timeMeshes[1] = hoursOnes;
        _timeMeshes[2] = minutesTens;
        _timeMeshes[3] = minutesOnes;
    }

    public void SetTime(DateTime time)
    {
        SetUV(_timeMeshes[0], time.Hour / 10);
        SetUV(_timeMeshes[1], time.Hour % 10);
        SetUV(_timeMeshes[2], time.Minute / 10);
        SetUV(_timeMeshes[3], time.Minute % 10);
    }

    /// <summary>
    /// Vertices within 0.02 of the largest u are taken as the right edge and set to
    /// (digit+1)×0.09765625; all others become the left edge at digit×0.09765625. For example,
    /// digit 7 spans u 0.68359375 to 0.78125.
    /// </summary>
    private void SetUV(Mesh mesh, int digit)
    {
        var uvs = mesh.uv;

        float maxX = -1;
        for (int i = 0; i < uvs.Length; ++i)
        {
            if (uvs[i].x > maxX)
            {
                maxX = uvs[i].x;
            }
        }

        for (int i = 0; i < uvs.Length; ++i)
        {
            if (Mathf.Abs(uvs[i].x - maxX) < 0.02f)
            {
                uvs[i].x = (digit + 1) * 0.09765625f;
            }
            else
            {
                uvs[i].x = digit * 0.09765625f;
            }
        }

        mesh.uv = uvs;
    }
}
