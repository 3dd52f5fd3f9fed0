/*
 * An immutable user message with a kind, stamped with the local time when it is created.
 */
namespace EmberPlusView.Model
{
  using System;
  using Lanrotor.Common.Aop.ComponentModel;

  [NotifyPropertyChanged]
  internal sealed class UserNotification : NotifyPropertyChanged
  {
    public UserNotification(String message, UserNotificationKind kind)
    {
      this.Time = DateTime.Now;
      this.Message = message;
      this.Kind = kind;
    }

    public DateTime Time { get; }

    public String Message { get; }

    public UserNotificationKind Kind { get; }
  }
}
