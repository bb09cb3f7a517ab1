// Stand-in for Unity 2 (Microsoft.Practices.Unity): lifetime managers, which keep the object a registration hands out.
namespace Microsoft.Practices.Unity
{
    /// <summary>Holds the object of one registration between resolves.</summary>
    public abstract class LifetimeManager
    {
        /// <summary>The object held, or null when there is none yet.</summary>
        public abstract object GetValue();

        public abstract void SetValue(object newValue);

        public abstract void RemoveValue();
    }

    /// <summary>Keeps one object per registration for the container's life (a singleton).</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        private object value;

        public override object GetValue()
        {
            return value;
        }

        public override void SetValue(object newValue)
        {
            value = newValue;
        }

        public override void RemoveValue()
        {
            value = null;
        }
    }
}
