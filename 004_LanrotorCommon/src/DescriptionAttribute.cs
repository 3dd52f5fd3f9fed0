namespace Lanrotor.Common
{
    using System;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides a description of an element.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class DescriptionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the DescriptionAttribute class.
        /// </summary>
        /// <param name="text">A description of the element.</param>
        /// <exception cref="ArgumentNullException">text is null.</exception>
        public DescriptionAttribute(string text)
        {
            // A null text is refused, so Text is never null and callers matching descriptions can
            // compare without a null check.
            Contract.ArgumentNotNull(text, nameof(text));
            Text = text;
        }


        /// <summary>
        /// Gets the description of the element.
        /// </summary>
        public string Text { get; }
    }
}
