namespace Talrotro.OfficeTools.Infrastructure.Common.Types
{
    using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
    using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    using Microsoft.Office.Interop.Excel;
    using System.Reflection;
    using IContainer = Talrotro.OfficeTools.Infrastructure.Common.Contracts.IContainer;

    /// <summary>
    /// Must be the base class for all shared, or object with bindings
    /// </summary>
    [Serializable()]
    public abstract class NotifyPropertyChangedBase : SynchronizedObjectBase, INotifyPropertyChanged
    {
        protected NotifyPropertyChangedBase() : base() { }

        protected NotifyPropertyChangedBase(IContainer container)
            : base(container.Resolve<ISyncContext>().Context)
        { }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies an observer on this instance, that a value has been changed
        /// </summary>
        /// <param name="propertyName">Property name as a string</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Verifies the property name given to a certain notification, so they are not 
        /// wrongly placed to property bindings by a refacting, or copying of the code.
        /// Will raise an exception when ThrowOnInvalidPropertyName is set to true, and debugging is enabled.
        /// </summary>
        /// <param name="propertyName"></param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public virtual void VerifyPropertyName(string propertyName)
        {
            if (null == TypeDescriptor.GetProperties(this)[propertyName])
            {
                string msg = "Invalid Property PropertyName: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                {
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Change this to true to break when you have an unresolved binding property
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }  

        #endregion
    }
}
