/*
 * A named, typed description of one function argument or result value.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using Lanrotor.Common.Types;
    using Lanrotor.Common.Validation;

    public sealed class FunctionItem
    {
        public FunctionItem(string name, VariantType type)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            // A null name is rejected, and a Void type throws ArgumentException.
            Contract.IsTrue<ArgumentException>(type != VariantType.Void, () => new ArgumentException($"{nameof(type)} must not be {VariantType.Void}."));
            this.Name = name;
            this.Type = type;
        }

        public string Name
        {
            get;
        }

        public VariantType Type
        {
            get;
        }
    }
}
