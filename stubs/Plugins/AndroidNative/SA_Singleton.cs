// Stand-in for the Android Native plug-in's SA_Singleton (not the plug-in): the one shared instance of a manager.
public static class SA_Singleton<T> where T : class, new()
{
    static T s_instance;

    public static T instance
    {
        get
        {
            if (s_instance == null) s_instance = new T();
            return s_instance;
        }
    }
}
