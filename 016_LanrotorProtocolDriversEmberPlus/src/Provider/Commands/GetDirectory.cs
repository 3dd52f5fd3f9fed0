/*
 * Answers an Ember+ directory request. It queues a GetDirectory request on the resolved model
 * entity and appends Glow elements describing that entity's contents to the command context. Plain
 * nodes list their children through this class's own IEntityVisitor methods, each child with
 * Property.All. Matrix nodes have no child entities of their own, so the length of context.Tail
 * picks a layer of virtual subpaths: the matrix with its "labels" and "parameters" nodes, then
 * targets, sources and connections, and finally their parameters or labels. Where a listing turns
 * out empty, an empty node is appended in its place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Framework.Binding;
using GlowNode = Ember.Dtd.Glow.Node;
using Node = Lanrotor.Protocol.Drivers.EmberPlus.Transform.Node;
using Primitive = Lanrotor.Protocol.Drivers.EmberPlus.Transform.Primitive;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    /// <summary>
    /// The protected overrides handle the entity the request path resolved to. The explicit
    /// IEntityVisitor methods render one child element each and are only reached from Visit(INode).
    /// </summary>
    internal sealed class GetDirectory<T> : Command<T>, IEntityVisitor<CommandContext, Boolean>
    {
        /// <summary>
        /// Properties decoded from the request's dir field mask. They are used for matrix contents
        /// and signal labels; node children and the bare matrix listing use fixed property sets
        /// instead.
        /// </summary>
        private readonly Property _properties;
        private readonly StreamCache _cache;

        public GetDirectory(Ember.Dtd.Glow.Command glow, CodecStream consumer, IdentifierBinding<T> binding, ObjectIdentifier identifier, StreamCache cache)
            : base(consumer, binding, identifier)
        {
            _cache = cache;
            _properties = Primitive.PropertiesFromDirFieldMask(glow.Mask);
        }

        protected override void Visit(IDeviceModel model, CommandContext context)
        {
            // The root gets its own directory request and is appended with all properties, using
            // the bound base path.
            model.Root.RequestGetDirectory(context.Queue, GetDirectoryContext.Default);
            context.Append(Node.Create(context.BasePathWithBinding, model.Root, Property.All));
        }

        protected override void Visit(INode entity, CommandContext context)
        {
            // The directory request is queued before the children are read, so the entity is asked
            // to refresh the listing that follows.
            entity.RequestGetDirectory(context.Queue, GetDirectoryContext.Default);

            // ReSharper disable once UseMethodAny.1
            var hasElements = false;
            // Each child dispatches back into one of the explicit Visit methods below, which
            // appends it under this node's path. The flag lets Children be enumerated only once
            // instead of calling Any before the loop.
            foreach (var child in entity.Children)
            {
                child.Accept<CommandContext, Boolean>(this, context);
                hasElements = true;
            }

            // A childless node still produces an element, so the reply names the path even when it
            // has nothing to list.
            if (!hasElements)
            {
                context.Append(Node.CreateEmpty(context.BasePathWithBinding));
            }
        }

        protected override void Visit(IMatrixNode entity, CommandContext context)
        {
            // The tail is the part of the path below the matrix. For example, tail
            // [ParametersNode, 3, 5, 7] has length 4 and reaches the parameters of the connection
            // between target 5 and source 7. Tails longer than 4 append nothing.
            var contentLength = context.Tail.Count;
            if (contentLength == 0)
            {
                HandleMatrixWithTailLength0(entity, context);
            }
            else if (contentLength == 1)
            {
                HandleMatrixWithTailLength1(entity, context);
            }
            else if (contentLength == 2)
            {
                HandleMatrixWithTailLength2(entity, context);
            }
            else if (contentLength == 3)
            {
                HandleMatrixWithTailLength3(entity, context);
            }
            else if (contentLength == 4)
            {
                HandleMatrixWithTailLength4(entity, context);
            }
        }

        /// <summary>
        /// A null entity (an unknown target, source or connection index) returns with nothing
        /// appended, not even an empty node. Otherwise the entity's directory is requested before
        /// its parameters are read.
        /// </summary>
        private void ReportParametersOf<TEntity>(CommandContext context, ObjectIdentifier basePath, TEntity entity, Func<TEntity, IEnumerable<IParameter>> getParameters, Property properties) where TEntity : INode
        {
            if (entity == null)
            {
                // Invalid argument.
                return;
            }

            entity.RequestGetDirectory(context.Queue, GetDirectoryContext.Default);
            ReportParameters(context, basePath, getParameters(entity), properties);
        }

        private void ReportParameters(CommandContext context, ObjectIdentifier basePath, IEnumerable<IParameter> parameters, Property properties)
        {
            // Append returns how many elements the sequence produced. Zero parameters still yield
            // an empty node at basePath.
            var numberOfElements = context.Append(parameters.Select(parameter => Transform.Parameter.Create(basePath, parameter, properties, _cache)));
            if (numberOfElements == 0)
            {
                context.Append(Node.CreateEmpty(basePath));
            }
        }

        private void HandleMatrixWithTailLength4(IMatrixNode entity, CommandContext context)
        {
            var operation = context.Tail[0];
            var indexOfOperation = context.Tail[1];
            var target = context.Tail[2];
            var source = context.Tail[3];
            // basePath includes the whole tail, so each parameter is created as a child of the
            // connection's own path.
            var basePath = context.BasePathWithBinding.Append(context.Tail.AsArray);

            // Only the connections branch (index 3) has four-element paths. Other combinations
            // append nothing.
            if (operation == Transform.NumberOf.Matrix.ParametersNode && indexOfOperation == 3)
            {
                ReportParametersOf(context, basePath, entity.Matrix.GetConnection(source, target), e => e.Parameters, _properties);
            }
        }

        private void HandleMatrixWithTailLength3(IMatrixNode entity, CommandContext context)
        {
            var operation = context.Tail[0];
            var indexOfOperation = context.Tail[1];
            var target = context.Tail[2];

            // As with length 4, the full tail becomes the parent path of the listed elements.
            var basePath = context.BasePathWithBinding.Append(context.Tail.AsArray);
            if (operation == Transform.NumberOf.Matrix.ParametersNode)
            {
                if (indexOfOperation == 1)
                {
                    // tail[2] is read as a target index here and as a source index in the branch
                    // for index 2, even though both use the variable named target.
                    ReportParametersOf(context, basePath, entity.Matrix.GetTarget(target), e => e.Parameters, _properties);
                }
                else if (indexOfOperation == 2)
                {
                    ReportParametersOf(context, basePath, entity.Matrix.GetSource(target), e => e.Parameters, _properties);
                }
                else if (indexOfOperation == 3)
                {
                    // For connections, the target index must exist before its sources are listed.
                    var targetMatrix = entity.Matrix.GetTarget(target);
                    if (targetMatrix == null)
                    {
                        // Invalid argument.
                        return;
                    }

                    // One node is created per source index, for example sources 0 and 1 under
                    // target 5 give paths base+[ParametersNode, 3, 5, 0] and base+[ParametersNode,
                    // 3, 5, 1], named "Source - 0" and "Source - 1".
                    context.Append(entity.Matrix.SourceIndices.Select(index => new GlowNode(basePath.Append(index).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "Source - " + index}));
                }
            }
            else if (operation == Transform.NumberOf.Matrix.LabelsNode && indexOfOperation == 1)
            {
                // Under labels/1, child 1 lists target labels and child 2 lists source labels,
                // matching the two nodes appended for a tail of length 2.
                if (target == 1)
                {
                    // Null signals and signals whose label is not known are skipped, so an empty
                    // result falls through to the empty node below.
                    var targetLabels = entity.Matrix.Targets
                        .Where(signal => signal != null && signal.IsLabelKnown)
                        .Select(signal => Transform.Parameter.Create(basePath, signal.Label, _properties, _cache));
                    if (context.Append(targetLabels) == 0)
                    {
                        context.Append(Node.CreateEmpty(basePath));
                    }
                }
                else if (target == 2)
                {
                    var sourceLabels = entity.Matrix.Sources
                        .Where(signal => signal != null && signal.IsLabelKnown)
                        .Select(signal => Transform.Parameter.Create(basePath, signal.Label, _properties, _cache));
                    if (context.Append(sourceLabels) == 0)
                    {
                        context.Append(Node.CreateEmpty(basePath));
                    }
                }
            }
        }

        private void HandleMatrixWithTailLength2(IMatrixNode entity, CommandContext context)
        {
            var operation = context.Tail[0];
            var index = context.Tail[1];
            var basePath = context.BasePathWithBinding.Append(context.Tail.AsArray);
            
            // labels/1 expands into the two fixed children "targets" (1) and "sources" (2).
            if (operation == Transform.NumberOf.Matrix.LabelsNode && index == 1)
            {
                context.Append(new GlowNode(basePath.Append(1).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "targets"});
                context.Append(new GlowNode(basePath.Append(2).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "sources"});
            }
            else if (operation == Transform.NumberOf.Matrix.ParametersNode)
            {
                if (index == 1)
                {
                    // Each target index becomes a node whose parameters are listed at the next
                    // depth.
                    context.Append(entity.Matrix.TargetIndices.Select(i => new GlowNode(basePath.Append(i).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "target - " + i}));
                }
                else if (index == 2)
                {
                    context.Append(entity.Matrix.SourceIndices.Select(i => new GlowNode(basePath.Append(i).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "source - " + i}));
                }
                else if (index == 3)
                {
                    // The connections branch is grouped by target first, so it lists target
                    // indices. Sources follow one level deeper.
                    context.Append(entity.Matrix.TargetIndices.Select(i => new GlowNode(basePath.Append(i).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "target - " + i}));
                }
            }
        }

        private void HandleMatrixWithTailLength1(IMatrixNode entity, CommandContext context)
        {
            var operation = context.Tail[0];
            // Unlike longer tails, basePath excludes the tail here, so the operation number is
            // appended explicitly in front of each child index.
            var basePath = context.BasePathWithBinding;

            // A tail equal to the matrix's layer property, cast to Int32, addresses the matrix
            // itself. A directory request is queued on it as a node, and it is rendered with the
            // requested properties.
            if (operation == (Int32) entity.Matrix.Properties.Layer)
            {
                ((INode)entity.Matrix).RequestGetDirectory(context.Queue, GetDirectoryContext.Default);
                context.Append(Transform.Matrix.Create(basePath, entity.Matrix, _properties));
            }
            else if (operation == Transform.NumberOf.Matrix.LabelsNode)
            {
                // The labels node exposes a single child at index 1, named "Primary".
                context.Append(new GlowNode(basePath.Append(new[] {operation, 1}).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "Primary"});
            }
            else if (operation == Transform.NumberOf.Matrix.ParametersNode)
            {
                // The parameters node exposes children 1, 2 and 3, which the tail-length-2 handler
                // expands into targets, sources and connections.
                context.Append(new GlowNode(basePath.Append(new[] {operation, 1}).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "targets"});
                context.Append(new GlowNode(basePath.Append(new[] {operation, 2}).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "sources"});
                context.Append(new GlowNode(basePath.Append(new[] {operation, 3}).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "connections"});
            }
        }

        private void HandleMatrixWithTailLength0(IMatrixNode entity, CommandContext context)
        {
            // A fixed property set is used here regardless of the request mask.
            const Property properties = Property.All | Property.IsOnline | Property.MatrixProperties | Property.Children | Property.Identifier | Property.Description;

            var basePath = context.BasePathWithBinding;
            context.Append(Transform.Matrix.Create(basePath, entity.Matrix, properties));
            // The child numbers of the labels and parameters nodes come from
            // Transform.NumberOf.Matrix, the same constants the deeper handlers compare tail[0]
            // against.
            context.Append(new GlowNode(basePath.Append(Transform.NumberOf.Matrix.LabelsNode).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "labels"});
            context.Append(new GlowNode(basePath.Append(Transform.NumberOf.Matrix.ParametersNode).AsArray, (Ember.Dtd.Glow.Command)null) {Identifier = "parameters"});
        }

        /// <summary>
        /// Each visitor method appends one element at the parent's path with all properties. The
        /// returned true is not read by the loop in Visit(INode).
        /// </summary>
        bool IEntityVisitor<CommandContext, Boolean>.Visit(INode entity, CommandContext state)
        {
            state.Append(Node.Create(state.BasePathWithBinding, entity, Property.All));
            return true;
        }

        bool IEntityVisitor<CommandContext, Boolean>.Visit(IMatrixNode entity, CommandContext state)
        {
            state.Append(Transform.MatrixNode.Create(state.BasePathWithBinding, entity, Property.All));
            return true;
        }

        bool IEntityVisitor<CommandContext, Boolean>.Visit(IParameter entity, CommandContext state)
        {
            state.Append(Transform.Parameter.Create(state.BasePathWithBinding, entity, Property.All, _cache));
            return true;
        }

        bool IEntityVisitor<CommandContext, Boolean>.Visit(IFunction entity, CommandContext state)
        {
            state.Append(Transform.Function.Create(state.BasePathWithBinding, entity, Property.All));
            return true;
        }
    }
}
