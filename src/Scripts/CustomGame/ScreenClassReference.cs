/*
 * Refers to screen type T and forwards the active check, lookup and show calls to the
 * ScreenManager singleton.
 */
using System;

public class ScreenClassReference<T> : IScreenClassReference where T : ScreenBase
{
    public Type ScreenType
    {
        get { return typeof(T); }
    }

    public bool IsActive
    {
        get { return MonoBehaviourSingleton<ScreenManager>.Instance.is_active<T>(); }
    }

    public ScreenBase get()
    {
        return MonoBehaviourSingleton<ScreenManager>.Instance.get<T>();
    }

    public bool is_reference(ScreenBase screen)
    {
        // Also true for screens whose type derives from T.
        return screen is T;
    }

    public void show()
    {
        MonoBehaviourSingleton<ScreenManager>.Instance.get<T>().show();
    }
}
