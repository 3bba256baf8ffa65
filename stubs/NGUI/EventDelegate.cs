// Stand-in for NGUI: EventDelegate, a callback kept in a list (onFinished, onChange) and run by the list's owner.
using System.Collections.Generic;

/// <summary>
/// Holds only a direct callback; unlike NGUI's EventDelegate, it has no target object or method
/// name, so a delegate here cannot be set up in the inspector or saved with a scene.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    Callback mCallback;
    public bool oneShot;

    public EventDelegate(Callback call) { mCallback = call; }

    public bool isValid { get { return mCallback != null; } }

    public bool Execute()
    {
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    // Runs every delegate of the list once; one-shot ones are taken out after running.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count || list[i] != del) continue;
                if (del.oneShot) { list.RemoveAt(i); continue; }
            }
            i++;
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate d in list)
            if (d != null && d.mCallback == callback) return d;
        EventDelegate ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback) { return Set(list, callback, false); }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        list.Clear();
        return Add(list, callback, oneShot);
    }
}
