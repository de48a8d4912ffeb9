// Stand-in for the WPF Application Framework (System.Waf.Applications / System.Waf.Foundation),
// which no package registry serves. It holds only the members this library calls, written from
// those callers: property-change models, view models bound to an IView, controllers that listen
// to models, and a delegate command.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace System.Waf.Foundation
{
    /// <summary>
    /// Base of every observable object: raises PropertyChanged by name or by a property expression.
    /// </summary>
    public abstract class Model : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression member = propertyExpression.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property.", "propertyExpression");
            }
            RaisePropertyChanged(member.Member.Name);
        }
    }
}

namespace System.Waf.Applications
{
    using System.Waf.Foundation;

    /// <summary>
    /// A model that a view binds to.
    /// </summary>
    public abstract class DataModel : Model
    {
    }

    /// <summary>
    /// A view: the object the view model becomes the data context of.
    /// </summary>
    public interface IView
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// A view model bound to one view; it sets itself as the view's data context.
    /// </summary>
    public abstract class ViewModel<TView> : DataModel where TView : IView
    {
        private readonly TView view;

        protected ViewModel(TView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            this.view = view;
            view.DataContext = this;
        }

        public TView View
        {
            get { return view; }
        }
    }

    /// <summary>
    /// A controller listens to the property changes of models and view models. Each source and
    /// handler pair is listened to once, however often it is added.
    /// </summary>
    public abstract class Controller
    {
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> listeners =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();

        protected void AddWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (IndexOfListener(source, handler) < 0)
            {
                source.PropertyChanged += handler;
                listeners.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(source, handler));
            }
        }

        protected void RemoveWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            int index = IndexOfListener(source, handler);
            if (index >= 0)
            {
                source.PropertyChanged -= handler;
                listeners.RemoveAt(index);
            }
        }

        private int IndexOfListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            return listeners.FindIndex(l => ReferenceEquals(l.Key, source) && l.Value.Equals(handler));
        }
    }

    /// <summary>
    /// A command that runs an action, enabled while its optional condition holds.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        /// <summary>
        /// Runs the action only while the command can execute.
        /// </summary>
        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
