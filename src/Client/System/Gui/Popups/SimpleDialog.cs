/*
 * Shows a dialog, set up by a DialogConfig, that can close itself after a timeout and answer with
 * the config's default. ManualStart must run first: it stores the config, works out the expiry
 * time, runs OnCreate and pushes a game pause if one is configured. Update does nothing until the
 * config is set, then closes the dialog once the expiry passes, and OnClose pops the pause again.
 * Paused dialogs measure time with Time.realtimeSinceStartup, which ignores time scale, while
 * unpaused ones use Time.time.
 */
using System;
using UnityEngine;

public class SimpleDialog : Dialog
{
    /// <summary>
    /// Absolute expiry moment on the clock that IsExpired reads. Null means no timeout, so Update
    /// never closes the dialog by itself.
    /// </summary>
    private float? expireTime;

    public void ManualStart(DialogConfig _config)
    {
        config = _config;
        if (config.Timeout > 0)
        {
            if (config.Pause)
            {
                // The timeout is divided by the game time scale, floored at 1. A 10 s timeout at
                // scale 2 gives 5 real seconds, and scales below 1 leave it at 10.
                expireTime = (Time.realtimeSinceStartup + config.Timeout / Math.Max(1, The.gameLogic.GameTimeScale));
            }
            else
            {
                expireTime = (Time.time + config.Timeout);
            }
        }
        OnCreate();
        // Result is cleared after OnCreate, so the dialog starts with no answer until a timeout or
        // a tap sets one.
        Result = null;
        if (config.Pause)
        {
            // This push is matched by the PopPause in OnClose, which uses the same config.Pause
            // test.
            The.gameLogic.PushPause(false, true);
        }
    }

    private void Update()
    {
        // Update can run before ManualStart has set a config, so everything, base Update included,
        // is skipped until then.
        if (config == null)
            return;
        base.Update();
        if (expireTime != null && IsExpired())
        {
            // On timeout the config's default answer becomes the result before closing.
            Result = config.DefaultAccept;
            Close();
        }
    }

    private bool IsExpired()
    {
        if (config.Pause)
        {
            // A lifted comparison against a null expireTime is false, but Update only calls this
            // once expireTime is set.
            return Time.realtimeSinceStartup > expireTime;
        }

        return Time.time > expireTime;
    }

    protected override void OnClose()
    {
        if (config.Pause)
        {
            The.gameLogic.PopPause();
        }
    }

    public void DefaultButtonClick()
    {
        // Taps are ignored unless the config has ShutIfTap set.
        if (!config.ShutIfTap)
            return;
        // For an unpaused dialog, setting the expiry to now makes the next Update find it expired
        // and close it through the timeout path, with the result set just below.
        expireTime = Time.time;
        Result = config.DefaultAccept;
    }
}
