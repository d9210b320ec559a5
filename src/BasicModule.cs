/*
 * Holds the settings of one memory module as a dictionary of named values, and the typed
 * properties read and write that dictionary. Reads return a default when a key is absent, and
 * writes remove the key when given that default, so the dictionary only holds settings that differ
 * from their defaults. The dictionary constructor keeps only the four known keys and turns numeric
 * values that arrive as strings into numbers, so the typed getters can cast them directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltarex.VsIde.AvrStudio.Services.TargetService
{
    public class BasicModule : IModule
    {
        private const string pathPropName = "File";
        private const string memoryTypePropName = "MemoryType";
        private const string debugOnlyPropName = "EraseRule";
        private const string addressSpaceOffset = "AddressSpaceOffset";

        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly List<string> propNames = new List<string>() { pathPropName, memoryTypePropName, debugOnlyPropName, addressSpaceOffset };

        public BasicModule(string path, string memoryType)
        {
            Path = path;
            MemoryType = memoryType;
        }

        public BasicModule(Dictionary<string, object> props)
        {
            // A null input gives an empty dictionary, and keys outside propNames are dropped, so
            // the module never stores unknown entries.
            properties = props?.Where(pair => propNames.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value) ?? new Dictionary<string, object>();
            // Int32.Parse throws FormatException on non-numeric text, so a malformed EraseRule
            // string makes construction fail.
            ParseIfString(properties, debugOnlyPropName, s => Int32.Parse(s));
            ParseIfString(properties, addressSpaceOffset, s => UInt64.Parse(s));
        }

        public virtual string Path
        {
            get { return (string)properties.GetValueOrDefault(pathPropName, string.Empty); }
            set
            {
                PropertyUpdater(properties, pathPropName, value, string.Empty);
            }
        }

        public virtual String MemoryType
        {
            get { return (string)properties.GetValueOrDefault(memoryTypePropName, string.Empty); }
            set
            {
                PropertyUpdater(properties, memoryTypePropName, value, string.Empty);
            }
        }

        public virtual bool OnlyDebugSymbols
        {
            // True is stored as the int 2 and false removes the key. For example, EraseRule 2
            // reads as true, while 1 or an absent key reads as false.
            get { return (int)properties.GetValueOrDefault(debugOnlyPropName, 0) == 2; }
            set
            {
                PropertyUpdater(properties, debugOnlyPropName, value ? 2 : 0, 0);
            }
        }

        /// <summary>
        ///  Tell where in the memory this section should be written 
        /// </summary>
        public virtual UInt64 WriteOffset
        {
            // The stored value must be a boxed UInt64, which the string parsing in the constructor
            // and the setter both produce.
            get { return (UInt64)properties.GetValueOrDefault(addressSpaceOffset, 0UL); }
            set
            {
                PropertyUpdater(properties, addressSpaceOffset, value, 0UL);
            }
        }

        public Dictionary<string, object> ToPropertyDict()
        {
            // Returns the live dictionary rather than a copy, so the caller's changes also change
            // this module.
            return properties;
        }


        public static void ParseIfString(Dictionary<string, object> props, string key, Func<string, object> parser)
        {
            // Only string values are replaced, and a null dictionary or a missing key leaves
            // things unchanged.
            if (props?.GetValueOrDefault(key, null) is string)
                props[key] = parser(props[key] as string);
        }

        static void PropertyUpdater<T1>(Dictionary<string, object> props, string key, T1 value, T1 disabledValue)
        {
            // Setting Path to the empty string or WriteOffset to 0 deletes the key instead of
            // storing the default.
            if (!value.Equals(disabledValue))
                props[key] = value;
            else if (props.ContainsKey(key))
                props.Remove(key);
        }
    }
}
