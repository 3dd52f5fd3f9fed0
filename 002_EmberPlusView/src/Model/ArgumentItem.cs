/*
 * Holds one named argument as editable text together with its value type, and validates the text
 * each time it changes. The type setter picks the validator: integer parsing for Int32 and Int64,
 * real parsing for Single and Double, and accept-all for every other type. Both constructors set
 * Type before ValueAsString, because the value setter calls the validator that Type installs.
 * AsVariant turns the text, or a per-type default, into a Variant of the matching system type.
 */
using System;
using System.Windows.Controls;
using Lanrotor.Common;
using Lanrotor.Common.Aop.ComponentModel;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using EmberPlusView.ValueConverters;

namespace EmberPlusView.Model
{
	[NotifyPropertyChanged]
	public sealed class ArgumentItem : NotifyPropertyChanged
	{
		private VariantType _type;
		private string _valueAsString;
		private Func<string, ValidationResult> _validate;

		/// <summary>
		/// Builds an argument from a property whose value text names its type; only Bool arguments
		/// get an initial value ("False"), so for other types ValueAsString and IsValueValid stay
		/// null.
		/// </summary>
		public ArgumentItem(ElementProperty argument)
		{
			Name = argument.Name;
			Type = ParseType(argument);

			if (Type == VariantType.Bool)
			{
				ValueAsString = false.ToString();
			}
		}

		public ArgumentItem(string argumentName, Variant argumentValue)
		{
			Name = argumentName;
			Type = argumentValue.Type;
			ValueAsString = argumentValue.AsString();
		}

		/// <summary>
		/// Parses the property's text into a VariantType and passes Int32 as the fallback value.
		/// </summary>
		public static VariantType ParseType(ElementProperty argument) => EnumType.Parse(argument.ValueAsString, false, VariantType.Int32);

		public string Name { get; }

		public VariantType Type
		{
			get => _type;

			private set
			{
				_type = value;

				switch (Type)
				{
					case VariantType.Int32:
					case VariantType.Int64:
						_validate = ValidateInteger;
						break;

					case VariantType.Single:
					case VariantType.Double:
						_validate = ValidateReal;
						break;

					default:
						_validate = ValidateDefault;
						break;
				}
			}
		}

		/// <summary>
		/// Set only when ValueAsString actually changes; assigning the same text again does not
		/// revalidate.
		/// </summary>
		public ValidationResult IsValueValid { get; private set; }

		[IsDependentOn("ValueAsString")]
		public bool HasValue => ValueAsString.IsVisible();

		public string ValueAsString
		{
			get => _valueAsString;

			set
			{
				if (value != _valueAsString)
				{
					_valueAsString = value;
					IsValueValid = _validate(_valueAsString);
				}
			}
		}

		/// <summary>
		/// With useDefaultValue the typed text is ignored, e.g. a Double argument yields a Variant
		/// built from 0.0.ToString().
		/// </summary>
		public Variant AsVariant(bool useDefaultValue = false)
		{
			if (useDefaultValue)
			{
				return new Variant(Converter.GetSystemType(Type), GetDefaultValue(Type));
			}
			else
			{
				return new Variant(Converter.GetSystemType(Type), ValueAsString);
			}
		}

		private static ValidationResult ValidateDefault(string a)
		{
			return new ValidationResult(true, null);
		}

		/// <summary>
		/// Blank input counts as zero, so an empty field is valid. Parsing uses long for both Int32
		/// and Int64, so "12" passes and "12.5" fails.
		/// </summary>
		private static ValidationResult ValidateInteger(string value)
		{
			if (!value.IsVisible())
			{
				value = 0L.ToString();
			}

			var result = 0L;
			if (long.TryParse(value, out result))
			{
				return new ValidationResult(true, null);
			}
			else
			{
				return new ValidationResult(false, "The input is not a valid integer value.");
			}
		}

		/// <summary>
		/// Blank input is replaced by zero, so the extra IsVisible test then always fails and the
		/// double parse decides the result.
		/// </summary>
		private static ValidationResult ValidateReal(string value)
		{
			if (!value.IsVisible())
			{
				value = 0.0.ToString();
			}

			var result = 0.0;
			if (!value.IsVisible() || double.TryParse(value, out result))
			{
				return new ValidationResult(true, null);
			}
			else
			{
				return new ValidationResult(false, "The input is not a valid real value.");
			}
		}

		private static string GetDefaultValue(VariantType type)
		{
			switch (type)
			{
				case VariantType.Int32: return 0.ToString();
				case VariantType.Int64: return 0L.ToString();
				case VariantType.Single: return 0.0f.ToString();
				case VariantType.Double: return 0.0.ToString();
				case VariantType.Bool: return false.ToString();
				case VariantType.String: return string.Empty;

				default: return string.Empty;
			}
		}
	}
}
