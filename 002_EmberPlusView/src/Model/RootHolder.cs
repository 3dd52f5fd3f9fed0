/*
 * Merges decoded Glow data from one endpoint into the local element tree rooted at _root. As a
 * Traverser, its Visit overloads create elements that are not yet present or update the ones
 * already found at the same path. Child entities are attached to the element on top of _parents,
 * which BeginVisitChildren pushes and EndVisitChildren pops around each child list. Entities
 * arriving without a parent carry a full path and are placed by walking the tree. Templates are
 * indexed by path so that later nodes, parameters and matrices referencing one get it applied on
 * creation. The class also serves as invocation registrar, matching results back by id, and as
 * dispatcher feeding parameter data to sinks and stream values to subscribed parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Ember.Dtd.Glow.Utility;
using EmberPlusView.Extensions;
using EmberPlusView.Remote;
using EmberPlusView.ValueConverters;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;

namespace EmberPlusView.Model
{
    internal sealed class RootHolder : Traverser, IFunctionInvocationRegistrar, IParameterUpdateDispatcher
    {
        private readonly Endpoint _endpoint;
        private readonly ElementBase _root;
        /// <summary>
        /// Elements whose children are being visited. The top of the stack is the parent for every
        /// child entity, so pushes and pops must pair.
        /// </summary>
        private readonly Stack<ElementBase> _parents = new Stack<ElementBase>();
        /// <summary>
        /// Templates keyed by path. Only templates already seen here can be applied to elements
        /// that reference them.
        /// </summary>
        private readonly OrderedTree<int, Template> _templates = new OrderedTree<int, Template>();
        /// <summary>
        /// Invocations awaiting a result. An entry leaves once its result is handled, so a repeated
        /// result for the same id is ignored.
        /// </summary>
        private readonly Dictionary<long, Invocation> _invocationsById = new Dictionary<long, Invocation>();
        /// <summary>
        /// Parameters subscribed to each stream id. Several parameters may share one id, and all of
        /// them receive its value.
        /// </summary>
        private readonly Dictionary<long, List<Parameter>> _parametersByStream = new Dictionary<long, List<Parameter>>();
        /// <summary>
        /// Pairs of base path and sink. A sink hears about every parameter whose path starts with
        /// its base path.
        /// </summary>
        private readonly LinkedList<Tuple<int[], IParameterUpdateSink>> _parameterUpdateSinks = new LinkedList<Tuple<int[], IParameterUpdateSink>>();
        /// <summary>
        /// Starts at 1 and grows by one for each registered invocation.
        /// </summary>
        private int _nextInvocationId = 1;

        #region | Constructors: Public |

        public RootHolder(ElementBase root)
        {
            _root = root;
            _endpoint = root.Endpoint;
        }

        #endregion

        #region | Methods: Protected Overridden |

        protected override void Visit(ElementWithChildren parent, Ember.Dtd.Glow.Node entity)
        {
            // With no Glow parent, the entity is a root-level, path-qualified one. The model
            // parent is found by walking the path, and the flag tells Add that the element arrived
            // that way.
            var addedAsRoot = false;
            ElementBase parentElement = null;
            if (parent != null)
            {
                parentElement = _parents.Peek();
            }
            else
            {
                addedAsRoot = true;
                GetElementAt(entity.Path, out parentElement);
            }

            if (parentElement != null)
            {
                ElementBase existingElementBase;
                // A lookup that finds an element of another kind yields null here, so the code
                // goes to the creation branch.
                var existing = GetElementAt(entity.Path, out existingElementBase) as Model.Node;
                if (existing != null)
                {
                    existing.Update(entity);
                }
                else
                {
                    existing = new Model.Node(_endpoint, parentElement, entity);
                    parentElement.Add(existing, addedAsRoot);
                    // A template reference is resolved only here, on creation. If the template
                    // arrives later, this visit does not apply it.
                    if (existing.TemplateReference != null)
                    {
                        int position;
                        Template template;
                        if (_templates.Get(existing.TemplateReference, out position, out template))
                        {
                            template.ApplyToElement(existing);
                        }
                    }

                    // With automatic querying on, each newly created node asks the provider for
                    // its children at once.
                    if (_endpoint.AutoQueryDirectory)
                    {
                        _endpoint.RequestGetDirectory(existing.Path, EntityType.Node);
                    }
                }
            }
        }

        protected override void Visit(ElementWithChildren parent, Ember.Dtd.Glow.Parameter entity)
        {
            var path = entity.Path;
            var addedAsRoot = false;
            ElementBase parentElement = null;
            if (parent != null)
            {
                parentElement = _parents.Peek();
            }
            else
            {
                addedAsRoot = true;
                GetElementAt(path, out parentElement);
            }

            if (parentElement != null)
            {
                ElementBase existingElementBase;
                var existing = GetElementAt(path, out existingElementBase) as Model.Parameter;
                if (existing != null)
                {
                    existing.Update(entity);
                }
                else
                {
                    existing = new Model.Parameter(_endpoint, parentElement, entity);
                    parentElement.Add(existing, addedAsRoot);
                    if (existing.TemplateReference != null)
                    {
                        int position;
                        Template template;
                        if (_templates.Get(existing.TemplateReference, out position, out template))
                        {
                            template.ApplyToElement(existing);
                        }
                    }
                }

                // Runs for new and existing parameters alike, so a changed stream identifier moves
                // the subscription.
                UpdateSubscription(existing, entity);
            }

            // Sinks hear about the parameter even when no model parent was found for it.
            UpdateParameterUpdateSinks(entity);
        }

        protected override void Visit(StreamCollection entity)
        {
            foreach (var item in entity.Entries)
            {
                List<Model.Parameter> parameters;
                // Entries without an identifier, or without any subscribed parameter, are skipped.
                if (item.Identifier.HasValue && _parametersByStream.TryGetValue(item.Identifier.Value, out parameters))
                {
                    var value = item.Value;
                    foreach (var parameter in parameters)
                    {
                        parameter.Value = Converter.Value(value);
                    }
                }
            }
        }

        protected override void Visit(ElementWithChildren parent, Ember.Dtd.Glow.Function entity)
        {
            var addedAsRoot = false;
            ElementBase parentElement = null;
            if (parent != null)
            {
                parentElement = _parents.Peek();
            }
            else
            {
                addedAsRoot = true;
                GetElementAt(entity.Path, out parentElement);
            }

            if (parentElement != null)
            {
                ElementBase existingElementBase;
                var existing = GetElementAt(entity.Path, out existingElementBase) as Model.Function;
                if (existing != null)
                {
                    existing.Update(entity);
                }
                else
                {
                    // The function gets this holder as its registrar, so its invocations are
                    // numbered and tracked here.
                    existing = new Model.Function(_endpoint, this, parentElement, entity);
                    parentElement.Add(existing, addedAsRoot);
                }
            }
        }

        protected override void Visit(ElementWithChildren parent, Ember.Dtd.Glow.Template entity)
        {
            var addedAsRoot = false;
            ElementBase parentElement = null;
            if (parent != null)
            {
                parentElement = _parents.Peek();
            }
            else
            {
                addedAsRoot = true;
                GetElementAt(entity.Path, out parentElement);
            }

            if (parentElement != null)
            {
                Model.Template existing;
                int position;
                // Templates are looked up in their own index by path, not in the element tree.
                if (_templates.Get(entity.Path, out position, out existing))
                {
                    existing.Update(entity);
                }
                else
                {
                    existing = new Model.Template(_endpoint, parentElement, entity);
                    parentElement.Add(existing, addedAsRoot);
                    // Indexed by path so that elements referencing it later can find it.
                    _templates.Insert(entity.Path, existing);
                }
            }
        }

        protected override void Visit(Ember.Dtd.Glow.InvocationResult entity)
        {
            if (entity.Identifier.HasValue)
            {
                var identifier = entity.Identifier.Value;
                Invocation invocation;
                if (_invocationsById.TryGetValue(identifier, out invocation))
                {
                    // A result without a success flag counts as success. Zip pairs result
                    // descriptions with returned values by position and stops at the shorter list,
                    // so three descriptions and two values give two properties. With either side
                    // missing, the result list is null.
                    var success = entity.Success ?? true;
                    var descriptions = invocation.Function.Result;
                    var values = entity.Result;
                    var results = descriptions != null && values != null 
                        ? descriptions.Zip(values, (desc, value) => new ElementProperty(desc.Name, Converter.Value(value))).ToArray() 
                        : null;
                    invocation.InvocationResult = new Model.InvocationResult(identifier, success, results);
                    _invocationsById.Remove(identifier);
                }
            }
        }

        protected override void Visit(ElementWithChildren parent, Ember.Dtd.Glow.Matrix entity)
        {
            var addedAsRoot = false;
            ElementBase parentElement = null;
            if (parent != null)
            {
                parentElement = _parents.Peek();
            }
            else
            {
                addedAsRoot = true;
                GetElementAt(entity.Path, out parentElement);
            }

            if (parentElement != null)
            {
                ElementBase existingElementBase;
                var existing = GetElementAt(entity.Path, out existingElementBase) as Model.Matrix;
                if (existing != null)
                {
                    existing.Update(entity);
                }
                else
                {
                    existing = new Model.Matrix(_endpoint, this, parentElement, entity);
                    parentElement.Add(existing, addedAsRoot);
                    if (existing.TemplateReference != null)
                    {
                        int position;
                        Template template;
                        if (_templates.Get(existing.TemplateReference, out position, out template))
                        {
                            template.ApplyToElement(existing);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Elements with no children in this data, or not present in the model, are not pushed.
        /// Reserve receives the incoming child count before the children are visited.
        /// </summary>
        protected override void BeginVisitChildren(ElementWithChildren parent)
        {            
            ElementBase element;
            var existing = GetElementAt(parent.Path, out element);
            if (parent.Children.Any() && existing != null)
            {
                _parents.Push(existing);
                existing.Reserve(parent.Children.Count);
            }
        }

        protected override void EndVisitChildren(ElementWithChildren parent)
        {
            // Pops under the same condition BeginVisitChildren pushed under, so a skipped push
            // never pops an outer element.
            var existing = GetElementAt(parent.Path, out _);
            if (parent.Children.Any() && existing != null)
            {
                // The element is notified once, after all its children are merged, rather than
                // once per child.
                var element = _parents.Pop();
                element.NotifyCollection();
            }
        }

        #endregion

        #region | Methods: Private |

        private void UpdateSubscription(Model.Parameter model, Ember.Dtd.Glow.Parameter glow)
        {
            // Only data that carries a stream identifier changes the subscription; otherwise the
            // model stays where it is. Removing the model first from the list for the id it
            // currently reports keeps it from appearing twice when the same id is announced again.
            if (glow.StreamIdentifier.HasValue)
            {
                List<Model.Parameter> subscription;
                if (model.StreamIdentifier.HasValue)
                {
                    if (_parametersByStream.TryGetValue(model.StreamIdentifier.Value, out subscription))
                    {
                        subscription.Remove(model);
                    }
                }

                if (_parametersByStream.TryGetValue(glow.StreamIdentifier.Value, out subscription))
                {
                    subscription.Add(model);
                }
                else
                {
                    subscription = new List<Model.Parameter>();
                    subscription.Add(model);
                    _parametersByStream.Add(glow.StreamIdentifier.Value, subscription);
                }
            }
        }

        private void UpdateParameterUpdateSinks(Ember.Dtd.Glow.Parameter glow)
        {
            var path = glow.Path;
            IEnumerable<IParameterUpdateSink> transitions = _parameterUpdateSinks
                .Where(item => path.StartsWith(item.Item1))
                .Select(item => item.Item2);
            foreach (var transition in transitions)
            {
                transition.NotifyParameter(path, glow);
            }
        }

        /// <summary>
        /// Walks from _root, matching one child Number per path step, and returns the element at
        /// the full path or null. The out parent is the element holding the last step. When only
        /// the last step is missing, parent is the deepest match, so a new element can be attached
        /// there. For [1,2,3] with 1 and 2 present but 3 absent, the result is null and parent is
        /// element 2. With 2 absent, parent is null. An empty path returns _root with a null
        /// parent.
        /// </summary>
        private ElementBase GetElementAt(int[] path, out ElementBase parent)
        {
            ElementBase current = _root;
            parent = null;
            for (var i = 0; i < path.Length; i++)
            {
                var element = current.Children.Where(child => child.Number == path[i]).FirstOrDefault();
                if (element == null)
                {
                    parent = i == path.Length - 1 ? current : null;
                    return null;
                }

                parent = current;
                current = element;
            }

            return current;
        }

        #endregion

        #region | Methods: IFunctionInvocationRegistrar |

        Invocation IFunctionInvocationRegistrar.RegisterInvocation(Model.Function function, Variant[] arguments)
        {
            // Values are paired with the function's argument descriptions by position and stop at
            // the shorter list. A function with no argument descriptions records null arguments,
            // whatever values were passed.
            int invocationId = _nextInvocationId++;
            var hasArguments = !function.Arguments.IsNullOrEmpty();
            var invocationArguments = hasArguments 
                ? function.Arguments.Zip(arguments, (description, value) => new ElementProperty(description.Name, value)).ToArray()
                : null;

            var invocation = new Invocation(invocationId, function, invocationArguments);
            // Stored before the request is sent, so the later result finds it by id.
            _invocationsById[invocationId] = invocation;
            return invocation;
        }

        void IFunctionInvocationRegistrar.Invoke(Invocation invocation, Variant[] arguments)
        {
            // The raw values go out together with the invocation id, which the result handler uses
            // to find this invocation again.
            _endpoint.RequestInvoke(invocation.Function.Path, invocation.InvocationId, arguments);
        }

        #endregion

        #region | Methods: IParameterUpdateDispatcher |

        void IParameterUpdateDispatcher.RegisterSink(int[] basePath, IParameterUpdateSink sink)
        {
            // A sink is not added again when it is already registered under a base path that is a
            // prefix of the new one. For example, an existing registration under [1] covers a new
            // one under [1,2].
            var exists = _parameterUpdateSinks
                .Any(item => basePath.StartsWith(item.Item1) && item.Item2 == sink);
            if (!exists)
            {
                _parameterUpdateSinks.AddLast(Tuple.Create(basePath, sink));
            }
        }

        void IParameterUpdateDispatcher.UnregisterSink(IParameterUpdateSink sink)
        {
            // Copied to an array first because entries are removed from the list being scanned.
            // Every registration of the sink is removed, whatever its base path.
            var transitions = _parameterUpdateSinks
                .Where(item => item.Item2 == sink)
                .ToArray();
            foreach (var transition in transitions)
            {
                _parameterUpdateSinks.Remove(transition);
            }
        }

        #endregion

    }
}
