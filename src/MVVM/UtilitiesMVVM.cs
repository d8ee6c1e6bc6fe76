using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.UtilitiesLibrary.MVVM
{
    /// <summary>
    /// Implements basic ViewModel functionality, from http://mvvmfoundation.codeplex.com/
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the name to display for this view model.  This method is optional to call.
        /// </summary>
        public virtual string DisplayName { get; protected set; }

        #region RequestCloseEvent

        public event EventHandler RequestCloseEvent;

        /// <summary>
        /// Raises this object's RequestClose event.
        /// </summary>
        protected void RaiseRequestCloseEvent()
        {
            // The event args are null, so RequestCloseEvent handlers must not read them. Handler
            // exceptions come back as one AggregateException from SafeInvoke.
            RequestCloseEvent.SafeInvoke(this, null);
        }

        #endregion

        #region Property Changed Verification

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // Calls to this method are removed entirely from builds without DEBUG, including
                // evaluation of the argument. ThrowOnInvalidPropertyName is false unless
                // overridden, so a bad name is otherwise ignored.
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        /// <summary>
        /// Returns whether to throw an exception in VerifyPropertyName when an invalid property name
        /// is set.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #endregion // Debugging Aides

        #region INotifyPropertyChanged Members


        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot leave a null delegate. The event is raised on the calling thread,
            // not marshalled to the UI.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize comes after Dispose(true), so if Dispose(true) throws the finalizer
            // still runs later.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Child classes can override this method to perform 
        /// clean-up logic, such as removing event handlers.
        /// </summary>
        protected virtual void Dispose(bool iAmBeingCalledFromDisposeAndNotFinalize)
        {
        }

        /// <summary>
        /// Verify we are disposing of this object which will remove event handlers.
        /// </summary>
        ~ViewModel()
        {
            // Called with false from the finalizer thread; overrides must then leave other managed
            // objects alone, since they may already be finalized. Because every ViewModel has a
            // finalizer, undisposed instances need an extra garbage collection before their memory
            // is freed.
            this.Dispose(false);
        }

        #endregion // IDisposable Members
    }

    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// http://msdn.microsoft.com/en-us/library/ff921126.aspx
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Create and initializes a new instance of the DelegateCommand class
        /// </summary>
        /// <param name="execute"></param>
        public DelegateCommand(Action<object> execute) : this (execute, null) 
        {
        }

        /// <summary>
        /// Create and initializes a new instance of the DelegateCommand class
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;

        /// <summary>
        /// Raises the CanExecuteChanged event on the application's Dispatcher
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Invoke is synchronous: the caller waits until every CanExecuteChanged handler has
            // run on the UI thread. Requires a running WPF Application, whose dispatcher is used
            // directly.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                CanExecuteChanged.SafeInvoke(this, null);
            }));
        }

        /// <summary>
        /// Determines if the command can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        [DebuggerStepThrough()]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always executable.
            return m_CanExecute == null ? true : m_CanExecute(parameter);
        }

        /// <summary>
        /// Event that is invoked when we should recheck the command to see if it can execute
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Executes the commands Action
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
    /// <summary>
    /// This class allows delegating the commanding logic to methods
    /// passed as parameters, and enables a View to bind commands to
    /// objects that are not part of the element tree
    /// from http://msdn.microsoft.com/en-us/library/ff921126.aspx
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DelegateCommand<T> : DelegateCommand
    {
        /// <summary>
        /// Create and initializes a new instance of the DelegateCommand class
        /// </summary>
        /// <param name="execute"></param>
        public DelegateCommand(Action<T> execute) : base(o => execute((T)o))
        { }

        /// <summary>
        /// Create and initializes a new instance of the DelegateCommand class
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public DelegateCommand(Action<T> execute, Predicate<T> canExecute) : base
            (o => execute((T)o), canExecute == null ? null : new Predicate<object>(o => canExecute((T)o)))
        {
            // The base constructor receives a non-null lambda, so its own null check never fires;
            // this check is the one that rejects a null execute, and it runs only after the base
            // constructor.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
        }

        /// <summary>
        /// Determines if the command can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(T parameter)
        {
            // These overloads hide, not override, the base methods; WPF calls through ICommand
            // reach the object versions, which cast the parameter to T. A parameter of another
            // type throws InvalidCastException, and null throws when T is a value type.
            return base.CanExecute(parameter);
        }

        /// <summary>
        /// Executes the commands Action
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(T parameter)
        {
            base.Execute(parameter);
        }
    }
}
