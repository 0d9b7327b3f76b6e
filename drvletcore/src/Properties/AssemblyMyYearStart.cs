using System;
using System.Linq;
using System.Reflection; 


// ------------------------------------------
//   This is used to inject the year that this project was started.
//   This is called from the solution preBuildCmd via the injectAssemblyInfo tool.
//   Do not modify within the preserveAssemblyInfo macro.
// ------------------------------------------

namespace drvletcore.Properties
{
    // preserveAssemblyInfo
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyMyYearStart : System.Attribute
    {
        /// <summary>
        /// The year text is kept exactly as passed in, with no parsing.
        /// </summary>
        public AssemblyMyYearStart(string value)
        {
            Value = value;
        }    
        /// <summary>
        /// With no argument, Value is an empty string.
        /// </summary>
        public AssemblyMyYearStart(): this("") {}

        /// <summary>
        /// The private setter fixes the value once the attribute is constructed.
        /// </summary>
        public string Value { get; private set; }
    }
}
