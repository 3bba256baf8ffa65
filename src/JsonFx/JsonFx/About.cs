/*
 * Collects an assembly's name, version and descriptive attributes into readonly fields. Each
 * missing attribute yields an empty string rather than null. Fx is a shared instance describing
 * the assembly that contains About itself.
 */
using System;
using System.Reflection;

namespace JsonFx
{
	/// <summary>
	/// Metadata about an Assembly
	/// </summary>
	public sealed class About
	{
		#region Fields

		public readonly Version Version;
		public readonly string FullName, Name, Configuration;
		public readonly string Copyright, Title, Description, Company;

		#endregion Fields

		#region Singletons

		/// <summary>
		/// About information for the JsonFx.dll library
		/// </summary>
		public static readonly About Fx = new About(typeof(About).Assembly);

		#endregion Singletons

		#region Init

		/// <summary>
		/// Reads everything once at construction; the fields never change afterward.
		/// </summary>
		public About(Assembly assembly)
		{
			AssemblyName name = assembly.GetName();

			// FullName is the assembly's full display name, while Name is only its simple name.
			this.FullName = assembly.FullName;
			this.Version = name.Version;
			this.Name = name.Name;

			// GetCustomAttribute returns null when the attribute is absent, and the as-cast also
			// yields null, so the fallback applies.
			AssemblyCopyrightAttribute copyright = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
			this.Copyright = (copyright != null) ? copyright.Copyright : String.Empty;

			AssemblyDescriptionAttribute description = Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute;
			this.Description = (description != null) ? description.Description : String.Empty;

			AssemblyTitleAttribute title = Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
			this.Title = (title != null) ? title.Title : String.Empty;

			AssemblyCompanyAttribute company = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
			this.Company = (company != null) ? company.Company : String.Empty;

			AssemblyConfigurationAttribute configuration = Attribute.GetCustomAttribute(assembly, typeof(AssemblyConfigurationAttribute)) as AssemblyConfigurationAttribute;
			this.Configuration = (configuration != null) ? configuration.Configuration : String.Empty;
		}

		#endregion Init
	}
}
