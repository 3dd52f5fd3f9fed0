/*
 * Empty marker attribute for properties, carrying no data; applicable once per property.
 */
using System;

namespace Lanrotor.Common.Aop.ComponentModel;

[AttributeUsage(AttributeTargets.Property)]
public class NotifyNoInductionAttribute : Attribute
{
}
