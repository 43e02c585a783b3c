using Calvalin.BelroVex.Common;
using TinyIoC;

namespace BelroVex.Common.Android
{
    /// <summary>
    /// Lets Container resolve from the TinyIoC container the application fills.
    /// </summary>
    public class TinyIocAdapter : IContainerAdapter
    {
        private readonly TinyIoCContainer _container;

        public TinyIocAdapter(TinyIoCContainer container)
        {
            _container = container;
        }

        public T Resolve<T>() where T : class
        {
            return _container.Resolve<T>();
        }
    }
}
