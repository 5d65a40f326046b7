/*
 * Plays named clips on pooled AudioSources kept as disabled children of this singleton. Play finds
 * the clip by name and returns null if none matches. Update returns every finished source to the
 * pool, so a looping source is never reclaimed until its caller stops it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class JankyAudio : MonoSingleton<JankyAudio>
{
    [SerializeField]
    List<AudioClip> _audioClips;
    ObjectPool<AudioSource> _pool;

    void Start()
    {
        _pool = new ObjectPool<AudioSource>(
            () =>
            {
                var go = new GameObject("audiosource");
                go.transform.parent = transform;
                AudioSource audioSource = go.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
                go.SetActive(false);
                return audioSource;
            },
            10, 0, 10
            );
    }

    void Update()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            AudioSource audioSource = transform.GetChild(i).GetComponent<AudioSource>();
            // A released source has its clip cleared, so it is skipped on later frames and never
            // released twice.
            if (audioSource == null || audioSource.clip == null || audioSource.isPlaying)
                continue;

            audioSource.clip = null;
            audioSource.gameObject.SetActive(false);

            _pool.Release(audioSource);
        }
    }

    public AudioSource Play(string clipName, bool loop = false)
    {
        // If several clips share a name, the first one in the list wins.
        var clip = _audioClips.FirstOrDefault<AudioClip>(c => c.name == clipName);
        if (clip == null)
            return null;

        var source = _pool.Retrieve();
        source.gameObject.SetActive(true);
        source.clip = clip;
        source.loop = loop;
        source.Play();

        return source;
    }
}
