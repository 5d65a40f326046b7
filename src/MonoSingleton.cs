/*
 * The first instance whose Awake runs becomes the shared Instance; later ones leave it unchanged.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T ms_instance;

    public static T Instance
    {
        get
        {
            return ms_instance;
        }
    }

	public virtual void Awake()
	{
        if (ms_instance == null)
        {
            ms_instance = this as T;
        }
	}
}
