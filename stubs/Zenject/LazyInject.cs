// Stand-in for Zenject's LazyInject<T> (Extenject), written for this project's stand-in engine.
namespace Zenject
{
    /// <summary>
    /// A dependency resolved on the first read of <see cref="Value"/> rather than at injection; an
    /// optional one that finds nothing gives the default and tries again on the next read.
    /// </summary>
    public sealed class LazyInject<T>
    {
        private readonly DiContainer Container;
        private readonly InjectRequest Request;
        private bool HasValue;
        private T OwnValue;

        internal LazyInject(DiContainer container, InjectRequest request)
        {
            Container = container;
            Request = request;
        }

        public T Value
        {
            get
            {
                if (!HasValue)
                {
                    var value = Container.Resolve(Request);
                    if (value != null)
                    {
                        OwnValue = (T)value;
                        HasValue = true;
                    }
                }
                return OwnValue;
            }
        }
    }
}
