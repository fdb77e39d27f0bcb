using System;

namespace ObneVik.Annotations
{
	/// <summary>Marks a value that is never null.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class NotNullAttribute : Attribute { }

	/// <summary>Marks the method that raises PropertyChanged, with the name of its property-name parameter.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		public NotifyPropertyChangedInvocatorAttribute() { }

		public NotifyPropertyChangedInvocatorAttribute(string parameterName)
		{
			ParameterName = parameterName;
		}

		public string ParameterName { get; private set; }
	}

	/// <summary>Marks a parameter or member that holds a path (base of the view-path attributes).</summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
	public class PathReferenceAttribute : Attribute { }
}
