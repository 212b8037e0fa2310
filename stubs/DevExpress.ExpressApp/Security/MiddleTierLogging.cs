// Stand-in for the framework's middle-tier log: a logger that hands entries to its writers, a writer to the framework trace, and operation begin/end reports.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.MiddleTier {
	public enum LogLevel { None, Error, Warning, Info, Verbose, System }

	public interface ILogger {
		void Log(string message, LogLevel level, int id = 0);
	}
	public interface ILogWriter {
		void Write(string message, LogLevel level, int id);
	}
	public class Logger : ILogger {
		static readonly ILogger instance = new Logger();
		readonly List<ILogWriter> logWriters = new List<ILogWriter>();
		public static ILogger Instance { get { return instance; } }
		public IList<ILogWriter> LogWriters { get { return logWriters; } }
		public void Log(string message, LogLevel level, int id) {
			foreach(ILogWriter writer in logWriters.ToArray()) {
				writer.Write(message, level, id);
			}
		}
		public static LogLevel ConvertToLogLevel(TraceLevel traceLevel) {
			switch(traceLevel) {
				case TraceLevel.Error: return LogLevel.Error;
				case TraceLevel.Warning: return LogLevel.Warning;
				case TraceLevel.Info: return LogLevel.Info;
				case TraceLevel.Verbose: return LogLevel.Verbose;
				default: return LogLevel.None;
			}
		}
	}
	// Writes log entries to the framework trace at the matching trace level.
	public class ExpressAppTracingLogWriter : ILogWriter {
		public void Write(string message, LogLevel level, int id) {
			string text = "[" + id + "] " + message;
			switch(level) {
				case LogLevel.Error:
				case LogLevel.System: Tracing.Tracer.LogError(text); break;
				case LogLevel.Warning: Tracing.Tracer.LogWarning(text); break;
				case LogLevel.Info: Tracing.Tracer.LogText(text); break;
				default: Tracing.Tracer.LogVerboseText(text); break;
			}
		}
	}
	public class Arg {
		public Arg(string name, object value) {
			Name = name;
			Value = value;
		}
		public string Name { get; private set; }
		public object Value { get; private set; }
		public override string ToString() {
			return Name + " = " + FormatValue(Value);
		}
		internal static string FormatValue(object value) {
			if(value == null) return "null";
			var list = value as System.Collections.IEnumerable;
			if(list != null && !(value is string)) return "{" + string.Join(", ", list.Cast<object>().Select(FormatValue)) + "}";
			return value.ToString();
		}
	}
	public static class SecurityLogHelper {
		public const int OperationLogId = 600;
		public static void ReportOperationBegin(string operationName, ILogger logger, params Arg[] args) {
			logger.Log(operationName + " started(" + string.Join("; ", args.Select(p => p.ToString())) + ")", LogLevel.Verbose, OperationLogId);
		}
		public static void ReportOperationEnd(string operationName, object result, ILogger logger) {
			logger.Log(operationName + " finished, result = " + Arg.FormatValue(result), LogLevel.Verbose, OperationLogId);
		}
	}
}
