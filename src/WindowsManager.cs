/*
 * Keeps one instance of each window placed under this object and shows, hides or refreshes them by
 * type. Awake registers every BaseWindow child, inactive ones included, under its concrete type,
 * calls Init on each and publishes itself as Instance. So Instance is null until that Awake has
 * run, and two windows of the same concrete type make Dictionary.Add throw. ShowWindow marks a
 * window opened, shows it and then passes both arguments to UpdateInfo on updatable windows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class WindowsManager : UnityEngine.MonoBehaviour
{
    private static WindowsManager _instance;

    private Dictionary<Type, BaseWindow> _allWindows;
    private List<BaseWindow> _openedWindows;

    public static WindowsManager Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;       
        _allWindows = new Dictionary<Type, BaseWindow>();
        _openedWindows = new List<BaseWindow>();        

        var gameWindows = GetComponentsInChildren<BaseWindow>(true);
        foreach (var window in gameWindows)
        {
            window.Init(this);
            _allWindows.Add(window.GetType(), window);
        }
    }        

    public void ShowWindow<T>(object updateInfo = null, object updateInfo2 = null) where T : BaseWindow
    {
        if (_allWindows.ContainsKey(typeof(T)))
        {
            var window = _allWindows[typeof(T)];
            if (!_openedWindows.Contains(window))
            {
                _openedWindows.Add(window);
            }            

            var updateableWindow = window as UpdatableBaseWindow;
            window.Show();
            if (updateableWindow != null)
            {
                updateableWindow.UpdateInfo(updateInfo, updateInfo2);                
            }
        }
        else
        {
            Debug.LogError("There is NO window with type " + typeof(T));
        }
    }    

    /// <summary>
    /// Закрывает окно, если оно было открыто.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public void HideWindow<T>() where T : BaseWindow
    {
        if (_allWindows.ContainsKey(typeof(T)))
        {
            BaseWindow window = _allWindows[typeof(T)];
            // Windows never shown through ShowWindow are not hidden; nothing here removes a window
            // from the opened list, so once shown it stays eligible.
            if(_openedWindows.Contains(window))
            {
                window.Hide();
            }            
        }
    }

    public void UpdateWindow<T>() where T : BaseWindow
    {
        if (_allWindows.ContainsKey(typeof(T)))
        {
            BaseWindow window = _allWindows[typeof(T)];
            window.SimpleUpdate();
        }
    }    

    // Для кучи из туториала
    public BaseWindow GetWindow<T>()
    {
        // Returns null for a type with no registered window, whereas ShowWindow logs an error
        // instead.
        BaseWindow value = null;
        if (_allWindows.ContainsKey(typeof(T)))
        {
            value = _allWindows[typeof(T)];
        }
        return value;
    }
}
