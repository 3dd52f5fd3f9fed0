/*
 * Exercises a GadgetModel hosted by a GadgetDriver: building parameters of each kind, set requests
 * committed in a Transaction, subscription counting, stream dirtiness and function invocation.
 * xUnit builds a new instance for each test, so every test gets its own driver, agent and empty
 * root. Parameters are created through ParameterFactory with the root's subscription manager and
 * attached with GadgetRoot.Add. Their published properties are read back through
 * Mirror.PropertiesOf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Xunit;
using Mirror = EmberPlusLoopback.Mirror;
using Function = Lanrotor.Protocol.Framework.Gadgets.Model.Function;

namespace Tests.LanrotorProtocolFramework
{
    public sealed class GadgetDeviceModelTests : IDisposable
    {
        private readonly Agent _dispatcher = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default);
        private readonly GadgetDriver _driver;
        private readonly GadgetModel _model;
        /// <summary>
        /// All requests in these tests go through this shared default queue.
        /// </summary>
        private readonly IMessageQueue _queue = MessageQueue.Default;

        public GadgetDeviceModelTests()
        {
            _driver = GadgetDriver.Create(Guid.NewGuid(), _dispatcher);
            _model = _driver.Gadget;
        }

        public void Dispose()
        {
            _driver.Dispose();
            _dispatcher.Dispose();
        }

        /// <summary>
        /// The root is owned by the model, which the driver creates.
        /// </summary>
        private GadgetRoot Root => _model.Root;

        [Fact]
        public void ParametersOfEveryKindAreBuiltAndASetRunsTheSetterAndPublishesASnapshot()
        {
            var manager = Root.Manager;
            // text is declared before it is assigned so the setter lambda can write back to the
            // same parameter. A set request therefore changes Value only because this setter does
            // so.
            Parameter<string, EntityAcceptContext, string> text = null;
            text = Root.Add(ParameterFactory.CreateString(Root, new Identifier(1, "text"), manager)
                .With("a").With((queue, value) => text.Value = value.AsString()).Finish());
            var number = Root.Add(ParameterFactory.CreateLong(Root, new Identifier(2, "number"), manager).With(5L).Finish());
            var real = Root.Add(ParameterFactory.CreateReal(Root, new Identifier(3, "real"), manager).With(0.5).Finish());
            var flag = Root.Add(ParameterFactory.CreateBool(Root, new Identifier(4, "flag"), manager).With(true).Finish());
            var octets = Root.Add(ParameterFactory.CreateByteArray(Root, new Identifier(5, "octets"), manager).With(new byte[] { 1, 2 }).Finish());
            var choice = Root.Add(ParameterFactory.CreateEnum(Root, new Identifier(6, "choice"), manager, new EnumerationProvider(new[] { "off", "on" })).With(1L).Finish());
            var stream = Root.Add(ParameterFactory.CreateLongStream(Root, new Identifier(7, "level"), manager).Finish());
            // The dynamic parameter starts with a Value property of "x". Its setter replaces that
            // property with the requested string through AddOrUpdate.
            var dynamic = Root.Add(ParameterFactory.CreateDynamic(Root, new Identifier(8, "dynamic"), manager)
                .With(PropertyDataSet.Create(Property.Value, "x"))
                .With((parameter, queue, value) => parameter.AddOrUpdate(PropertyDataSet.Create(Property.Value, value.AsString())))
                .Finish());

            Assert.Equal(5L, Mirror.PropertiesOf(number)[Property.Value]);
            Assert.Equal(0.5, Mirror.PropertiesOf(real)[Property.Value]);
            Assert.Equal(true, Mirror.PropertiesOf(flag)[Property.Value]);
            Assert.Equal(new byte[] { 1, 2 }, Mirror.PropertiesOf(octets)[Property.Value]);
            // Enumeration entries are pairs of an int and a name; only the names are compared, in
            // their declared order.
            var enumeration = (IEnumerable<Tuple<int, string>>)Mirror.PropertiesOf(choice)[Property.ValueEnumeration];
            Assert.Equal(new[] { "off", "on" }, enumeration.Select(entry => entry.Item2));
            Assert.Equal(true, Mirror.PropertiesOf(stream)[Property.IsStream]);
            Assert.Equal("dynamic", Mirror.PropertiesOf(dynamic)[Property.Identifier]);

            var published = new List<INode>();
            // MakeImmutable yields the snapshot that is kept; the Entity it holds is the published
            // root.
            _model.ModelDataChanged += (sender, e) => published.Add(((EntityChangedEventData)e.EventData.MakeImmutable()).Entity);

            // Both set requests share one Transaction, so their changes are expected to arrive as
            // a single published snapshot when it ends.
            using (new Transaction(Root))
            {
                ((IParameter)text).RequestSetValue(_queue, new Variant("b"));
                ((IParameter)dynamic).RequestSetValue(_queue, new Variant("y"));
            }

            Assert.Equal("b", text.Value);
            // Exactly one snapshot for the two requests. It is immutable, and its children hold
            // only the two changed parameters, not the other six.
            var snapshot = Assert.Single(published);
            Assert.False(snapshot.IsMutable);
            var changed = snapshot.Children.ToDictionary(child => child.Identifier.Name);
            // Names are sorted before comparison because the order of children in the snapshot is
            // not asserted.
            Assert.Equal(new[] { "dynamic", "text" }, changed.Keys.OrderBy(name => name));
            Assert.Equal("b", Mirror.PropertiesOf(changed["text"])[Property.Value]);
            Assert.Equal("y", Mirror.PropertiesOf(changed["dynamic"])[Property.Value]);
            // After the transaction ends, the live root is no longer dirty.
            Assert.False(((IEntity)Root).IsDirty);
        }

        [Fact]
        public void SubscriptionsAreCountedAndTheFirstAndLastSubscriberAreReported()
        {
            var calls = new List<string>();
            // The Subscribed callback records the first subscriber and the Unsubscribed callback
            // records the last one leaving; the asserts below show no call in between.
            var stream = Root.Add(ParameterFactory.CreateLongStream(Root, new Identifier(1, "level"), Root.Manager)
                .With(CallbackType.Subscribed, (queue, parameter) => calls.Add("subscribed"))
                .With(CallbackType.Unsubscribed, (queue, parameter) => calls.Add("unsubscribed"))
                .Finish());
            ISubscribable subscribable = stream;
            var first = new Subscriber();
            var second = new Subscriber();

            // Two subscribers give one Subscribed call; removing one of them leaves the parameter
            // subscribed with no further call.
            subscribable.RequestSubscribe(_queue, first, SubscriptionContext.Empty);
            subscribable.RequestSubscribe(_queue, second, SubscriptionContext.Empty);
            Assert.True(subscribable.IsSubscribed);
            Assert.Equal(new[] { "subscribed" }, calls);

            subscribable.RequestUnsubscribe(_queue, first, SubscriptionContext.Empty);
            Assert.True(subscribable.IsSubscribed);
            Assert.Equal(new[] { "subscribed" }, calls);

            // The model drops every subscription of a subscriber that went away.
            ((IDeviceModel)_model).RequestUnsubscribe(second, _queue);
            // Dropping the model-wide subscriptions of the remaining subscriber ends the last
            // subscription and fires Unsubscribed once.
            Assert.False(subscribable.IsSubscribed);
            Assert.Equal(new[] { "subscribed", "unsubscribed" }, calls);
        }

        [Fact]
        public void StreamValuesMarkTheParameterDirtyOnlyWhileSubscribed()
        {
            var stream = Root.Add(ParameterFactory.CreateLongStream(Root, new Identifier(1, "level"), Root.Manager).Finish());

            // Without a subscriber, the new value leaves the stream clean.
            stream.Value = 3;
            Assert.False(((IEntity)stream).IsDirty);

            ((ISubscribable)stream).RequestSubscribe(_queue, new Subscriber(), SubscriptionContext.Empty);
            stream.Value = 4;
            // Once subscribed, setting the value marks the stream dirty, and the Value bit is
            // among the dirty flags.
            Assert.True(((IEntity)stream).IsDirty);
            Assert.Equal(Property.Value, ((IEntity)stream).DirtyFlags & Property.Value);
        }

        [Fact]
        public void InvokingAFunctionReturnsItsResultOrTheFailure()
        {
            // The invocator sums every argument as Int64 and returns one result; for arguments 2
            // and 3 it returns 5.
            var add = Root.Add(new Function(Root, new Identifier(1, "add"),
                new FunctionDescriptor(
                    FunctionInvocator.CreateWithReturnValue((arguments, context) => new[] { new Variant(arguments.Sum(argument => argument.AsInt64())) }),
                    new[] { new FunctionItem("a", VariantType.Int64), new FunctionItem("b", VariantType.Int64) },
                    new[] { new FunctionItem("sum", VariantType.Int64) }),
                LogWriter.Default));
            // This invocator throws, and the failure is expected in the result cache, not at the
            // call.
            var fail = Root.Add(new Function(Root, new Identifier(2, "fail"),
                new FunctionDescriptor(FunctionInvocator.Create((arguments, context) => throw new InvalidOperationException("broken")),
                    new FunctionItem[0], new FunctionItem[0]),
                LogWriter.Default));

            ((IFunction)add).RequestInvocation(_queue, 7, new[] { new Variant(2L), new Variant(3L) }, InvocationContext.Default);
            ((IFunction)fail).RequestInvocation(_queue, 8, new Variant[0], InvocationContext.Default);

            // Each invocation leaves one result tagged with the number passed to
            // RequestInvocation: 7 here, 8 for the failing call.
            var result = Assert.Single(((IFunction)add).ResultCache.GetResults(false));
            Assert.Equal(7, result.Identifier);
            Assert.True(result.Success);
            Assert.Equal(5L, Assert.Single(result.Result).AsInt64());
            var failure = Assert.Single(((IFunction)fail).ResultCache.GetResults(false));
            Assert.False(failure.Success);
            // The exception thrown by the invocator is kept on the failed result.
            Assert.IsType<InvalidOperationException>(failure.Exception);
            // No Transaction surrounds these invocations, and the root is expected to stay dirty.
            Assert.True(((IEntity)Root).IsDirty);
        }
    }
}
