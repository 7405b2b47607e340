// Stand-in for Prism.Core (Prism.Commands and Prism.Events).
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        /// <summary>
        /// Neither delegate is checked for null here, and a non-nullable value type for T is
        /// accepted; Prism throws at construction in both cases.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute((T)parameter);

        public void Execute(object parameter) => _execute((T)parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    public abstract class EventBase { }

    /// <summary>Holds the subscriber weakly, as Prism does by default.</summary>
    public class SubscriptionToken
    {
        readonly WeakReference _target;
        readonly System.Reflection.MethodInfo _method;
        readonly Action _static;

        internal SubscriptionToken(Action action)
        {
            if (action.Target == null) _static = action;
            else { _target = new WeakReference(action.Target); _method = action.Method; }
        }

        internal bool TryInvoke()
        {
            if (_static != null) { _static(); return true; }
            var target = _target.Target;
            if (target == null) return false;
            // The method is called through reflection, so an exception from a subscriber reaches
            // Publish wrapped in a TargetInvocationException in this stub, while Prism calls a
            // rebuilt delegate and the exception arrives unwrapped.
            _method.Invoke(target, null);
            return true;
        }
    }

    /// <summary>An event without payload; subscribers are called on the publisher's thread.</summary>
    public class PubSubEvent : EventBase
    {
        readonly List<SubscriptionToken> _subscriptions = new List<SubscriptionToken>();

        public SubscriptionToken Subscribe(Action action)
        {
            var token = new SubscriptionToken(action);
            lock (_subscriptions) _subscriptions.Add(token);
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.Remove(token);
        }

        public void Publish()
        {
            SubscriptionToken[] subscribers;
            lock (_subscriptions) subscribers = _subscriptions.ToArray();
            foreach (var s in subscribers)
                if (!s.TryInvoke()) Unsubscribe(s);
        }
    }
}
