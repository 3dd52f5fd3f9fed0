/*
 * Writes an Ember+ Glow element tree as XML by walking it with a visitor that writes straight into
 * one XmlWriter. Each ToXml overload creates the writer, wraps it in an exporter and calls Accept
 * on the root element. The Visit method that runs then recurses into children, collection members
 * and template elements through Accept, passing the same exporter and state, so the XML nesting
 * follows the call nesting. Optional fields go through Try with a callback that writes them.
 * Helpers turn paths into dotted text and value types into type names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Ember.Dtd.Glow;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;

namespace EmberPlusView.Model.Serialization
{
    /// <summary>
    /// Each Visit is an explicit interface member, so it is reached only through the visitor
    /// interface, in practice by Accept. The private constructor makes the two static ToXml methods
    /// the only way to get an instance.
    /// </summary>
    internal sealed class GlowXmlExporter : Ember.Dtd.Glow.IElementVisitor<Unit, Unit>
    {
        /// <summary>
        /// Every helper and Visit method writes through this one writer. The exporter never
        /// disposes it; the using block in ToXml owns its lifetime.
        /// </summary>
        private readonly XmlWriter _writer;

        /// <summary>
        /// Writes an already built Glow element into a caller's TextWriter as indented text.
        /// </summary>
        public static void ToXml(Element element, TextWriter output)
        {
            // Uses two-space indentation and writes no XML declaration. CloseOutput is false, so
            // disposing the XmlWriter flushes it but leaves the caller's TextWriter open.
            var xmlSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                CloseOutput = false,
                OmitXmlDeclaration = true
            };

            // Disposing the writer at the end of this block closes any elements still open and
            // flushes buffered output.
            using (var xml = XmlWriter.Create(output, xmlSettings))
            {
                // Unit.Ignore is only the visitor's state value. No Visit method reads it; each
                // one hands it on unchanged to child Accept calls.
                element.Accept(
                    new GlowXmlExporter(xml),
                    Unit.Ignore);
            }
        }

        /// <summary>
        /// Takes a model ElementBase and converts it with GlowBuilder.CreateGlow before visiting.
        /// The writer uses default settings, so unlike the TextWriter overload this one does not
        /// ask for indentation or omit the XML declaration.
        /// </summary>
        public static void ToXml(
            ElementBase element,
            Stream stream)
        {
            using (var xml = XmlWriter.Create(stream))
            {
                // Writes a line break before the root element.
                xml.WriteWhitespace(Environment.NewLine);
                
                GlowBuilder
                    .CreateGlow(element)
                    .Accept(
                        new GlowXmlExporter(xml),
                        Unit.Ignore);
            }
        }

        private GlowXmlExporter(XmlWriter writer)
        {
            _writer = writer;
        }

        /// <summary>
        /// Wraps write in a start tag and an end tag, so the nesting of callbacks becomes the
        /// nesting of XML elements. Any attributes must be written at the start of the callback,
        /// before child elements or text, because XmlWriter rejects attributes once element content
        /// has begun. If write throws, the end tag is skipped and the exception leaves the walk.
        /// </summary>
        private void WriteElement(string name, Action write)
        {
            _writer.WriteStartElement(name);
            write();
            _writer.WriteEndElement();
        }

        private void WriteAttributeString(string name, string value)
        {
            _writer.WriteAttributeString(name, value);
        }

        private void WriteElementString(string name, string value)
        {
            _writer.WriteElementString(name, value);
        }

        /// <summary>
        /// XmlWriter escapes the text, so values containing &lt; or &amp; still produce well-formed
        /// XML.
        /// </summary>
        private void WriteString(string value)
        {
            _writer.WriteString(value);
        }

        /// <summary>
        /// Used for both a function's argument list and its result list, writing one
        /// TupleItemDescription per entry. Each child is written only when Try runs its callback,
        /// so an entry with neither field set gives an empty element.
        /// </summary>
        private void Write(IEnumerable<TupleItemDescription> descriptions)
        {
            foreach (var description in descriptions)
            {
                WriteElement(
                    "TupleItemDescription",
                    () => {
                        // The Type text is whatever ParameterTypeToString returns for this value.
                        // That is null for any type outside its five mapped cases.
                        description.Type.Try(v => WriteElementString("Type", ParameterTypeToString(v.Value)));
                        description.Name.Try(v => WriteElementString("Name", v));
                    });
            }
        }

        /// <summary>
        /// Writes a typed value as an element called name, with a Type attribute and the text from
        /// value.ToString(). For example, an Integer value passed with name "Value" becomes Value
        /// with Type INTEGER. When the type has no mapped name, the whole element is left out
        /// rather than written without a type.
        /// </summary>
        private void Write(string name, Value value)
        {
            var stringType = ParameterTypeToString(value.Type);

            if (stringType != null)
            {
                WriteElement(
                    name,
                    () => {
                        // Type is set before the text because XmlWriter accepts attributes only
                        // before content.
                        WriteAttributeString("Type", stringType);
                        WriteString(value.ToString());
                    });
            }
        }

        /// <summary>
        /// Joins numbers with dots: {1, 3, 2} becomes "1.3.2" and an empty array becomes an empty
        /// string. This produces the text for every Path attribute, for label and location base
        /// paths, and for connection Sources.
        /// </summary>
        private static string IntegerArrayToString(int[] array)
        {
            return string.Join(".", array);
        }

        /// <summary>
        /// Maps the five data-carrying value types to fixed names, writing String as UTF8 and
        /// Octets as OCTET STRING. Any other ParameterType falls to default and returns null, which
        /// makes Write(name, Value) drop the element.
        /// </summary>
        private static string ParameterTypeToString(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Integer:
                    return "INTEGER";
                case ParameterType.Real:
                    return "REAL";
                case ParameterType.String:
                    return "UTF8";
                case ParameterType.Boolean:
                    return "BOOLEAN";
                case ParameterType.Octets:
                    return "OCTET STRING";
                default:
                    return null;
            }
        }

        /// <summary>
        /// An ElementCollection becomes the Root element. Each contained element is written by the
        /// Visit method for its own type, directly under Root.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(ElementCollection entity, Unit state)
        {
            WriteElement(
                "Root",
                () => {
                    // Type is written first, before any child element, as XmlWriter requires.
                    WriteAttributeString("Type", "ElementCollection");
                    entity.Elements.Try(
                        elements =>
                        {
                            foreach (var e in entity.Elements)
                            {
                                e.Accept(this, state);
                            }
                        });
                });

            return Unit.Ignore;
        }

        /// <summary>
        /// An InvocationResult is also written as Root. Only its Type attribute tells it apart from
        /// other root kinds.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(Ember.Dtd.Glow.InvocationResult invocation, Unit state)
        {
            WriteElement(
                "Root",
                () => {
                    WriteAttributeString("Type", "InvocationResult");

                    // Identifier is an attribute, so it must come before the Success and Result
                    // child elements. Moving it after them would make XmlWriter throw.
                    invocation.Identifier.Try(v => WriteAttributeString("Identifier", XmlConvert.ToString(v.Value)));
                    // XmlConvert writes lowercase true or false, not the True or False that
                    // bool.ToString gives.
                    invocation.Success.Try(v => WriteElementString("Success", XmlConvert.ToString(v.Value)));
                    invocation.Result.Try(
                        result =>
                        {
                            WriteElement(
                                "Result",
                                () => {
                                    // Each value goes through Write, which leaves out values whose
                                    // type has no mapped name. So Result may list fewer Value
                                    // elements than the result holds.
                                    foreach (var v in result)
                                    {
                                        Write("Value", v);
                                    }
                                });
                        });

                });

            return Unit.Ignore;
        }
        
        /// <summary>
        /// A StreamCollection becomes Root with one StreamEntry element per entry.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(StreamCollection collection, Unit state)
        {
            WriteElement(
                "Root",
                () => {
                    WriteAttributeString("Type", "StreamCollection");
                    collection.Entries.Try(
                        entries =>
                        {
                            foreach (var entry in entries)
                            {
                                WriteElement(
                                    "StreamEntry",
                                    () => {
                                        // The Identifier attribute is written before the Value
                                        // child for the same ordering rule.
                                        entry.Identifier.Try(v => WriteAttributeString("Identifier", XmlConvert.ToString(v.Value)));
                                        Write("Value", entry.Value);
                                    });
                            }
                        });
                });

            return Unit.Ignore;
        }

        /// <summary>
        /// Writes a node as Node with a dotted Path attribute, then Contents for its own fields,
        /// then Children for nested elements.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(Ember.Dtd.Glow.Node node, Unit state)
        {
            WriteElement(
                "Node",
                () => {
                    // Path is the element's only attribute, so it is written before Contents
                    // opens.
                    WriteAttributeString("Path", IntegerArrayToString(node.Path));
                    WriteElement(
                        "Contents",
                        () => {
                            node.Identifier.Try(v => WriteElementString("Identifier", v));
                            node.Description.Try(v => WriteElementString("Description", v));
                            // Booleans go through XmlConvert and come out as lowercase true or
                            // false.
                            node.IsRoot.Try(v => WriteElementString("IsRoot", XmlConvert.ToString(v.Value)));
                            node.IsOnline.Try(v => WriteElementString("IsOnline", XmlConvert.ToString(v.Value)));
                        });
                    // Children appears only when Try runs the callback. Each child's Accept picks
                    // the matching Visit, so the depth of the XML follows the depth of the tree.
                    node.Children.Try(
                        children =>
                        {
                            WriteElement(
                                "Children",
                                () => {
                                    foreach (var child in children)
                                    {
                                        child.Accept(this, state);
                                    }
                                });
                        });
                });

            return Unit.Ignore;
        }

        /// <summary>
        /// A parameter uses the same layout as a node, with its value, limits and metadata under
        /// Contents.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(Ember.Dtd.Glow.Parameter parameter, Unit state)
        {
            WriteElement(
                "Parameter",
                () => {
                    WriteAttributeString("Path", IntegerArrayToString(parameter.Path));
                    WriteElement(
                        "Contents",
                        () => {
                            parameter.Identifier.Try(v => WriteElementString("Identifier", v));
                            parameter.Description.Try(v => WriteElementString("Description", v));
                            // Value, Minimum, Maximum and Default go through Write, so each
                            // carries its own Type attribute. Any of them whose type has no mapped
                            // name is left out.
                            parameter.Value.Try(v => Write("Value", v));
                            parameter.Minimum.Try(v => Write("Minimum", v));
                            parameter.Maximum.Try(v => Write("Maximum", v));
                            parameter.Default.Try(v => Write("Default", v));
                            parameter.Factor.Try(v => WriteElementString("Factor", XmlConvert.ToString(v.Value)));
                            parameter.Format.Try(v => WriteElementString("Format", v));
                            // Access and Type are written as numeric codes through the int cast,
                            // not as names. This Type is the parameter's declared type, separate
                            // from the Type attributes that Write puts on each value.
                            parameter.Access.Try(v => WriteElementString("Access", XmlConvert.ToString((int)v.Value)));
                            parameter.Type.Try(v => WriteElementString("Type", XmlConvert.ToString((int)v.Value)));
                            parameter.IsOnline.Try(v => WriteElementString("IsOnline", XmlConvert.ToString(v.Value)));
                            parameter.StreamIdentifier.Try(v => WriteElementString("StreamIdentifier", XmlConvert.ToString(v.Value)));
                            // Enumeration and StreamDescriptor are checked against null instead of
                            // going through Try.
                            if (parameter.Enumeration != null)
                            {
                                // Each pair becomes "First Second", with an empty Second when it
                                // has no value, and pairs are joined by a newline and two tabs.
                                // For example, pairs A/1 and B/no value give "A 1\n\t\tB ".
                                var items = string.Join(
                                    "\n\t\t",
                                    parameter.Enumeration
                                        .Select(pair => string.Format(
                                            "{0} {1}",
                                            pair.First,
                                            pair.Second.HasValue ? pair.Second.ToString() : "")));

                                // The list is wrapped in Environment.NewLine and two tabs on each
                                // side, so it appears indented inside the element text. The
                                // hand-written tabs are needed because the writer's indentation
                                // does not apply inside text content. With the example above, the
                                // text is NewLine, two tabs, "A 1", newline, two tabs, "B ",
                                // NewLine, two tabs.
                                WriteElementString("Enumeration", string.Format("{0}\t\t{1}{2}\t\t", Environment.NewLine, items, Environment.NewLine));
                            }
                            if (parameter.StreamDescriptor != null)
                            {
                                WriteElement(
                                    "StreamDescriptor",
                                    () => {
                                        // Format is written as its integer code and Offset as a
                                        // plain number, both as child elements.
                                        WriteElementString("Format", XmlConvert.ToString((int)parameter.StreamDescriptor.Format.Value));
                                        WriteElementString("Offset", XmlConvert.ToString(parameter.StreamDescriptor.Offset.Value));
                                    });
                            }
                        });
                });

            return Unit.Ignore;
        }

        /// <summary>
        /// A function uses the node layout. Its Arguments and Result lists go under Contents, and
        /// each one writes TupleItemDescription entries through Write(IEnumerable).
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(Ember.Dtd.Glow.Function function, Unit state)
        {
            WriteElement(
                "Function",
                () => {
                    WriteAttributeString("Path", IntegerArrayToString(function.Path));
                    WriteElement(
                        "Contents",
                        () => {
                            function.Identifier.Try(v => WriteElementString("Identifier", v));
                            function.Description.Try(v => WriteElementString("Description", v));
                            function.Arguments.Try(
                                arguments =>
                                {
                                    WriteElement(
                                        "Arguments",
                                        () => Write(arguments));
                                });
                            function.Result.Try(
                                result =>
                                {
                                    WriteElement(
                                        "Result",
                                        () => Write(result));
                                });
                        });
                    // Nested children are visited recursively, the same way as for Node.
                    function.Children.Try(
                        children =>
                        {
                            WriteElement(
                                "Children",
                                () => {
                                    foreach (var child in children)
                                    {
                                        child.Accept(this, state);
                                    }
                                });
                        });
                });

            return Unit.Ignore;
        }

        /// <summary>
        /// A matrix writes Contents, then Children, Targets, Sources and Connections as sibling
        /// elements in that fixed order. Each of them appears only when Try runs its callback.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(Ember.Dtd.Glow.Matrix matrix, Unit state)
        {
            WriteElement(
                "Matrix",
                () => {
                    WriteAttributeString("Path", IntegerArrayToString(matrix.Path));                            
                    WriteElement(
                        "Contents",
                        () => {
                            matrix.Identifier.Try(v => WriteElementString("Identifier", v));
                            matrix.Description.Try(v => WriteElementString("Description", v));
                            // AddressingMode is written as its integer code.
                            matrix.AddressingMode.Try(v => WriteElementString("AddressingMode", XmlConvert.ToString((int)v.Value)));
                            matrix.TargetCount.Try(v => WriteElementString("TargetCount", XmlConvert.ToString(v.Value)));
                            matrix.SourceCount.Try(v => WriteElementString("SourceCount", XmlConvert.ToString(v.Value)));
                            matrix.MaximumTotalConnects.Try(v => WriteElementString("MaximumTotalConnects", XmlConvert.ToString(v.Value)));
                            matrix.MaximumConnectsPerTarget.Try(v => WriteElementString("MaximumConnectsPerTarget", XmlConvert.ToString(v.Value)));
                            // ParametersLocation is checked with HasValue. It holds either a base
                            // path or an inline number, and its Kind picks which one is written.
                            if (matrix.ParametersLocation.HasValue)
                            {
                                var location = matrix.ParametersLocation.Value;
                                WriteElement(
                                    "ParametersLocation",
                                    () => {
                                        // The BasePath kind writes the path as dotted text tagged
                                        // RELATIVE-OID, so {1, 4} becomes "1.4". Any other kind
                                        // writes the Inline number tagged INTEGER. LocationKind is
                                        // written before the text, as XmlWriter requires.
                                        if (location.Kind == ParametersLocationKind.BasePath)
                                        {
                                            WriteAttributeString("LocationKind", "RELATIVE-OID");
                                            WriteString(IntegerArrayToString(location.BasePath));
                                        }
                                        else
                                        {
                                            WriteAttributeString("LocationKind", "INTEGER");
                                            WriteString(XmlConvert.ToString(location.Inline.Value));
                                        }
                                    });
                            }
                            matrix.Labels.Try(
                                labels =>
                                {
                                    WriteElement(
                                        "Labels",
                                        () => {
                                            // Each label becomes an empty Label element carrying
                                            // only two attributes: its dotted BasePath and its
                                            // Description.
                                            foreach (var label in labels)
                                            {
                                                WriteElement(
                                                    "Label",
                                                    () => {
                                                        WriteAttributeString("BasePath", IntegerArrayToString(label.BasePath));
                                                        WriteAttributeString("Description", label.Description);
                                                    });
                                            }
                                        });
                                });
                        });
                    matrix.Children.Try(
                        children =>
                        {
                            WriteElement(
                                "Children",
                                () => {
                                    foreach (var child in children)
                                    {
                                        child.Accept(this, state);
                                    }
                                });
                        });
                    // Targets and Sources list only numbers, each as a Number attribute on an
                    // otherwise empty element.
                    matrix.Targets.Try(
                        targets =>
                        {
                            WriteElement(
                                "Targets",
                                () => {
                                    foreach (var target in targets)
                                    {
                                        WriteElement(
                                            "Target",
                                            () => {
                                                WriteAttributeString("Number", XmlConvert.ToString(target.Number.Value));
                                            });
                                    }
                                });
                        });
                    matrix.Sources.Try(
                        sources =>
                        {
                            WriteElement(
                                "Sources",
                                () => {
                                    foreach (var source in sources)
                                    {
                                        WriteElement(
                                            "Source",
                                            () => {
                                                WriteAttributeString("Number", XmlConvert.ToString(source.Number.Value));
                                            });
                                    }
                                });
                        });
                    matrix.Connections.Try(
                        connections =>
                        {
                            WriteElement(
                                "Connections",
                                () => {
                                    // Each Connection keeps Target as an attribute and writes its
                                    // optional fields as child elements. Sources is the list of
                                    // source numbers in dotted form, so sources 3 and 7 give
                                    // "3.7". Operation and Disposition are written as integer
                                    // codes.
                                    foreach (var connection in connections)
                                    {
                                        WriteElement(
                                            "Connection",
                                            () => {
                                                WriteAttributeString("Target", XmlConvert.ToString(connection.Target.Value));
                                                connection.Sources.Try(v => WriteElementString("Sources", IntegerArrayToString(v)));
                                                connection.Operation.Try(v => WriteElementString("Operation", XmlConvert.ToString((int)v.Value)));
                                                connection.Disposition.Try(v => WriteElementString("Disposition", XmlConvert.ToString((int)v.Value)));
                                            });
                                    }
                                });
                        });
                });

            return Unit.Ignore;
        }

        /// <summary>
        /// A template writes Path and, when present, Description as attributes. It then wraps its
        /// element in an Element child and recurses into it, so a template can hold any element
        /// type this visitor handles.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(Ember.Dtd.Glow.Template template, Unit state)
        {
            WriteElement(
                "Template",
                () => {
                    WriteAttributeString("Path", IntegerArrayToString(template.Path));
                    template.Description.Try(v => WriteAttributeString("Description", template.Description));
                    // The inner element is checked against null rather than going through Try.
                    // With no element, Template carries only its attributes.
                    if (template.Element != null)
                    {
                        WriteElement(
                            "Element",
                            () => template.Element.Accept(this, state));
                    }
                });

            return Unit.Ignore;
        }

        /// <summary>
        /// A command has no path. It writes its mask as an integer code under the name DirFieldMask
        /// and, when present, an Invocation with its identifier and argument values.
        /// </summary>
        Unit Ember.Dtd.Glow.IElementVisitor<Unit, Unit>.Visit(Command command, Unit state)
        {
            WriteElement(
                "Command",
                () => {
                    command.Mask.Try(v => WriteElementString("DirFieldMask", XmlConvert.ToString((int)v.Value)));
                    if (command.Invocation != null)
                    {
                        var invocation = command.Invocation;
                        WriteElement(
                            "Invocation",
                            () => {
                                invocation.Identifier.Try(v => WriteElementString("Identifier", XmlConvert.ToString(v.Value)));
                                invocation.Arguments.Try(
                                    arguments =>
                                    {
                                        WriteElement(
                                            "Arguments",
                                            () => {
                                                // Arguments go through Write, so each carries its
                                                // type, and any argument whose type has no mapped
                                                // name is left out.
                                                foreach (var a in arguments)
                                                {
                                                    Write("Value", a);
                                                }
                                            });
                                    });
                            });
                    }
                });

            return Unit.Ignore;
        }
    }
}
