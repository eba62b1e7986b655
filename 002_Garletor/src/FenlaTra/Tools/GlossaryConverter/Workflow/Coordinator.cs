/*
 * Runs a conversion: it takes the filter list from the application settings, makes sure a default
 * output filter exists, and hands file lists to a FileHandler that does the work. The static
 * Cancelled flag is shared with FileHandler, which sets it on errors. ProcessFiles clears the flag
 * before each run and reads it afterwards to decide whether to play the finish sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System.Media;
using System.IO;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Workflow
{
	public class Coordinator
	{
		public static bool Cancelled { get; set; }

		private List<IFilter> _filters;
		private FileHandler _fileHandler;


		public Coordinator()
		{
			_filters = ApplicationSettings.Instance.AllFilters;
			if (ApplicationSettings.Instance.DefaultOutputFilter == null)
			{
				ApplicationSettings.Instance.DefaultOutputFilter = GetDefaultOutputFilter();
			}
			_fileHandler = new FileHandler();
		}

		public Converter GetConverter()
		{
			return _fileHandler.GetConverter();
		}

		/// <summary>
		/// Extensions get a leading dot and duplicates are dropped by case-sensitive comparison, so
		/// "xlsx" and "XLSX" would both appear.
		/// </summary>
		public List<string> GetAllowedExtensions()
		{
			var extensions = new List<string>();
			foreach (var filter in _filters)
			{
				foreach (FileType type in filter.ReadTypes)
				{
					if (!extensions.Contains("." + type.Extension))
					{
						extensions.Add("." + type.Extension);
					}
				}
			}
			return extensions;
		}

		public void ProcessFiles(List<string> files)
		{
			Cancelled = false;
			_fileHandler.ProcessFiles(files);

			// play sound
			if (!Cancelled && ApplicationSettings.Instance.PlaySound)
			{
				string soundPath = ConversionSettings.TempPath("finished.wav");
				// The sound is copied from the program directory into the temp folder on first use
				// and reused from there afterwards.
				if (!File.Exists(soundPath))
				{
					File.Copy(Path.Combine(ConversionSettings.ExeDirectory(), "finished.wav"), soundPath);
				}
				SoundPlayer soundPlayer = new SoundPlayer(soundPath);
				soundPlayer.Play();
				soundPlayer.Dispose();
			}
		}

		/// <summary>
		/// Finds the filter in AllFilters whose name equals the Excel filter's name; Find yields
		/// null if none matches.
		/// </summary>
		public static IFilter GetDefaultOutputFilter()
		{
			var defaultFormat = ExcelFilter.GetExcelFilter().Name;
			return ApplicationSettings.Instance.AllFilters.Find(item => item.Name == defaultFormat);
		}
	}
}
