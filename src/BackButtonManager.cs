/*
 * Routes Escape key presses: if a PopupController instance exists it gets ProcessNoButton,
 * otherwise the most recently added callback runs and is removed. Callbacks act as a stack, so
 * each AddEvent should be paired with RemoveEvent when its screen closes some other way. The last
 * instance to run Awake becomes the shared one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackButtonManager : MonoBehaviour
{
    private List<Action> _backButtonCallbacks = new List<Action>();
    static private BackButtonManager _instance = null;

    public static BackButtonManager GetSharedInstance()
    {
        return BackButtonManager._instance;
    }

    static private void SetInstance(BackButtonManager instance)
    {
        BackButtonManager._instance = instance;
    }

    private void Awake()
    {
        SetInstance(this);
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(PopupController.GetInstance() != null)
            {
                PopupController.GetInstance().ProcessNoButton();
            }
            else
            {
                PopEvent();
            }
        }
    }

    private List<Action> GetCallbacks()
    {
        return _backButtonCallbacks;
    }

    private bool PopEvent()
    {
        if(_backButtonCallbacks.Count <= 0)
            return false;
    
        List<Action> callbacks = this.GetCallbacks();
        
        Action action = callbacks[_backButtonCallbacks.Count-1];
        action();
        // Removal happens by value after the call, so a callback that adds a new entry while it
        // runs still removes itself rather than the newcomer.
        callbacks.Remove(action);

        return true;
    }

    public void RemoveEvent(Action action)
    {
        _backButtonCallbacks.Remove(action);
    }

    public void AddEvent(Action action)
    {
        _backButtonCallbacks.Add(action);
    }

    public void ClearEvent()
    {
        _backButtonCallbacks.Clear();
    }
}
