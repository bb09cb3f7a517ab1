namespace Cymemex.Common.Infrastructure.Wpf
{
    /// <summary>
    /// A view model that wraps one model object. Covariant, so any of them can be read as
    /// IModel&lt;object&gt;.
    /// </summary>
    public interface IModel<out T>
    {
        T Model { get; }
    }
}
