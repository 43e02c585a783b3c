namespace Calvalin.BelroVex.Common
{
    /// <summary>
    /// Static access to the platform's container, set once at application start.
    /// </summary>
    public static class Container
    {
        private static IContainerAdapter _adapter;

        public static void Init(IContainerAdapter adapter)
        {
            _adapter = adapter;
        }

        public static T Resolve<T>() where T : class
        {
            return _adapter.Resolve<T>();
        }
    }
}
