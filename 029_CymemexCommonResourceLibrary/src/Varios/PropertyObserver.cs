using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Cymemex.Common.ResourceLibrary.Varios
{
    /// <summary>
    /// Calls a handler when a given property of the source raises PropertyChanged (an empty name,
    /// meaning "all properties", calls every handler). The handler gets the source.
    /// </summary>
    public class PropertyObserver<TPropertySource> where TPropertySource : INotifyPropertyChanged
    {
        /// <summary>
        /// The source is held for as long as the observer lives, and every handler receives it
        /// instead of the event's sender.
        /// </summary>
        private readonly TPropertySource source;
        private readonly Dictionary<string, Action<TPropertySource>> handlers = new Dictionary<string, Action<TPropertySource>>();

        public PropertyObserver(TPropertySource propertySource)
        {
            source = propertySource;
        }

        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            string propertyName = GetPropertyName(expression);
            // The observer subscribes only when its first handler arrives, and UnregisterHandler
            // unsubscribes when the last one goes, so an observer with no handlers keeps no
            // subscription on the source.
            if (handlers.Count == 0)
            {
                source.PropertyChanged += OnPropertyChanged;
            }
            // Registering a second handler for the same property replaces the first one; it does
            // not add to it.
            handlers[propertyName] = handler;
            return this;
        }

        public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
        {
            string propertyName = GetPropertyName(expression);
            // A name that was never registered removes nothing, so the subscription stays as it
            // was.
            if (handlers.Remove(propertyName) && handlers.Count == 0)
            {
                source.PropertyChanged -= OnPropertyChanged;
            }
            return this;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                // The loop runs over a copy, so a handler may register or unregister handlers
                // without the dictionary changing under the enumeration.
                foreach (Action<TPropertySource> handler in new List<Action<TPropertySource>>(handlers.Values))
                {
                    handler(source);
                }
                return;
            }
            Action<TPropertySource> found;
            if (handlers.TryGetValue(e.PropertyName, out found))
            {
                found(source);
            }
        }

        /// <summary>
        /// The property named by x => x.Prop; a value-type property comes wrapped in a Convert.
        /// </summary>
        private static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
        {
            Expression body = expression.Body;
            UnaryExpression unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property of the source.", nameof(expression));
            }
            // Only the last member name is kept, so x => x.A.B gives "B".
            return member.Member.Name;
        }
    }
}
