/*
 * Fills the contents set of an already created Matrix. String leaves set identifier, description
 * and schema identifiers. Integer leaves set the matrix type, addressing mode and the count and
 * limit fields. The parameters location may arrive either as a relative object identifier or as an
 * integer, and both forms are wrapped in ParametersLocation. A Labels sequence is decoded with one
 * LabelProcessor per label. The constructor pushes this processor and LeaveContainer pops it.
 */
using System;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class MatrixContentProcessor : IDecodedElementProcessor<Context>
	{
		private readonly Matrix _element;

		public MatrixContentProcessor(Context context, Matrix element)
		{
			_element = element;
			context.Push(this);
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
			// Only a sequence tagged Labels is decoded; other universal containers in the contents
			// are ignored.
			if (type == UniversalType.Sequence && tag == Tags.MatrixContents.Labels)
			{
			    // The callback captures this local, so the decoded label array is written to this
			    // Matrix.
			    var matrix = _element;
                new SequenceOfApplicationTypeProcessor<Label, LabelProcessor>(state, Tags.Type.Label, context => new LabelProcessor(context), result => matrix.Labels = result);
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
		{
			if (tag == Tags.MatrixContents.Identifier)
			{
				_element.Identifier = value;
			}
			else if (tag == Tags.MatrixContents.Description)
			{
				_element.Description = value;
			}
			else if (tag == Tags.MatrixContents.SchemaIdentifiers)
			{
				_element.SchemaIdentifiers = value;
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
		{
		}

		/// <summary>
		/// Handles the path form of the parameters location; the integer form is handled in the
		/// long overload.
		/// </summary>
		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
		{
			if (tag == Tags.MatrixContents.ParametersLocation)
			{
				// Whichever form of ParametersLocation arrives last replaces the other.
				_element.ParametersLocation = new ParametersLocation(value.AsArray);
			}
			else if (tag == Tags.MatrixContents.TemplateReference)
			{
				_element.TemplateReference = value.AsArray;
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
		{
			if (tag == Tags.MatrixContents.Type)
			{
				// The cast to an enum has no range check, so a number that is not a defined
				// MatrixType is stored unchanged.
				_element.Type = (MatrixType)value;
			}
			else if (tag == Tags.MatrixContents.AddressingMode)
			{
				_element.AddressingMode = (MatrixAddressingMode)value;
			}
			else if (tag == Tags.MatrixContents.TargetCount)
			{
				// The counts and limits are kept as long, so no narrowing happens here, unlike the
				// int casts of element numbers.
				_element.TargetCount = value;
			}
			else if (tag == Tags.MatrixContents.SourceCount)
			{
				_element.SourceCount = value;
			}
			else if (tag == Tags.MatrixContents.MaximumTotalConnects)
			{
				_element.MaximumTotalConnects = value;
			}
			else if (tag == Tags.MatrixContents.MaximumConnectsPerTarget)
			{
				_element.MaximumConnectsPerTarget = value;
			}
			else if (tag == Tags.MatrixContents.ParametersLocation)
			{
				// The integer form builds the same ParametersLocation type as the path form.
				_element.ParametersLocation = new ParametersLocation(value);
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			state.Pop();
		}
	}
}
