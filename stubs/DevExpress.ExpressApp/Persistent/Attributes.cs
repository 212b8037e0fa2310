// Stand-in for the framework's business-class attributes (DevExpress.Persistent.Base) and its trace log.
using System;
using System.Diagnostics;

namespace DevExpress.Persistent.Base {
	/// <summary>
	/// Attribute classes that only store their constructor arguments in read-only properties, plus
	/// a Tracing singleton. Tracing writes a message to System.Diagnostics.Trace, prefixed with the
	/// local time to milliseconds and its level, only when the "eXpressAppFramework" switch is at
	/// that level or more verbose. The switch defaults to Error, so info, verbose and value
	/// messages appear only after it is raised.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public sealed class DefaultClassOptionsAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public sealed class NavigationItemAttribute : Attribute {
		public const string DefaultGroupName = "Default";
		public NavigationItemAttribute() : this(true) { }
		public NavigationItemAttribute(bool isNavigationItem) { IsNavigationItem = isNavigationItem; GroupName = DefaultGroupName; }
		public NavigationItemAttribute(string groupName) { IsNavigationItem = true; GroupName = groupName; }
		public bool IsNavigationItem { get; private set; }
		public string GroupName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property, Inherited = true)]
	public sealed class ImageNameAttribute : Attribute {
		public ImageNameAttribute(string imageName) { ImageName = imageName; }
		public string ImageName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class ImmediatePostDataAttribute : Attribute {
		public ImmediatePostDataAttribute() : this(true) { }
		public ImmediatePostDataAttribute(bool value) { Value = value; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class VisibleInListViewAttribute : Attribute {
		public VisibleInListViewAttribute(bool value) { Value = value; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class VisibleInDetailViewAttribute : Attribute {
		public VisibleInDetailViewAttribute(bool value) { Value = value; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class VisibleInLookupListViewAttribute : Attribute {
		public VisibleInLookupListViewAttribute(bool value) { Value = value; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class NonCloneableAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public sealed class DataSourcePropertyAttribute : Attribute {
		public DataSourcePropertyAttribute(string dataSourceProperty) { DataSourceProperty = dataSourceProperty; }
		public string DataSourceProperty { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class FieldSizeAttribute : Attribute {
		public const int Unlimited = -1;
		public FieldSizeAttribute(int size) { Size = size; }
		public int Size { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public sealed class CriteriaOptionsAttribute : Attribute {
		public CriteriaOptionsAttribute(string objectTypeMemberName) { ObjectTypeMemberName = objectTypeMemberName; }
		public string ObjectTypeMemberName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, Inherited = true)]
	public sealed class EditorAliasAttribute : Attribute {
		public EditorAliasAttribute(string alias) { Alias = alias; }
		public string Alias { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class SecurityBrowsableAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public sealed class CreatableItemAttribute : Attribute {
		public CreatableItemAttribute(bool isCreatableItem) { IsCreatableItem = isCreatableItem; }
		public bool IsCreatableItem { get; private set; }
	}

	// Trace log of the framework: lines go to System.Diagnostics.Trace, filtered by VerbositySwitch.
	public class Tracing {
		static readonly Tracing tracer = new Tracing();
		readonly TraceSwitch verbositySwitch = new TraceSwitch("eXpressAppFramework", "Trace level of the application framework", "Error");
		public static Tracing Tracer { get { return tracer; } }
		public TraceSwitch VerbositySwitch { get { return verbositySwitch; } }
		void Write(TraceLevel level, string text) {
			if(verbositySwitch.Level >= level) Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + "\t" + level + "\t" + text);
		}
		public void LogText(string text) { Write(TraceLevel.Info, text); }
		public void LogText(string format, params object[] args) { Write(TraceLevel.Info, string.Format(format, args)); }
		public void LogVerboseText(string text) { Write(TraceLevel.Verbose, text); }
		public void LogVerboseText(string format, params object[] args) { Write(TraceLevel.Verbose, string.Format(format, args)); }
		public void LogWarning(string text) { Write(TraceLevel.Warning, text); }
		public void LogWarning(string format, params object[] args) { Write(TraceLevel.Warning, string.Format(format, args)); }
		public void LogError(string text) { Write(TraceLevel.Error, text); }
		public void LogError(Exception exception) { Write(TraceLevel.Error, FormatExceptionReportDefault(exception)); }
		public void LogValue(string name, object value) { Write(TraceLevel.Verbose, name + ": " + value); }
		public static string FormatExceptionReportDefault(Exception exception) {
			return exception == null ? string.Empty : exception.ToString();
		}
	}
}

namespace DevExpress.Persistent.Validation {
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public sealed class NeedDetectChangeOnCreate : Attribute { }
}
