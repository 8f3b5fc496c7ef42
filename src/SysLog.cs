/*
 * Static logging facade over log4net. The first call to any log method configures a private
 * repository with four rolling file appenders, one per level folder. Each message is prefixed with
 * the full name of the method that called SysLog, found by walking the stack.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using System;
using System.Linq;
using System.Text;

namespace UtilTools {
	/// <summary>
	/// 系统日志帮助类；
	/// </summary>
	public static class SysLog {
		/// <summary>
		/// Created once, when the type is first used, under the repository name "log4net".
		/// </summary>
		private static readonly ILoggerRepository repository = LogManager.CreateRepository("log4net");
		private static bool IsInitialized = false;
		/// <summary>
		/// 记录调试日志（优先级：低）
		/// </summary>
		/// <param name="msg"></param>
		public static void Debug(object msg) {
			GetLogger().Debug($"{GetMethodFullName()}\r\n{msg}");
		}

		/// <summary>
		/// 记录调试日志（优先级：低）
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="ex"></param>
		public static void Debug(object msg, Exception ex) {
			GetLogger().Debug($"{GetMethodFullName()}\r\n{msg}", ex);
		}

		public static void Error(object msg) {
			GetLogger().Error($"{GetMethodFullName()}\r\n{msg}");
		}

		public static void Error(object msg, Exception ex) {
			GetLogger().Error($"{GetMethodFullName()}\r\n{msg}", ex);
		}

		/// <summary>
		/// 记录信息日志（优先级：中）
		/// </summary>
		/// <param name="msg"></param>
		public static void Info(object msg) {
			GetLogger().Info($"{GetMethodFullName()}\r\n{msg}");
		}

		/// <summary>
		/// 记录信息日志（优先级：中）
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="ex"></param>
		public static void Info(object msg, Exception ex) {
			GetLogger().Info($"{GetMethodFullName()}\r\n{msg}", ex);
		}

		/// <summary>
		/// 记录警告日志（优先级：高）
		/// </summary>
		/// <param name="msg"></param>
		public static void Warn(object msg) {
			GetLogger().Warn($"{GetMethodFullName()}\r\n{msg}");
		}

		/// <summary>
		/// 记录警告日志（优先级：高）
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="ex"></param>
		public static void Warn(object msg, Exception ex) {
			GetLogger().Warn($"{GetMethodFullName()}\r\n{msg}", ex);
		}

		//─────────────────
		//Support functions
		//─────────────────
		private static ILog GetLogger() {
			// The lock makes configuration happen only once even when the first log calls come
			// from several threads, because IsInitialized is read and set only inside it.
			lock(repository) {
				if(!IsInitialized) {
					// Thresholds set what each folder gets: Debug takes every level, Info takes
					// Info and above, Warn takes Warn and Error, and Error takes Error and above.
					BasicConfigurator.Configure(repository,
						CreateAppender(Level.All, "logs\\Debug\\"),
						CreateAppender(Level.Info, "logs\\Infos\\"),
						CreateAppender(Level.Error, "logs\\Error\\"),
						CreateAppender(Level.Warn, "logs\\Warns\\"));
					IsInitialized = true;
				}
			}
			// Here stack frame 2 is the public SysLog method (for example Debug), so the logger is
			// named after that method, while the message prefix names the outside caller.
			return LogManager.GetLogger(repository.Name, GetMethodFullName());
		}

		private static RollingFileAppender CreateAppender(Level level, string path) {
			// Because StaticLogFileName is false and the rolling style is by date, each day writes
			// to a file named from the folder path followed by the DatePattern date and ".log".
			var appender = new RollingFileAppender() {
				Name = $"log4net_{level.Name}",
				Threshold = level,
				AppendToFile = true,
				File = path,
				RollingStyle = RollingFileAppender.RollingMode.Date,
				StaticLogFileName = false,
				MaxFileSize = 1048576 * 4,
				LockingModel = new FileAppender.MinimalLock(),
				ImmediateFlush = true,
				DatePattern = "yyyy-MM-dd'.log'",
				Encoding = Encoding.Default
			};
			var layout = new log4net.Layout.PatternLayout() {
				ConversionPattern = "%utcdate | %message%newline%newline"
			};
			layout.ActivateOptions();
			appender.Layout = layout;
			appender.ActivateOptions();
			return appender;
		}

		private static string GetMethodFullName() {
			// Frame 0 is this method, frame 1 is the method that called it, and frame 2 is that
			// method's caller.
			var methodBase = new System.Diagnostics.StackTrace().GetFrame(2).GetMethod();
			return $"{methodBase.DeclaringType.FullName}.{methodBase.Name}()";
		}
	}
}
