using System;
using System.Linq;
using System.Reflection; 

namespace drvletcore.Properties
{
// ------------------------------------------
//   This is used to inject the build year.
//   This is called from the solution preBuildCmd via the injectAssemblyInfo tool.
//   Do not modify within the preserveAssemblyInfo macro.
// ------------------------------------------

    // preserveAssemblyInfo
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyMyYearBuild : System.Attribute
    {
        /// <summary>
        /// The value is stored exactly as passed in, with no parsing or checking.
        /// </summary>
        public AssemblyMyYearBuild(string value)
        {
            Value = value;
        }
        /// <summary>
        /// With no argument, Value is an empty string.
        /// </summary>
        public AssemblyMyYearBuild(): this("") {}

        /// <summary>
        /// The private setter fixes the value once the attribute is constructed.
        /// </summary>
        public string Value { get; private set; }
    }
}
