/*
 * Reads and writes favourites in favourites.xml in the application data folder, using
 * XMLProviderBase. Each favourite holds a cost unit's project-number text, a task number and an
 * optional caption. Load drops entries without a cost unit value, pads project numbers from older
 * files to six digits, and saves again when it upgraded or dropped anything. Save rebuilds the
 * whole document from Favourites.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Provider
{
	/// <summary>
	/// This class provides the functionality do read and save Favourites.
	/// </summary>
	public class XMLFavouriteProivder : XMLProviderBase, IFavouriteProvider
	{
		private const string c_RootElem = "Favourites";
		private const string c_FavouriteElem = "Favourite";
		private const string c_FavouriteAttrCostUnit = "costUnitNo";
		private const string c_FavouriteAttrTask = "taskNo";
		private const string c_FavouriteAttrCaption = "caption";

		private const int c_ZeroCostUnit = 0;
		private const string c_ZeroCostUnitDesc = "<None>";

		/// <summary>
		/// Files with a lower version have their project numbers padded and are then rewritten at
		/// this version.
		/// </summary>
		private const int c_CurrentVersion = 2;

		[PreferredConstructor]
		public XMLFavouriteProivder(LogProviderProxy logProvider, IAppInformation appInformation) : base(logProvider)
		{
			Favourites = new BindingList<Favourite>();
			Filename = System.IO.Path.Combine(appInformation.DataLocation, "favourites.xml");
		}

		protected string Filename { get; private set; }

		private static XDocument CreateNewDocument(int version)
		{
			return CreateNewDocument(c_RootElem, version);
		}

		public string PluginName { get { return "XMLFavouriteProivder"; } }

		/// <summary>
		/// Loads the Favourite collection from file.
		/// </summary>
		public void Load()
		{
			// Clearing first means a repeated Load does not append duplicates.
			Favourites.Clear();

			var saveNeeded = false;
			var xdoc = ReadDocFromFile(Filename);
			if (xdoc != null)
			{
				saveNeeded = Version < c_CurrentVersion;

				foreach (var element in xdoc.Root.Elements())
				{
					var attr = element.Attribute(c_FavouriteAttrCostUnit);
					// An entry whose costUnitNo is missing, empty or whitespace is dropped, and
					// the file is saved without it.
					if(attr == null || string.IsNullOrWhiteSpace(attr.Value))
					{
						saveNeeded = true;
						continue;
					}
					var projectnumber = attr.Value;
					// For example, "42" in a version 1 file becomes "000042". The value is kept as
					// text and never parsed.
					if (Version < c_CurrentVersion) projectnumber = projectnumber.PadLeft(6, '0');

					attr = element.Attribute(c_FavouriteAttrTask);
					var task = 0;
					// A missing or unparseable taskNo leaves task at 0, because TryParse writes 0
					// when it fails.
					if (attr != null) int.TryParse(attr.Value, out task);

					attr = element.Attribute(c_FavouriteAttrCaption);

					// A missing caption gives null.
					var fav = new Favourite(projectnumber, task, attr != null ? attr.Value : null);
					Favourites.Add(fav);
				}
			}

			// Raising Version here makes the following Save write version 2, so the next Load does
			// not pad again.
			Version = c_CurrentVersion;

			if (saveNeeded) Save();
		}

		/// <summary>
		/// Saves the current Favourite collection to a file.
		/// </summary>
		public void Save()
		{
			var xdoc = CreateNewDocument(Version);

			foreach (var fav in Favourites)
			{
				// A null caption is written as an empty string, so after a save it loads back as
				// "" and not null.
				var favElem = new XElement(c_FavouriteElem,
					new XAttribute(c_FavouriteAttrCostUnit, fav.CostUnit),
					new XAttribute(c_FavouriteAttrTask, fav.Task),
					new XAttribute(c_FavouriteAttrCaption, fav.Caption ?? ""));

				xdoc.Root.Add(favElem);
			}

			WriteDocToFile(xdoc, Filename);
		}

		public BindingList<Favourite> Favourites { get; private set; }
	}
}
