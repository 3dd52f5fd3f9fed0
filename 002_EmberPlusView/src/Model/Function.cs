/*
 * Models a remote function in the element tree. It keeps the identifier, description and the
 * argument and result signatures taken from Glow function data, and it starts calls on that
 * function. Each Update overwrites only the fields the incoming data carries and mirrors them into
 * PropertyHolder for display. Invoke hands the work to the injected registrar, which assigns an id
 * and sends the request, while the function keeps its own list of every invocation it started.
 * Clone rebuilds the function under another parent with the same registrar and copies the
 * signature through Initialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ember.Dtd.Glow;
using EmberPlusView.Extensions;
using EmberPlusView.Model.Extensions;
using EmberPlusView.Remote;
using EmberPlusView.ValueConverters;
using Lanrotor.Common.Aop.ComponentModel;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;

namespace EmberPlusView.Model
{
    [NotifyPropertyChangedAttribute]
    internal sealed class Function : ElementBase
    {
        /// <summary>
        /// Supplies invocation ids and sends the invoke request. It is shared with clones, so their
        /// calls go through the same registry.
        /// </summary>
        private readonly IFunctionInvocationRegistrar _invocationRegistrar;
        private readonly ObservableCollection<Invocation> _invocations = new ObservableCollection<Invocation>();

        #region | Constructors: Public |

        public Function(Endpoint endpoint, IFunctionInvocationRegistrar invocationRegistrar, ElementBase parent, Ember.Dtd.Glow.Function function)
            : base(endpoint, parent, function.Number, function.Path)
        {
            _invocationRegistrar = invocationRegistrar;
            // A function created under a template is itself marked as template content.
            IsTemplate = parent.IsTemplate;
            Update(function);
        }

        #endregion

        #region | Instance Properties: Public |

        public IEnumerable<Invocation> Invocations
        {
            get { return _invocations; }
        }

        [IsDependentOn("Arguments")]
        public bool HasArguments
        {
            // True once some Update has supplied an argument list. It stays true, since later data
            // without arguments leaves the list alone.
            get { return Arguments != null; }
        }

        [IsDependentOn("Result")]
        public bool HasResult
        {
            get { return Result != null; }
        }

        public IEnumerable<ElementProperty> Arguments { get; private set; }

        public IEnumerable<ElementProperty> Result { get; private set; }

        #endregion

        #region | Methods: Public |

        /// <summary>
        /// Registration comes first so the invocation is known by id before the request goes out,
        /// and a reply can be matched to it. The local list keeps the call history for this
        /// function.
        /// </summary>
        public void Invoke(Variant[] arguments)
        {
            var invocation = _invocationRegistrar.RegisterInvocation(this, arguments);
            _invocations.Add(invocation);
            _invocationRegistrar.Invoke(invocation, arguments);
        }

        #endregion

        #region | Methods: Internal |

        public void Update(Ember.Dtd.Glow.Function function)
        {
            // A null field means the incoming data left it out, so the previous value is kept.
            if(function.Identifier != null)
            {
                Identifier = function.Identifier;
                PropertyHolder.AddOrUpdate("Identifier", Identifier);
            }

            if(function.Description != null)
            {
                Description = function.Description;
                PropertyHolder.AddOrUpdate("Description", Description);
            }

            if (function.Arguments != null)
            {
                // Each argument becomes a property whose value is the text of its type. For
                // example, a name "gain" with type text T is stored as "gain" holding T, and in
                // PropertyHolder as the key "gain(T)" with a null value.
                Arguments = function.Arguments.Select(argument => new ElementProperty(argument.Name, new Variant(ParameterTypeToString(argument.Type)))).ToArray();
                PropertyHolder.AddOrUpdate("Arguments", function.Arguments.Select(argument => new KeyValuePair<string, long?>(string.Format("{0}({1})", argument.Name, ParameterTypeToString(argument.Type)), null)).ToArray());
            }

            if (function.Result != null)
            {
                Result = function.Result.Select(result => new ElementProperty(result.Name, new Variant(ParameterTypeToString(result.Type)))).ToArray();
                PropertyHolder.AddOrUpdate("Result", function.Result.Select(result => new KeyValuePair<string, long?>(string.Format("{0}({1})", result.Name, ParameterTypeToString(result.Type)), null)).ToArray());
            }
        }

        public override ElementBase Clone(ElementBase parent)
        {
            // The private constructor derives the path from the new parent plus this Number. The
            // invocation history is not carried over to the clone.
            return Initialize(new Function(
                parent.Endpoint, 
                parent, 
                Number, 
                _invocationRegistrar));
        }

        public override void AssignPropertiesTo(ElementBase element)
        {
        }

        public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        #endregion

        #region | Constructors: Private |
  
        private Function(Endpoint endpoint, ElementBase newParent, int number, IFunctionInvocationRegistrar invocationRegistrar)
            : base(endpoint, newParent, number, newParent.Path.Append(number))
        {
            _invocationRegistrar = invocationRegistrar;
        }

        #endregion

        #region | Methods: Private |

        private Function Initialize(Function function)
        {
            // Copies only fields that are set. The argument and result lists are assigned by
            // reference, and their PropertyHolder entries are read back from this function's
            // holder.
            if (Identifier != null)
            {
                function.Identifier = Identifier;
                function.PropertyHolder.AddOrUpdate("Identifier", Identifier);
            }

            if(Description != null)
            {
                function.Description = Description;
                function.PropertyHolder.AddOrUpdate("Description", Description);
            }

            if (Arguments != null)
            {
                function.Arguments = Arguments;
                function.PropertyHolder.AddOrUpdate("Arguments", PropertyHolder.Get("Arguments"));
            }

            if(Result != null)
            {
                function.Result = Result;
                function.PropertyHolder.AddOrUpdate("Result", PropertyHolder.Get("Result"));
            }

            return function;
        }
        
        private static string ParameterTypeToString(ParameterType? type)
        {
            // A missing type yields an empty string, which then shows up as "name()" in the
            // property key.
            return type != null ? Converter.Type(type.Value).ToString() : string.Empty;
        }

        #endregion
    }
}
