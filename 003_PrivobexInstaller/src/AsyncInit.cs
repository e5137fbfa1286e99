using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static System.Windows.Application;

namespace Privobex.Installer
{
    /// <summary>
    /// Provides support for deferring long-running type initialization to a background task.
    /// </summary>
    /// <typeparam name="T">Type of value.</typeparam>
    public sealed class AsyncInit<T> : INotifyPropertyChanged
    {
        private readonly object valueLock = new object();
        private readonly T errorValue;
        private T currentValue = default;
        private bool isValueCreated;
        private Exception error;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncInit{T}"/> class with the specified error value.
        /// </summary>
        /// <param name="factory">Factory method called on a background thread.</param>
        /// <param name="defaultValue">Value to expose prior to the task completing.</param>
        /// <param name="errorValue">Value to expose if the task faults or is canceled.</param>
        /// <remarks>
        /// The method passed to the factory delegate must not directly access any bindable properties, since it is
        /// called on a background thread.
        /// </remarks>
        public AsyncInit(Func<Task<T>> factory, T defaultValue, T errorValue)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            this.currentValue = defaultValue;
            this.errorValue = errorValue;

            // The factory runs on the thread pool. TaskComplete runs whether it succeeds, faults
            // or is canceled, so IsValueCreated always becomes true in the end.
            Task.Run(factory).ContinueWith(TaskComplete);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncInit{T}"/> class.
        /// </summary>
        /// <param name="factory">Factory method called on a background thread.</param>
        /// <param name="defaultValue">Value to expose prior to the task completing.</param>
        /// <remarks>
        /// The method passed to the factory delegate must not directly access any bindable properties, since it is
        /// called on a background thread.
        /// </remarks>
        public AsyncInit(Func<Task<T>> factory, T defaultValue)
            : this(factory, defaultValue, defaultValue)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncInit{T}"/> class.
        /// </summary>
        /// <param name="factory">Factory method called on a background thread.</param>
        /// <remarks>
        /// The method passed to the factory delegate must not directly access any bindable properties, since it is
        /// called on a background thread.
        /// </remarks>
        public AsyncInit(Func<Task<T>> factory)
            : this(factory, default)
        {
        }

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        /// <remarks>
        /// The This event is marshalled to the main thread.
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the value that is returned by the factory delegate, the default value specified in the constructor if
        /// the delegate has not returned, or the error value if it returned a faulted or canceled task.
        /// </summary>
        public T Value
        {
            get
            {
                lock (this.valueLock)
                    return this.currentValue;
            }
        }
        /// <summary>
        /// Gets a value indicating whether value has been created.
        /// </summary>
        /// <value>True if the factory task has completed; otherwise, false.</value>
        public bool IsValueCreated
        {
            get
            {
                lock (this.valueLock)
                    return this.isValueCreated;
            }
        }
        /// <summary>
        /// Gets the exception thrown when last attempting to create a value.
        /// </summary>
        public Exception Error
        {
            get
            {
                lock (this.valueLock)
                    return this.error;
            }
        }
        /// <summary>
        /// Occurs when the factory task is complete.
        /// </summary>
        /// <param name="task">Factory task.</param>
        private void TaskComplete(Task<T> task)
        {
            // A faulted or canceled task never has its Result read, which would throw; errorValue
            // is exposed instead.
            var result = task.IsCanceled || task.IsFaulted ? this.errorValue : task.Result;
            // Compared before taking the lock, using the current Value. Only this continuation
            // writes currentValue after construction, so nothing else can move it in between.
            bool changed = !EqualityComparer<T>.Default.Equals(this.Value, result);

            lock (this.valueLock)
            {
                this.currentValue = result;
                this.isValueCreated = true;

                // Only faults record an error. A canceled task yields errorValue but leaves Error
                // null.
                if (task.IsFaulted)
                    this.error = task.Exception.InnerException;
            }

            // IsValueCreated always changes here, so its event is raised even when the value is
            // unchanged. Invoke blocks this pool thread until the UI thread runs the handlers.
            // Current must exist, or this throws.
            Current.Dispatcher.Invoke(() =>
            {
                if (changed)
                    this.OnPropertyChanged(ValueChanged);

                this.OnPropertyChanged(IsValueCreatedChanged);

                if (task.IsFaulted)
                    this.OnPropertyChanged(ErrorChanged);
            });
        }
        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Shared, immutable argument instances, so raising an event allocates nothing.
        /// </summary>
        private static readonly PropertyChangedEventArgs ValueChanged = new PropertyChangedEventArgs(nameof(Value));
        private static readonly PropertyChangedEventArgs IsValueCreatedChanged = new PropertyChangedEventArgs(nameof(IsValueCreated));
        private static readonly PropertyChangedEventArgs ErrorChanged = new PropertyChangedEventArgs(nameof(Error));
    }
}
