using System;
using System.Collections.Generic;
using UnityEngine;

// A behaviour with one live instance per type, kept across scenes: the first one to register
// becomes the master; a later instance of the same type destroys itself.
public class SingletonScript : Script
{
    private static readonly Dictionary<Type, SingletonScript> masters = new Dictionary<Type, SingletonScript>();

    public bool Master
    {
        get
        {
            SingletonScript master;
            return masters.TryGetValue(GetType(), out master) && master == this;
        }
    }

    // True when this instance is (now) the master; false when another one lives, and this one goes.
    protected bool RegisterSingleton()
    {
        SingletonScript master;
        if (masters.TryGetValue(GetType(), out master) && master != null)
        {
            if (master == this)
                return true;
            Destroy(gameObject);
            return false;
        }
        masters[GetType()] = this;
        DontDestroyOnLoad(gameObject);
        ManualInit();
        return true;
    }

    // Called once, when this instance becomes the master.
    protected virtual void ManualInit()
    {
    }
}
