using System;
using System.IO;

namespace NorreTo.PlatformServices
{
	/// <summary>
	/// Files kept by the app across restarts, in the app's own data folder.
	/// </summary>
	public static class FileStorage
	{
		private static string _directoryPath;

		/// <summary>
		/// The folder that holds the app's files: on Android .NET's LocalApplicationData is the
		/// app's files folder; on a desktop it is the user's, so the app keeps a folder of its own
		/// there, named by its package as the Android stand-in's data folder is.
		/// </summary>
		internal static string DirectoryPath
		{
			get
			{
				return _directoryPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppFolderName);
			}
			set
			{
				_directoryPath = value;
			}
		}

		private const string AppFolderName = "com.draritia.matchsolitaire";

		/// <summary>
		/// Opens the store that holds the settings file and the other small files the app saves.
		/// </summary>
		public static LegacySettingsStore GetLegacySettingsStore()
		{
			return new LegacySettingsStore(DirectoryPath);
		}
	}

	/// <summary>
	/// A flat store of named files, in the shape of the isolated storage file the code was written
	/// against.
	/// </summary>
	public sealed class LegacySettingsStore : IDisposable
	{
		private readonly string _directoryPath;

		internal LegacySettingsStore(string directoryPath)
		{
			_directoryPath = directoryPath;
		}

		public bool FileExists(string path)
		{
			return File.Exists(GetFullPath(path));
		}

		public void DeleteFile(string path)
		{
			File.Delete(GetFullPath(path));
		}

		/// <summary>
		/// Opens the file for reading and writing; the folder is created when a file is created.
		/// </summary>
		public Stream OpenFile(string path, FileMode mode)
		{
			var fullPath = GetFullPath(path);
			if (mode != FileMode.Open && mode != FileMode.Truncate)
			{
				Directory.CreateDirectory(_directoryPath);
			}
			var access = mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite;

			return new FileStream(fullPath, mode, access, FileShare.Read);
		}

		public void Dispose()
		{
		}

		private string GetFullPath(string path)
		{
			return Path.Combine(_directoryPath, path);
		}
	}
}
