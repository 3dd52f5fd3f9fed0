/*
 * Empty marker attribute limited to classes; it holds no data of its own.
 */
using System;

namespace Lanrotor.Common.Aop.ComponentModel;

[AttributeUsage(AttributeTargets.Class)]
public class NotifyPropertyChangedAttribute : Attribute
{
}
