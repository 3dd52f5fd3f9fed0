/*
 * Declares a string-keyed dictionary contract whose entries are MetaData pairs. MetaData holds a
 * name and a Variant, sets both in its constructor and exposes them only through read-only
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Lanrotor.Common.Types
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IMetaDataDictionary : IEnumerable<MetaData>
    {
        bool Contains(string key);

        bool TryGet(string key, out Variant value);

        int Count
        {
            get;
        }

        /// <summary>
        /// The key is the entry name; the setter can add or replace a value.
        /// </summary>
        Variant this[string p] { set; get; }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class MetaData
    {
        internal Variant value;

        internal string name;

        public MetaData(string name, Variant value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name => name;

        public Variant Value => value;
    }
}
