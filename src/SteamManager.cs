/*
 * Reports through the static Initialized property whether a stored instance exists and its
 * m_bInitialized flag is true. DisallowMultipleComponent stops one GameObject from carrying two of
 * these components.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;

    private static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = null;
            }
            return s_instance;
        }
    }
    public static bool Initialized
    {
        get
        {
            return Instance != null && Instance.m_bInitialized;
        }
    }

    private bool m_bInitialized = false;
    private static bool s_EverInialized = false;
}
