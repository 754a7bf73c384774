using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// ModelBase
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Event handler for PropertyChange.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //Setter helper
        /// <summary>
        /// Method called on setting of a property. If the member value is not the same as the 
        /// new value passed in, then the PropertyChanged event is fired and the member variable is set
        /// to the new value.  The value returned will indicate if the PropertyChanged event was fired.
        /// </summary>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="memberValue">Member variable reference to the property value</param>
        /// <param name="value">The value to set if the PropertyChanged event is to be
        /// fired.</param>
        /// <param name="expression">The Expression used to determine the calling property name</param>
        /// <returns>true if the event was fired, false if element values are same</returns>
        protected virtual bool ChangeAndNotify<TProperty>(ref TProperty memberValue, 
                                                            TProperty value, 
                                                            Expression<Func<TProperty>> expression)
        {
            // we handle a null correctly
            bool changeMade = false;
            // A null value is tested before Equals so that value.Equals cannot throw; a null
            // member combined with a null value counts as no change.
            if (null == value)
            {
                if (null != memberValue)
                {
                    // For a reference type, default(TProperty) is null.
                    memberValue = default(TProperty);
                    NotifyPropertyChanged(expression);
                    changeMade = true;
                }
            }
            else if (false == value.Equals(memberValue))
            {
                memberValue = value;
                NotifyPropertyChanged(expression);
                changeMade = true;
            }


            return changeMade;
        }

        //PropertyChanged notification
        /// <summary>
        /// Nofity a caller that a property value has changed. This method determines
        /// the property name based on the input expression.
        /// </summary>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="expression">The Expression used to determine the calling property name</param>
        protected virtual void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> expression)
        {
            // The lambda must be a direct member access such as () => Name; any other shape throws
            // InvalidCastException.
            var name = ((MemberExpression)expression.Body).Member.Name;
            NotifyPropertyChanged(name);
        }

        /// <summary>
        /// Notify a caller that a property value has changed. This method overloads
        /// NotifyPropertyChanged(string).
        /// </summary>
        /// <param name="propertyName">Name of property where value change occurred.</param>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // If there are no subscribers, PropertyChanged is null and nothing is raised.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
