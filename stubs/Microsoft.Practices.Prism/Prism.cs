// Stand-in for Prism 4 (Microsoft.Practices.Prism and its MEF extensions), which is not available here.
// Only the members that the client calls, working: a MEF bootstrapper, an event aggregator,
// delegate commands, NotificationObject and interaction requests.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;

namespace Microsoft.Practices.Prism
{
    /// <summary>Version of this stand-in.</summary>
    public static class PrismInfo
    {
        public const string Version = "4.0-stand-in";
    }
}

namespace Microsoft.Practices.Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }

    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The body is cast straight to MemberExpression, so a lambda that is not a member
            // access throws InvalidCastException here; Prism's NotificationObject checks the
            // expression and throws ArgumentException instead.
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are held by strong references and raised on the calling thread, whereas Prism
        /// 4's DelegateCommand keeps them as weak references.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
        }
    }
}

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public abstract class EventBase
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<Action<TPayload>, ThreadOption>> subscribers = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();

        /// <summary>
        /// The action is kept by a strong reference, and no token or filter is offered; Prism's
        /// Subscribe keeps a weak reference by default and returns a SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            lock (subscribers)
                subscribers.Add(new KeyValuePair<Action<TPayload>, ThreadOption>(action, threadOption));
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscribers)
                subscribers.RemoveAll(s => s.Key == action);
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<Action<TPayload>, ThreadOption>[] current;
            lock (subscribers)
                current = subscribers.ToArray();
            foreach (var subscriber in current)
            {
                Action<TPayload> action = subscriber.Key;
                Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
                if (subscriber.Value == ThreadOption.UIThread && dispatcher != null && !dispatcher.CheckAccess())
                    dispatcher.BeginInvoke(action, payload);
                else if (subscriber.Value == ThreadOption.BackgroundThread)
                    System.Threading.Tasks.Task.Run(() => action(payload));
                else
                    action(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                    events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }
}

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    public class Notification
    {
        public string Title { get; set; }
        public object Content { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(Notification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public Notification Context { get; private set; }
        public Action Callback { get; private set; }
    }

    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    public class InteractionRequest<T> : IInteractionRequest where T : Notification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context)
        {
            Raise(context, c => { });
        }

        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback(context)));
        }
    }
}

namespace Microsoft.Practices.Prism.MefExtensions
{
    /// <summary>Service locator over the MEF container.</summary>
    public class MefServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly CompositionContainer container;

        public MefServiceLocatorAdapter(CompositionContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return container.GetExports(serviceType, null, key ?? AttributedModelServices.GetContractName(serviceType)).Single().Value;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return container.GetExports(serviceType, null, AttributedModelServices.GetContractName(serviceType)).Select(e => e.Value);
        }
    }

    public abstract class MefBootstrapper
    {
        protected ILoggerFacade Logger { get; set; }
        protected AggregateCatalog AggregateCatalog { get; set; }
        protected CompositionContainer Container { get; set; }
        protected DependencyObject Shell { get; set; }

        protected virtual ILoggerFacade CreateLogger()
        {
            // Unless a derived class overrides this, Logger stays null and a null ILoggerFacade is
            // exported; Prism's bootstrapper creates a TextLogger by default.
            return null;
        }

        protected virtual void ConfigureAggregateCatalog()
        {
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// No module catalog, region manager or modules are set up, all of which Prism's Run also
        /// configures and initializes.
        /// </summary>
        public void Run()
        {
            Logger = CreateLogger();
            AggregateCatalog = new AggregateCatalog();
            ConfigureAggregateCatalog();
            Container = new CompositionContainer(AggregateCatalog);
            Container.ComposeExportedValue<ILoggerFacade>(Logger);
            Container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            IServiceLocator locator = new MefServiceLocatorAdapter(Container);
            Container.ComposeExportedValue<IServiceLocator>(locator);
            ServiceLocator.SetLocatorProvider(() => locator);
            Shell = CreateShell();
            if (Shell != null)
                InitializeShell();
        }
    }
}
