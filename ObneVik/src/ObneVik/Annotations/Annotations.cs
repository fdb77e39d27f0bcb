/*
 * Defines marker attributes that carry no runtime behavior; they only record hints on code
 * elements for code analysis tools, which read them from metadata. Some keep a value passed to the
 * constructor, such as a parameter name, a required flag or a base type, behind a property that
 * only the class itself can set.
 */
using System;

namespace ObneVik.Annotations
{
	/// <summary>
	/// Indicates that the marked method or constructor builds a string from a format pattern and arguments.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		/// <summary>
		/// Specifies which parameter of an annotated method should be treated as format-string
		/// </summary>
		public StringFormatMethodAttribute(string formatParameterName)
		{
			// Holds the name of the parameter that carries the format pattern, for example
			// "format" on a method like Log(string format, params object[] args).
			FormatParameterName = formatParameterName;
		}

		public string FormatParameterName { get; private set; }
	}

	/// <summary>
	/// Indicates that the marked parameter receives the name of a parameter of the calling method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class InvokerParameterNameAttribute : Attribute { }

	/// <summary>
	/// Indicates that marked element must be localized or not.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form chains to the bool form with true, so a bare
		/// [LocalizationRequired] means required.
		/// </summary>
		public LocalizationRequiredAttribute()
			: this(true) { }

		public LocalizationRequiredAttribute(bool required)
		{
			Required = required;
		}

		public bool Required { get; private set; }
	}

	/// <summary>
	/// Indicates that the targets of the marked attribute must derive from the given base type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		/// <summary>
		/// This class is itself marked with typeof(Attribute), so any class carrying
		/// BaseTypeRequired is expected to derive from Attribute; baseType names the type that the
		/// marked class's targets must derive from.
		/// </summary>
		public BaseTypeRequiredAttribute([NotNull] Type baseType)
		{
			BaseType = baseType;
		}

		[NotNull]
		public Type BaseType { get; private set; }
	}

	/// <summary>
	/// Indicates that the marked parameter is used only while the method runs and is not captured.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	public sealed class InstantHandleAttribute : Attribute { }

	/// <summary>
	/// Indicates that a method does not make any observable state changes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public sealed class PureAttribute : Attribute { }

	#region ASP.NET MVC attributes

	/// <summary>
	/// ASP.NET MVC and Razor markers with no members; their usage limits each to parameters,
	/// methods, properties or classes, and the two view markers derive from PathReferenceAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcTemplateAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcViewAttribute : PathReferenceAttribute { }
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
	public sealed class AspMvcActionSelectorAttribute : Attribute { }

	/// <summary>
	/// Inherited = true lets overrides of a marked method keep the mark.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
	public sealed class RazorSectionAttribute : Attribute { }
	#endregion
}
