/*
 * Builds an endless road from eleven 50-unit segments chosen by SEGMENTS from the prefab list. It
 * then scrolls the segments against the bus speed, wrapping each one that leaves the strip to the
 * far end. Nothing scrolls until BusControl is assigned from outside.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadSegmentController : MonoBehaviour
{
    const float SEGMENT_SIZE = 50f;

    [SerializeField]
    List<GameObject> _segmentPrefabs;
    float _loopPointZ;

    /// <summary>
    /// The values index _segmentPrefabs, so the list needs at least five entries.
    /// </summary>
    readonly int[] SEGMENTS = new int[]{
        0, 1, 0, 2, 1, 4, 0, 1, 0, 3, 2
    };

    readonly List<Transform> _segmentTransforms = new List<Transform>();

    public BusController BusControl { get; set; }

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < SEGMENTS.Length; ++i)
        {
            // Integer division gives offsets -5..5, so the segments span z = -250..250 and
            // _loopPointZ is -250.
            int offset = -SEGMENTS.Length / 2 + i;
            var go = GameObject.Instantiate(_segmentPrefabs[SEGMENTS[i]]) as GameObject;
            go.transform.position = new Vector3(0, 0, offset * SEGMENT_SIZE);
            _segmentTransforms.Add(go.transform);
        }

        _loopPointZ = _segmentTransforms[0].position.z;
    }

    // Update is called once per frame
    void Update()
    {
        if (BusControl == null)
        {
            return;
        }

        // Converts mph to metres per second.
        var mps = BusControl.ForwardVelocityMph * 0.44704f;
        for (int i = 0; i < _segmentTransforms.Count; ++i)
        {
            var pos = _segmentTransforms[i].transform.position;
            pos.z -= mps * Time.deltaTime;

            if (BusControl.IsTowing)
            {
                // Towing speed is negative, so the segments move toward +z. One that passes +250
                // jumps back by the 550-unit strip length, and while driving one that passes -250
                // jumps forward by the same amount.
                if (pos.z > -_loopPointZ)
                {
                    pos.z -= SEGMENT_SIZE * SEGMENTS.Length;
                }
            }
            else
            {
                if (pos.z < _loopPointZ)
                {
                    pos.z += SEGMENT_SIZE * SEGMENTS.Length;
                }
            }

            _segmentTransforms[i].transform.position = pos;
        }
    }
}
