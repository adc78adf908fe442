using Zenject;

namespace VM
{
    /// <summary>
    /// An installer asset that hands existing objects (usually assets it references) to the
    /// container: they are bound as themselves and get their own [Inject] members filled in.
    /// </summary>
    public abstract class VMObservableScriptableObjectInstaller<T> : ScriptableObjectInstaller<T>
        where T : VMObservableScriptableObjectInstaller<T>
    {
        protected void QueueInstance<TInstance>(TInstance instance)
        {
            Container.BindInstance(instance);
            Container.QueueForInject(instance);
        }
    }
}
