namespace Lanrotor.Common
{
    using System;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides a description of an element.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class NamedDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the NamedDescriptionAttribute class.
        /// </summary>
        /// <param name="name">A name of the description.</param>
        /// <param name="text">A description of the element.</param>
        /// <exception cref="ArgumentNullException">name or text is null.</exception>
        public NamedDescriptionAttribute(string name, string text)
        {
            // Name and text must both be non-null; AllowMultiple lets one element carry several
            // descriptions told apart by Name.
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(text, nameof(text));
            Name = name;
            Text = text;
        }


        /// <summary>
        /// Gets the name of the description.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the description of the element.
        /// </summary>
        public string Text { get; }
    }
}
