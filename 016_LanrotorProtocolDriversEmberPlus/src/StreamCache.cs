/*
 * Assigns small integer stream numbers to Ember object identifiers and tells whether a parameter
 * is flagged as a stream. Register hands out a number only the first time it sees an identifier,
 * and later calls return the same number. IsKnownStream only looks up and never assigns. Discard
 * empties the map but leaves the counter as it is, so numbers handed out after a discard keep
 * rising from where they stopped. IsStreamParameter has the parameter report its IsStream property
 * to a private visitor struct.
 */
using System;
using System.Collections.Generic;
using Ember.Dtd.Glow;

namespace Lanrotor.Protocol.Drivers.EmberPlus
{
    internal sealed class StreamCache
    {
        private readonly Dictionary<ObjectIdentifier, int> _streams = new Dictionary<ObjectIdentifier, int>();

        /// <summary>
        /// The next number to hand out. It starts at 1 and only ever increases.
        /// </summary>
        private int _currentStreamIdentifier = 1;

        public bool IsKnownStream(IParameter parameter, out int stream)
        {
            return IsKnownStream(new ObjectIdentifier(parameter), out stream);
        }

        public bool IsKnownStream(ObjectIdentifier oid, out int stream)
        {
            return _streams.TryGetValue(oid, out stream);
        }

        public bool IsStreamParameter(IParameter parameter)
        {
            return IsStream.Invoke(parameter);
        }

        public void Register(ObjectIdentifier oid, out int stream)
        {
            if (!_streams.TryGetValue(oid, out stream))
            {
                // Worked example: registering A gives 1 and registering B gives 2. Registering A
                // again takes the TryGetValue branch and returns 1 without touching the counter.
                _streams[oid] = stream = _currentStreamIdentifier++;
            }
        }

        public void Discard()
        {
            _streams.Clear();
        }

        private struct IsStream : IEntityPropertyVisitor
        {
            /// <summary>
            /// The visitor is a struct, so passing it as the interface boxes a copy. The writes
            /// land in that boxed copy, and the result must be read by unboxing it, not from the
            /// local, which stays false.
            /// </summary>
            public static bool Invoke(IParameter parameter)
            {
                var visitor = new IsStream();
                IEntityPropertyVisitor boxed = visitor;
                parameter.Visit(boxed, Property.IsStream);
                return ((IsStream)boxed).Result;
            }

            public bool Result => _stream;

            void IEntityPropertyVisitor.AddProperty(Property property, long value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, byte[] value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, IEnumerable<Tuple<int, string>> enumeration)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, IEnumerable<string> enumeration)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, double value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, bool value)
            {
                // If the parameter never reports a bool IsStream property, _stream keeps its
                // default of false.
                if (property == Property.IsStream)
                {
                    _stream = value;
                }
            }

            void IEntityPropertyVisitor.AddProperty(Property property, string value)
            {
            }

            private bool _stream;
        }
    }
}
