namespace Calvalin.BelroVex.Common
{
    /// <summary>
    /// Abstraction over the DI container so shared code resolves services without referencing it.
    /// </summary>
    public interface IContainerAdapter
    {
        /// <summary>
        /// Отдает реализацию интерфейса
        /// </summary>
        T Resolve<T> () where T : class;
    }
}
