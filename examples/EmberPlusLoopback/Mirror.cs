/*
 * Mirror gives blocking access, from any thread, to the tree a consumer driver mirrors. Read wraps
 * a callback in a DeviceModelRequest, applies it to the driver and waits up to five seconds for
 * the callback to finish. Browse and Print are built on Read, while Nodes, Find and PropertiesOf
 * are plain tree walks for use inside such a callback. Browse repeats directory requests until no
 * new node turns up. Print writes one indented line per entity with its properties, plus target
 * and source lines for matrices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;

namespace EmberPlusLoopback
{
    /// <summary>
    /// Reads and browses the tree a consumer driver mirrors; every access runs on the driver's
    /// dispatcher, the only thread its model may be used on.
    /// </summary>
    public static class Mirror
    {
        /// <summary>
        /// Runs <paramref name="read"/> on the driver's model and waits for its result.
        /// </summary>
        public static T Read<T>(IProtocol consumer, Func<IDeviceModel, IMessageQueue, T> read)
        {
            // The callback sets this on the driver's thread, and it is only read after Wait has
            // seen done set.
            var result = default(T);
            using (var done = new ManualResetEventSlim())
            {
                DeviceModelRequest.Create(Subscriber.Instance, SubscriptionContext.Empty, (model, queue, logger, context) =>
                {
                    try
                    {
                        // If read throws, the finally still releases the waiting caller, and
                        // result stays default(T).
                        result = read(model, queue);
                    }
                    finally
                    {
                        done.Set();
                    }
                }).ApplyAsync(consumer);

                if (!done.Wait(TimeSpan.FromSeconds(5)))
                {
                    throw new TimeoutException("The driver did not answer.");
                }
            }

            return result;
        }

        /// <summary>
        /// Asks for the directory of every node not asked before, until a round finds no new node
        /// or the time is up.
        /// </summary>
        public static void Browse(IProtocol consumer, TimeSpan timeout)
        {
            // The set lives across rounds. HashSet.Add returns false for a node already asked, so
            // Where(asked.Add) keeps only new nodes and records them in the same step.
            var asked = new HashSet<INode>();
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                // The requests are only sent here; the answers arrive later and add children to
                // the mirrored tree.
                var count = Read(consumer, (model, queue) =>
                {
                    var nodes = Nodes(model.Root).Where(asked.Add).ToArray();
                    foreach (var node in nodes)
                    {
                        node.RequestGetDirectory(queue, GetDirectoryContext.Default);
                    }

                    return nodes.Length;
                });
                // The pause gives answers to this round's requests time to arrive before the next
                // check.
                Thread.Sleep(200);
                // Browsing stops only if this round asked nothing and a fresh walk after the pause
                // still finds no unasked node. Otherwise it goes on until the timeout passes, with
                // no error.
                if (count == 0 && Read(consumer, (model, queue) => Nodes(model.Root).All(asked.Contains)))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The node and every node below it, including matrices.
        /// </summary>
        public static IEnumerable<INode> Nodes(INode node)
        {
            // The walk is pre-order: each node comes before everything below it.
            yield return node;
            foreach (var child in node.Children)
            {
                // A matrix node is entered through its matrix, and leaves such as parameters and
                // functions are skipped.
                var below = child as INode ?? (child as IMatrixNode)?.Matrix;
                if (below != null)
                {
                    foreach (var inner in Nodes(below))
                    {
                        yield return inner;
                    }
                }
            }
        }

        /// <summary>
        /// The entity at the path of numbers below the root, or null.
        /// </summary>
        public static IEntity Find(INode root, params int[] path)
        {
            // An empty path returns the root itself.
            IEntity entity = root;
            foreach (var number in path)
            {
                var node = entity as INode ?? (entity as IMatrixNode)?.Matrix;
                // When a step lands on a leaf, node is null, so entity becomes null and the search
                // ends; in the gadget tree, Find(root, 7) gives the router node.
                entity = node?.Children.FirstOrDefault(child => child.Identifier.Number == number);
                if (entity == null)
                {
                    return null;
                }
            }

            return entity;
        }

        /// <summary>
        /// The properties an entity reports, by property.
        /// </summary>
        public static Dictionary<Property, object> PropertiesOf(IEntity entity)
        {
            var bag = new PropertyBag();
            // Property.All asks for every property, and a property reported twice keeps its last
            // value.
            entity.Visit(bag, Property.All);
            return bag.Values;
        }

        public static string Print(IProtocol consumer)
        {
            // The whole walk runs inside one Read, so the tree cannot change halfway through the
            // printout.
            return Read(consumer, (model, queue) =>
            {
                var text = new StringBuilder();
                Print(model.Root, string.Empty, text);
                return text.ToString();
            });
        }

        private static void Print(IEntity entity, string indent, StringBuilder text)
        {
            // The identifier is left out because the line already shows the number and name.
            var properties = PropertiesOf(entity)
                .Where(pair => pair.Key != Property.Identifier)
                .Select(pair => string.Format("{0}={1}", pair.Key, Format(pair.Value)));
            text.AppendFormat("{0}{1} {2} {3}", indent, entity.Identifier.Number, entity.Identifier.Name, string.Join(", ", properties)).AppendLine();

            var matrix = (entity as IMatrixNode)?.Matrix;
            if (matrix != null)
            {
                foreach (var target in matrix.Targets)
                {
                    // Each target line lists the indexes of the sources routed to it, for example
                    // "target 0 'Out 1' <- 2".
                    text.AppendFormat("{0}  target {1} '{2}' <- {3}", indent, target.Index, target.IsLabelKnown ? target.Label.Value : string.Empty, string.Join(" ", target.Sources)).AppendLine();
                }

                foreach (var source in matrix.Sources)
                {
                    text.AppendFormat("{0}  source {1} '{2}'", indent, source.Index, source.IsLabelKnown ? source.Label.Value : string.Empty).AppendLine();
                }
            }

            var node = entity as INode;
            if (node != null)
            {
                foreach (var child in node.Children)
                {
                    Print(child, indent + "  ", text);
                }
            }
        }

        private static string Format(object value)
        {
            var bytes = value as byte[];
            if (bytes != null)
            {
                // BitConverter prints bytes as dash-separated hex pairs, such as "0A-FF".
                return BitConverter.ToString(bytes);
            }

            var enumeration = value as IEnumerable<Tuple<int, string>>;
            if (enumeration != null)
            {
                // Enumeration entries print only their names, joined by "|".
                return string.Join("|", enumeration.Select(entry => entry.Item2));
            }

            // The invariant culture makes 0.5 print with a dot on any locale.
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private sealed class PropertyBag : IEntityPropertyVisitor
        {
            /// <summary>
            /// This dictionary is returned as is, so PropertiesOf hands out the visitor's own
            /// instance.
            /// </summary>
            public readonly Dictionary<Property, object> Values = new Dictionary<Property, object>();

            public void AddProperty(Property property, string value) => Values[property] = value;

            public void AddProperty(Property property, bool value) => Values[property] = value;

            public void AddProperty(Property property, long value) => Values[property] = value;

            public void AddProperty(Property property, double value) => Values[property] = value;

            public void AddProperty(Property property, byte[] value) => Values[property] = value;

            public void AddProperty(Property property, IEnumerable<string> enumeration) => Values[property] = enumeration;

            public void AddProperty(Property property, IEnumerable<Tuple<int, string>> enumeration) => Values[property] = enumeration;
        }

        private sealed class Subscriber : ISubscriber
        {
            /// <summary>
            /// One shared instance serves every request, since the type holds no state.
            /// </summary>
            public static readonly Subscriber Instance = new Subscriber();
        }
    }
}
