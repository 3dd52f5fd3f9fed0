/*
 * Ready-made IValidation checks: a directory exists, a file exists, or a GlobalMutex reports a
 * single instance. The path checks try the path as given, then relative to the folder of the entry
 * assembly, and report Success with an empty message when either exists. A missing path gives
 * Error, or CriticalError when marked mandatory, while a second instance gives CriticalError. None
 * of them reads the context argument.
 */
using System.IO;
using System.Reflection;

using Lanrotor.Common.Threading;

namespace Lanrotor.Common.Validation
{
	public sealed class IsDirectoryExisting
		: IValidation
	{
		private readonly string _directory;
		private readonly bool _isMandatory;

		/// <summary>
		/// isMandatory defaults to false here, while IsFileExisting requires it.
		/// </summary>
		public IsDirectoryExisting(string directory, bool isMandatory = false)
		{
			Contract.ArgumentNotNull(directory, nameof(directory));
			_directory = directory;
			_isMandatory = isMandatory;
		}

		private ValidationState GetSeverity(bool isDirectoryExisting)
		{
			if (isDirectoryExisting)
				return ValidationState.Success;
			if (!_isMandatory)
				return ValidationState.Error;
			return ValidationState.CriticalError;
		}

		ValidationResult IValidation.Evaluate(ValidationContext context)
		{
			ValidationResult result = null;
			// Combining with the entry assembly's directory resolves a relative name against the
			// program folder when it is not found relative to the current working directory.
			if (!Directory.Exists(_directory) && !Directory.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), _directory)))
				result = new ValidationResult(nameof(IsDirectoryExisting), GetSeverity(false), $"The directory {_directory} does not exist.");
			if (result == null)
				result = new ValidationResult(nameof(IsDirectoryExisting), GetSeverity(true), string.Empty);
			return result;
		}
	}

	public sealed class IsFileExisting
		: IValidation
	{
		private readonly string _filename;
		private readonly bool _isMandatory;

		public IsFileExisting(string filename, bool isMandatory)
		{
			Contract.ArgumentNotNull(filename, nameof(filename));
			_filename = filename;
			_isMandatory = isMandatory;
		}

		private ValidationState GetSeverity(bool isFileExisting)
		{
			if (isFileExisting)
				return ValidationState.Success;
			if (!_isMandatory)
				return ValidationState.Error;
			return ValidationState.CriticalError;
		}

		ValidationResult IValidation.Evaluate(ValidationContext context)
		{
			ValidationResult result = null;
			if (!File.Exists(_filename) && !File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), _filename)))
				result = new ValidationResult(nameof(IsFileExisting), GetSeverity(false), $"The file {_filename} does not exist.");
			if (result == null)
				result = new ValidationResult(nameof(IsFileExisting), GetSeverity(true), string.Empty);
			return result;
		}
	}

	public sealed class IsSingleInstance : IValidation
	{
		private readonly GlobalMutex _mutex;

		public IsSingleInstance(GlobalMutex mutex)
		{
			Contract.ArgumentNotNull(mutex, nameof(mutex));
			_mutex = mutex;
		}

		ValidationResult IValidation.Evaluate(ValidationContext context)
		{
			var severity = _mutex.IsSingleInstance ? ValidationState.Success : ValidationState.CriticalError;

			if (severity == ValidationState.Success)
				return new ValidationResult(nameof(IsSingleInstance), severity, string.Empty);
			return new ValidationResult(nameof(IsSingleInstance), severity, $"The mutex {_mutex.Name} is existing more than once.");
		}
	}
}
