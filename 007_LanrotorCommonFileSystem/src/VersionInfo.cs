using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Provides immutable version information of a file.
    /// </summary>
    [DataContract, SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods.")]
    public sealed class VersionInfo
    {
        /// <summary>
        /// The string form is built on first use and then cached. This relies on the version fields
        /// never changing after a factory returns, since their setters are private.
        /// </summary>
        private readonly Lazy<string> _valueAsString;

        /// <summary>
        /// Gets the name of the company that produced the file.
        /// </summary>
        /// <value>
        /// The name of the company that produced the file.
        /// </value>
        [DataMember]
        public string Company { [DebuggerStepThrough]get; private set; }

        /// <summary>
        /// Gets the file description.
        /// </summary>
        /// <value>
        /// The file description.
        /// </value>
        [DataMember]
        public string Description { [DebuggerStepThrough]get; private set; }

        /// <summary>
        /// Gets the name under which the file was created.
        /// </summary>
        /// <value>
        /// The name under which the file was created.
        /// </value>
        [DataMember]
        public string Filename { [DebuggerStepThrough]get; private set; }

        /// <summary>
        /// Gets the file's major version number.
        /// </summary>
        /// <value>
        /// The file's major version number.
        /// </value>
        [DataMember]
        public int Major { [DebuggerStepThrough]get; private set; }

        /// <summary>
        /// Gets the file's minor version number.
        /// </summary>
        /// <value>
        /// The file's minor version number.
        /// </value>
        [DataMember]
        public int Minor { [DebuggerStepThrough]get; private set; }

        /// <summary>
        /// Gets the file's private section of the version number.
        /// </summary>
        /// <value>
        /// The file's private section of the version number.
        /// </value>
        [DataMember]
        public int Private { [DebuggerStepThrough]get; private set; }

        /// <summary>
        /// Gets the build number of the file.
        /// </summary>
        /// <value>
        /// The build number of the file.
        /// </value>
        [DataMember]
        public int Build { [DebuggerStepThrough]get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="VersionInfo"/> class.
        /// </summary>
        /// <param name="filename">The filename. Cannot be empty or <c>null</c>.</param>
        /// <param name="versionAsString">The version as string. Cannot be empty or <c>null</c>.</param>
        /// <param name="company">The company if any.</param>
        /// <param name="description">The description if any.</param>
        /// <returns>The newly created instance, asigned to the specified properties.</returns>
        public static VersionInfo Create(string filename, string versionAsString, string company = "", string description = "")
        {
            Contract.ArgumentNotNull(filename, "filename");
            Contract.ArgumentNotNull(versionAsString, "versionAsString");
            Contract.ArgumentNotNull(company, "company");
            Contract.ArgumentNotNull(description, "description");

            Contract.Argument(filename.IsVisible(), "filename", "filename must not be empty.");
            Contract.Argument(versionAsString.IsVisible(), "versionAsString", "versionAsString must not be empty.");

            var retVal = new VersionInfo
                        {
                            Company = company,
                            Description = description,
                            Filename = filename
                        };
            AssignVersionFromString(versionAsString, retVal);
            return retVal;
        }

        /// <summary>
        /// Returns an instance of <see cref="VersionInfo"/> created from the specified assembly.
        /// </summary>
        /// <param name="assembly">
        /// The assembly to derive the instance from. Information used from the specified instance is
        /// any <see cref="AssemblyTitleAttribute"/>, <see cref="AssemblyDescriptionAttribute"/>,
        /// <see cref="AssemblyCompanyAttribute"/>, <see cref="AssemblyFileVersionAttribute"/>, and
        /// <see cref="AssemblyVersionAttribute"/> instances as well as the <see cref="AssemblyName.Version"/>
        /// instance.
        /// </param>
        /// <returns>An instance of <see cref="VersionInfo"/> created from the specified assembly.</returns>
        public static VersionInfo FromAssembly([NotNull] Assembly assembly)
        {
            Contract.ArgumentNotNull(assembly, "assembly");
            // All assembly-level attributes are scanned once. Attributes of unrecognised types are
            // ignored.
            var attrs = Attribute.GetCustomAttributes(assembly);
            // The file version is kept aside and is only used when no other version source is
            // found.
            AssemblyFileVersionAttribute version = null; // Might not use it.
            var versionFound = false;
            var assemblyName = assembly.GetName();
            var retVal = new VersionInfo
            {
                Company = string.Empty,
                Description = string.Empty,
                Filename = string.Empty,
            };

            // The AssemblyName version is taken first. An AssemblyVersionAttribute found in the
            // loop overwrites whichever parts its string supplies.
            if(assemblyName != null && assemblyName.Version != null)
            {
                versionFound = true;
                retVal.Major = assemblyName.Version.Major;
                retVal.Minor = assemblyName.Version.Minor;
                retVal.Build = assemblyName.Version.Build;
                retVal.Private = assemblyName.Version.Revision;
            }

            foreach(var attr in attrs)
            {
                if(attr is AssemblyTitleAttribute)
                {
                    retVal.Filename = ((AssemblyTitleAttribute)attr).Title;
                }
                else if(attr is AssemblyCompanyAttribute)
                {
                    retVal.Company = ((AssemblyCompanyAttribute)attr).Company;
                }
                else if(attr is AssemblyFileVersionAttribute)
                {
                    version = (AssemblyFileVersionAttribute)attr;
                }
                else if(attr is AssemblyVersionAttribute)
                {
                    // Marks the version as found, so the file version can no longer override it.
                    versionFound = true;
                    AssignVersionFromString(((AssemblyVersionAttribute)attr).Version, retVal);
                }
                else if(attr is AssemblyDescriptionAttribute)
                {
                    retVal.Description = ((AssemblyDescriptionAttribute)attr).Description;
                }
            }

            // Fallback order: AssemblyName.Version, then AssemblyVersionAttribute, then
            // AssemblyFileVersionAttribute.
            if(!versionFound && version != null)
            {
                AssignVersionFromString(version.Version, retVal);
            }

            // Without an AssemblyTitleAttribute, or with an empty title, the simple assembly name
            // is used instead.
            if(retVal.Filename.IsNullOrEmpty())
            {
                retVal.Filename = assembly.GetName().Name;
            }

            // The check ignores case under the current culture. For example, "Foo" becomes
            // "Foo.dll", while "Foo.DLL" is left unchanged.
            if(!retVal.Filename.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase))
            { // Assemblies are a special case...
                retVal.Filename += ".dll";
            }

            return retVal;
        }

        /// <summary>
        /// Creates a new instance of <see cref="VersionInfo"/> from the specified <see cref="FileVersionInfo"/> instance.
        /// </summary>
        /// <param name="other">The other instance. Cannot be <c>null</c>.</param>
        /// <returns>The newly created <see cref="VersionInfo"/> instance.</returns>
        public static VersionInfo FromFileVersionInfo([NotNull] FileVersionInfo other)
        {
            Contract.ArgumentNotNull(other, "other");

            // Values are copied as FileVersionInfo reports them. Unlike Create, there is no check
            // for null or empty strings.
            return new VersionInfo
                   {
                       Build = other.FileBuildPart,
                       Company = other.CompanyName,
                       Description = other.FileDescription,
                       Filename = other.FileName,
                       Major = other.FileMajorPart,
                       Minor = other.FileMinorPart,
                       Private = other.FilePrivatePart
                   };
        }

        private static void AssignVersionFromString(string versionAsString, VersionInfo version)
        {
            var versionInts = versionAsString
                .Split(new[] { '.' })
                .Select(token => StringConverter.ToInt(token, 0, NumberStyles.Any))
                .ToArray();

            // Only as many parts as the string provides are assigned. "1.2" sets Major and Minor
            // and leaves Build and Private at their previous values. Tokens after the fourth are
            // ignored.
            if(versionInts.Length > 0)
            {
                version.Major = versionInts[0];
            }

            if(versionInts.Length > 1)
            {
                version.Minor = versionInts[1];
            }

            if(versionInts.Length > 2)
            {
                version.Build = versionInts[2];
            }

            if(versionInts.Length > 3)
            {
                version.Private = versionInts[3];
            }
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
        /// Returns the <b>x.x.x.x</b> instance of the object.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </returns>
        public override string ToString()
        {
            return _valueAsString != null ? _valueAsString.Value : Major + "." + Minor + "." + Build + "." + Private;
        }

        private VersionInfo()
        {
            _valueAsString = new Lazy<string>(() => Major + "." + Minor + "." + Build + "." + Private);
        }
    }
}
