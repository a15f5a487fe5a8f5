/*
 * Base for WPF view models: it raises property change notifications and routes per-property
 * validation from data binding to an overridable hook.
 */
using System;
using System.ComponentModel;

namespace BrowserControlLib.WPF.ViewModels
{
    public class CBaseViewModel:INotifyPropertyChanged,IDataErrorInfo
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            // Reading the whole-object error always throws; only per-property errors are
            // supported.
            get { throw new NotSupportedException("IDataErrorInfo.Error is not supported, use IDataErrorInfo.this[propertyName] instead."); }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                // An empty or null return tells the binding that the property is valid.
                return this.OnValidate(propertyName);
            }
        }

        #endregion

        #region Validation

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
            {
                return;
            }
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The default accepts every property; derived classes override it and return a message for
        /// invalid values.
        /// </summary>
        protected virtual string OnValidate(string propertyName)
        {
            return string.Empty;
        }

        #endregion // Validation methods
    }
}
