// Stand-in for Zenject's PlaceholderFactory<...> (Extenject), written for this project's stand-in engine.
namespace Zenject
{
    /// <summary>
    /// A factory with no parameters, bound with <c>BindFactory&lt;TValue, TFactory&gt;</c>.
    /// </summary>
    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create() => (TValue)CreateProduct();
    }

    /// <summary>
    /// A factory with one parameter, bound with <c>BindFactory&lt;TParam1, TValue, TFactory&gt;</c>.
    /// </summary>
    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create(TParam1 param) => (TValue)CreateProduct((typeof(TParam1), param));
    }

    /// <summary>
    /// A factory with two parameters, bound with <c>BindFactory&lt;TParam1, TParam2, TValue, TFactory&gt;</c>.
    /// </summary>
    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2) => (TValue)CreateProduct((typeof(TParam1), param1), (typeof(TParam2), param2));
    }
}
