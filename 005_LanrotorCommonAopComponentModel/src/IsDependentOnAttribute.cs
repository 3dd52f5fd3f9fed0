/*
 * Marks a property as depending on another named property; AllowMultiple permits several sources
 * per property.
 */
using System;

namespace Lanrotor.Common.Aop.ComponentModel;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public sealed class IsDependentOnAttribute : Attribute
{
    public IsDependentOnAttribute(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}
