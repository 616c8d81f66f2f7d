/*
 * Maps type names met while deserializing calibration data onto types that can be loaded.
 * BindToType first tries the regex table. It then redirects names matching the second pattern to
 * the default assembly. Otherwise it resolves the name against the assembly the stream recorded.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Reflection;

using dsp = Keysight.ModularInstruments.Core.DspLib;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{

    public class CalDeserializationBinder : SerializationBinder
    {
        private readonly Dictionary<string, System.Type> mTypeMap = new Dictionary<string, System.Type>();
        private readonly System.Reflection.Assembly mDefaultAssembly;

        public CalDeserializationBinder()
            : this(System.Reflection.Assembly.GetExecutingAssembly())
        {
        }

		// @cond INTERNAL_BREAKOUT
        public CalDeserializationBinder(Assembly defaultAssembly)
        {
            mDefaultAssembly = defaultAssembly;

            // Patterns are the dictionary keys; the $ anchors make the scalar and array patterns
            // exclusive, so at most one entry matches a name.
            mTypeMap.Add(@"^Agilent\..*\.Complex$", typeof(dsp.Complex));
            mTypeMap.Add(@"^Agilent\..*\.Complex\[\]$", typeof(dsp.Complex[]));
        }
		// @endcond

        public override System.Type BindToType(string assemblyName, string typeName)
        {
            string nameOfAssembly = assemblyName;

            foreach (string key in mTypeMap.Keys)
            {
                if (Regex.IsMatch(typeName, key, RegexOptions.IgnoreCase))
                {
                    return mTypeMap[key];
                }
            }

            // This pattern is unanchored, so it matches anywhere in typeName.
            if (Regex.IsMatch(typeName, @"Agilent\.PXIeRf\..*", RegexOptions.IgnoreCase))
            {
                nameOfAssembly = this.mDefaultAssembly.FullName;
            }

            // Type.GetType returns null when the assembly-qualified name cannot be resolved.
            return System.Type.GetType(string.Format("{0}, {1}", typeName, nameOfAssembly));
        }

    }

}
