/*
 * Keeps one XXXApp component alive across scene loads and tracks a simple lifecycle state.
 * Instance finds an existing component, or adds one to a GameObject named CustomApp. OnEnable
 * adopts the first enabled instance and destroys the GameObject of any later one. Awake sets
 * Loading, then Start runs a coroutine that records the fresh-install flag, waits one frame and
 * sets Running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class XXXApp : MonoBehaviour
{
    public static readonly bool DEBUG = false;

    public const string PREFS_SAVED_FRESH_INSTALL = "SAVED_FRESH_INSTALL";

    public enum State
    {
        NONE        = -1,
        Loading     = 0,
        Starting    = 1,
        Running     = 2,
        Quitting    = 3
    }
    public delegate void OnStateChangedDelegate(XXXApp.State oldState, XXXApp.State newState);
    public event OnStateChangedDelegate OnStateChangedEvent;

    State _currentState = State.NONE;
    /// <summary>
    /// The state is assigned before the event is raised, so handlers reading CurrentState already
    /// see the new value.
    /// </summary>
    public void ChangeState(State newState)
    {
        State oldState = _currentState;
        _currentState = newState;
        // ignore (do not invoke event) if the old state was the same as the new
        if (oldState != newState)
        {
            if (OnStateChangedEvent != null) OnStateChangedEvent(oldState, newState);
        }
    }

    //--------------------------------------------------------------------------
    // PUBLIC STATIC TYPED APP
    //--------------------------------------------------------------------------
    static XXXApp _instance;
    public static XXXApp Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(XXXApp)) as XXXApp;
                if (_instance == null)
                {
                    GameObject go = GameObject.Find("CustomApp");
                    if (go == null)
                        go = new GameObject("CustomApp");
                    
                    // AddComponent runs Awake and OnEnable at once on an active object, so the new
                    // component is already in Loading when this returns.
                    _instance = go.AddComponent(typeof(XXXApp)) as XXXApp;
                }

                _instance.Initialize();

                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Static, so it is shared by every instance; only Initialize sets it, and only ever to true.
    /// </summary>
    static bool _initialized = false;
    protected void Awake()
    {
        ChangeState(State.Loading);
    }

    public bool Initialize()
    {
        if (!_initialized)
        {
            _initialized = true;
        }
        return _initialized;
    }

    protected void Start()
    {
        StartCoroutine(StartupRoutine());
    }

    protected IEnumerator StartupRoutine()
    {

        // A missing key reads as 0, so the first run stores 1 and later runs leave it alone.
        if (PlayerPrefs.GetInt(PREFS_SAVED_FRESH_INSTALL, 0) == 0)
        {
            PlayerPrefs.SetInt(PREFS_SAVED_FRESH_INSTALL, 1);
        }

        // Running is set one frame after Start rather than during it.
        yield return null;
        
        
        ChangeState(State.Running);
    }


    public State CurrentState { get { return _currentState; } }
    public static bool Exists { get { return _instance != null; } }
    public static bool Initialized { get { return Exists && _initialized; } }

    protected void OnEnable()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(_instance.gameObject);
        }

        // The whole GameObject is destroyed, not just the component, so a duplicate scene copy
        // leaves nothing behind.
        if (this != _instance)
        {
            Destroy(gameObject);
        }
    }
}
