/*
 * Abstract base for persisted models that saves or deletes the concrete instance through the ISql
 * connection and raises PropertyChanged for bindings. Both persistence methods block on the async
 * call and return text instead of throwing.
 */
using ZALVERO.Interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public abstract class BaseModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the affected row count as a string, or an error-prefixed message when the call
        /// throws, so callers must check the text to tell success from failure.
        /// </summary>
        public virtual string InsertOrUpdate()
        {
            try
            {
                var rowsEffected = DependencyService.Get<ISql>().GetConnectionAsync().InsertOrReplaceAsync(this).Result;
                return rowsEffected.ToString();
            }
            catch (Exception e)
            {
                return "InsertOrUpdate<Base>:Error:EXC: " + e.Message;
            }
        }
        public virtual string Delete()
        {
            try
            {
                var rowsEffected = DependencyService.Get<ISql>().GetConnectionAsync().DeleteAsync(this).Result;
                return rowsEffected.ToString();
            }
            catch (Exception e)
            {
                return "Delete<Base>:Error:EXC: " + e.Message;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter can call this without
        /// arguments.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
