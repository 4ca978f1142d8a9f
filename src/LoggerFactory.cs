/*
 * Builds a log4net repository per factory. It writes to a timestamped file and to the debug
 * output, and filters messages through one level that can be changed at runtime. Loggers created
 * here look up that level on each call. Disposing the factory shuts the repository down.
 */
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Util;

namespace Eltador.RendererHost;

public sealed class LoggerFactory : ILoggerFactory, IDisposable
{
	private const string FileLogPattern = @"%date{yyyy.MM.dd HH:mm:ss.fff K} [%thread] | %level | %logger | %message%newline";
	public LogLevel GlobalLogLevel { get; set; } = LogLevel.Information;
	public string Name { get; }
	public string Directory { get; }

	public const string DebugLoggingEnvironmentVariable = "ELTADOR_DEBUG_LOGGING";

	private readonly ILoggerRepository _repository;

	public LoggerFactory(string repositoryName, Assembly assembly)
	{
		Name = repositoryName;
		_repository = LogManager.CreateRepository(Name);

		int processId = Environment.ProcessId;
		string now = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
		string processName = assembly.GetName().Name!;
		// For a process "Foo" with id 1234 the file is Logs/Foo/Foo_<timestamp>_1234.log.
		Directory = Path.Combine(ApplicationDirectories.Logs, processName);

		// Collects appender errors instead of letting log4net swallow them, so startup can fail
		// loudly below.
		OnlyOnceErrorHandler errorHandler = new();
		FileAppender fileAppender = new() { Layout = new PatternLayout(FileLogPattern), File = Path.Combine(Directory, $"{processName}_{now}_{processId}.log"), ErrorHandler = errorHandler };
		BasicConfigurator.Configure(_repository,
			new DebugAppender { Layout = new SimpleLayout() },
			fileAppender);

		// Opens the log file; any failure lands in the error handler, which is checked next.
		fileAppender.ActivateOptions();

		// An exception takes precedence; an error message without one is wrapped in a
		// LogException.
		if (errorHandler.Exception is { } exception)
		{
			throw exception;
		}

		if (errorHandler.ErrorMessage is { } errorMessage)
		{
			throw new LogException(errorMessage);
		}
	}

	public ILogger CreateLogger(string name)
	{
		return new Logger(this, name);
	}

	public void Dispose()
	{
		// Logged before Shutdown because the repository's appenders are closed afterwards.
		LogManager.GetLogger(Name, "Logging").Info("Shutting down logging system.");
		_repository.Shutdown();
	}

	private class Logger : ILogger
	{
		private readonly log4net.ILog _innerLogger;
		private readonly LoggerFactory _factory;

		public Logger(LoggerFactory factory, string name)
		{
			_factory = factory;
			_innerLogger = LogManager.GetLogger(_factory.Name, name);
		}

		public IDisposable BeginScope(string textBegin, string textEnd)
		{
			_innerLogger.Info(textBegin);
			return new Scope(textEnd, this);
		}

		public bool IsEnabled(LogLevel level)
		{
			// Relies on LogLevel ordering; with the default Information level, Verbose and Debug
			// messages are dropped.
			return level >= _factory.GlobalLogLevel;
		}

		public void Log(LogLevel level, string text)
		{
			if (!IsEnabled(level))
			{
				return;
			}

			// Verbose has no log4net counterpart and is written as Debug; any level outside these
			// cases is silently dropped.
			switch (level)
			{
				case LogLevel.Verbose:
				case LogLevel.Debug:
					_innerLogger.Debug(text);
					break;
				case LogLevel.Information:
					_innerLogger.Info(text);
					break;
				case LogLevel.Warning:
					_innerLogger.Warn(text);
					break;
				case LogLevel.Error:
					_innerLogger.Error(text);
					break;
				case LogLevel.Fatal:
					_innerLogger.Fatal(text);
					break;
			}
		}

		private class Scope : IDisposable
		{
			/// <summary>
			/// Cleared on first Dispose so the end text is logged only once.
			/// </summary>
			private string? _textEnd;
			private readonly Logger _owner;

			public Scope(string textEnd, Logger owner)
			{
				_textEnd = textEnd;
				_owner = owner;
			}

			public void Dispose()
			{
				// A repeated Dispose returns here without logging again.
				if (_textEnd is null)
				{
					return;
				}

				_owner._innerLogger.Info(_textEnd);
				_textEnd = null;
			}
		}
	}
}
