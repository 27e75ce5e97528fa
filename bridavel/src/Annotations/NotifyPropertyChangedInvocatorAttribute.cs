/*
 * Attribute marking methods that raise property-change notifications; the string constructor
 * records which parameter carries the property name, otherwise ParameterName stays null.
 */
using System;

namespace bridavel.Annotations {
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class NotifyPropertyChangedInvocatorAttribute : Attribute {
        public NotifyPropertyChangedInvocatorAttribute() { }
        public NotifyPropertyChangedInvocatorAttribute(string parameterName) {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }

}
