/*
 * Keeps the user's catalog favorites as descriptor strings of the form "Type|key|section" and
 * persists the whole list as a JSON array of strings through StorageManager. Initialize loads the
 * stored list once and must run before the first add or remove. Otherwise a save writes only the
 * entries held in memory. Each add or remove saves the full list and then sends an analytics
 * event. GetFavorites turns descriptors back into catalog items by splitting them and looking up
 * the key part in CatalogManager. Item types the serializer does not handle raise
 * NotImplementedException, which the public methods catch and log.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
	public class CatalogFavorites
	{
		/// <summary>
		/// Descriptors in the order they were added. AddFavorite never adds a second copy, but
		/// entries read by LoadFavorites are taken exactly as stored.
		/// </summary>
		private List<string> favorites = new List<string>();
        private bool isLoaded;

		/// <summary>
		/// Only the first call loads. Later calls leave the in-memory list as it is, even if
		/// storage has changed since.
		/// </summary>
		public void Initialize()
		{
			if (!this.isLoaded)
			{
				this.LoadFavorites();
				this.isLoaded = true;
			}
		}
		
        /// <summary>
        /// A null item is ignored. For an unsupported type the serializer throws before anything is
        /// saved or logged. Adding an item that is already a favorite still re-saves the list and
        /// logs the add event.
        /// </summary>
        public void AddFavorite(ICatalogItem catalogItem)
        {
            if (catalogItem == null)
            {
                return;
            }

            try
            {
                // Save the descriptor to persist the favorite over multiple saves
                var descriptor = SerializeCatalogItem(catalogItem);
                if (!this.favorites.Contains(descriptor))
                {
                    this.favorites.Add(descriptor);
                }

                this.SaveFavorites();
                LogAnalytics(catalogItem, "catalogue_favorite_add");
            }
            catch (NotImplementedException ex)
            {
                PLog.Exception(ex);
            }
        }

        /// <summary>
        /// Removing an item that is not a favorite leaves the list unchanged, but the list is still
        /// saved and the remove event is still logged.
        /// </summary>
        public void RemoveFavorite(ICatalogItem catalogItem)
        {
            try
            {
                var descriptor = SerializeCatalogItem(catalogItem);

                this.favorites.Remove(descriptor);

                this.SaveFavorites();
                LogAnalytics(catalogItem, "catalogue_favorite_remove");
            }
            catch (NotImplementedException ex)
            {
                PLog.Exception(ex);
            }
        }

        /// <summary>
        /// Matches by descriptor string, so two item objects with the same type and key count as
        /// the same favorite.
        /// </summary>
        public bool IsFavorite(ICatalogItem catalogItem)
        {
            try
            {
                var descriptor = SerializeCatalogItem(catalogItem);
                return this.favorites.Contains(descriptor);
            }
            catch (NotImplementedException ex)
            {
                PLog.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Rebuilds items in stored order. For example, "VideoCatalogItem|k42|watch" splits into
        /// three parts. Part 0 picks the case and part 1 is looked up in CatalogManager, and the
        /// result's Bundle is wrapped in a new VideoCatalogItem. The third part is never read here.
        /// </summary>
        public List<ICatalogItem> GetFavorites()
        {
            List<ICatalogItem> catalogItems = new List<ICatalogItem>(this.favorites.Count);

            foreach (string favorite in this.favorites)
            {
                var splitDescription = favorite.Split('|');
                var splitTypeDescription = splitDescription[0];
                // The lookup runs for every entry, game entries included. For those the result
                // goes unused.
                var catalogItem = CatalogManager.Instance.GetCatalogItem(splitDescription[1]);

                // Game entries skip this check because part 1 holds a game type, not a catalog
                // key, so a failed lookup is expected for them.
                if (splitTypeDescription != "GameCatalogItem" && catalogItem == null)
                {
                    PLog.Warning("Catalog item not found for favorite " + favorite);
                    continue;
                }

                switch (splitTypeDescription)
                {
                    case "WapitiCatalogItem":
                        // Book favorites return the catalog manager's own item. Video and
                        // colour-plate favorites get a new wrapper that shares its Bundle.
                        catalogItems.Add(catalogItem);
                        break;

                    case nameof(VideoCatalogItem):
                        catalogItems.Add(new VideoCatalogItem { Bundle = catalogItem.Bundle });
                        break;

                    case nameof(ColorPlateCatalogItem):
                        catalogItems.Add(new ColorPlateCatalogItem { Bundle = catalogItem.Bundle });
                        break;

                    case nameof(GameCatalogItem):
                        catalogItems.Add(new GameCatalogItem { GameType = splitDescription[1] });
                        break;

                    default:
                        PLog.Error($"[CatalogFavorites] catalog item of type {splitTypeDescription} is not yet implemented.");
                        break;
                }
            }

            return catalogItems;
        }
		
		#region " Storage "

        /// <summary>
        /// Serialises the whole list and replaces whatever was stored before. There is no
        /// incremental update.
        /// </summary>
        private void SaveFavorites()
        {
            var jCatalog = JSONObject.arr;
            foreach (var favorite in this.favorites)
            {
                jCatalog.Add(JSONObject.StringObject(favorite));
            }
			PLog.Info($"[CatalogFavorites] Saving favorites:\n{jCatalog}");
			
            StorageManager.Instance.SaveFavorites(jCatalog.ToString());
        }
        
        /// <summary>
        /// Always starts from an empty list. A missing or empty string, or JSON that is not an
        /// array, leaves no favorites. Otherwise each element's string value is added.
        /// </summary>
        private void LoadFavorites()
        {
            var json = StorageManager.Instance.LoadFavorites();
            this.favorites = new List<string>();

            if (!string.IsNullOrEmpty(json))
            {
                var jlist = new JSONObject(json);
                PLog.Info($"[CatalogFavorites] Loading favorites:\n{jlist}");
                if (!jlist.IsArray)
                {
                    return;
                }
                for (int i = 0; i < jlist.Count; i++)
                {
                    this.favorites.Add(jlist[i].str);
                }
            }
        }
		
		/// <summary>
		/// Chooses the case by exact runtime type with GetType, so a subclass of any listed type
		/// falls through to the exception. The first part names the type and the second holds the
		/// bundle's UpdateKey, or the game type for games. GetFavorites relies on both parts.
		/// </summary>
		private static string SerializeCatalogItem(ICatalogItem catalogItem)
		{
			if (catalogItem == null)
			{
				return "";
			}
			
			if (catalogItem.GetType() == typeof(WapitiCatalogItem))
			{
				var wapitiCatalogItem = catalogItem as WapitiCatalogItem;
				if (wapitiCatalogItem != null)
				{
					return $"WapitiCatalogItem|{wapitiCatalogItem.UpdateKey}|book";
				}
			}
			else if (catalogItem.GetType() == typeof(VideoCatalogItem))
			{
				var wapitiCatalogItem = catalogItem as VideoCatalogItem;
				if (wapitiCatalogItem != null)
				{
					return $"VideoCatalogItem|{wapitiCatalogItem.Bundle.Meta.UpdateKey}|watch";
				}
			}
			else if (catalogItem.GetType() == typeof(ColorPlateCatalogItem))
			{
				var wapitiCatalogItem = catalogItem as ColorPlateCatalogItem;
                if (wapitiCatalogItem?.Bundle != null)
                {
                    return $"ColorPlateCatalogItem|{wapitiCatalogItem.Bundle.Meta.UpdateKey}|draw";
                }
                PLog.Warning($"No bundle found for {wapitiCatalogItem}");
                return "ColorPlateCatalogItem|???|draw";
            }
			else if (catalogItem.GetType() == typeof(GameCatalogItem))
			{
				var wapitiCatalogItem = catalogItem as GameCatalogItem;
				if (wapitiCatalogItem != null)
				{
					return $"GameCatalogItem|{wapitiCatalogItem.GameType}|games";
				}
			}

			throw new NotImplementedException($"[CatalogFavorites] catalog item of type {catalogItem.GetType()} is not yet implemented.");
		}

		/// <summary>
		/// Unlike the serializer, this uses "is" checks, so subclasses match too. Every field value
		/// is read through null-propagation, so a missing Bundle or Meta sends null values rather
		/// than failing. A null item matches no branch and logs nothing.
		/// </summary>
		private static void LogAnalytics(ICatalogItem catalogItem, string eventName)
		{
			if (catalogItem is WapitiCatalogItem)
			{
                var wapitiCatalogItem = catalogItem as WapitiCatalogItem;

                string bookType = null;
                // Only Picture and Avi books are logged; any other book type, or a null book type, logs
                // no event.
                switch (wapitiCatalogItem?.BookType)
                {
                    case WapitiProduct.WapitiProductBookType.Picture:
                        bookType = "picture";
                        break;
                    case WapitiProduct.WapitiProductBookType.Avi:
                        bookType = "avi";
                        break;
                    default:
                        return;
                }
				PenguinAnalytics.Custom(
					eventName, 
					new Dictionary<string, object>
					{
						{ "type", bookType },
						{ "title", wapitiCatalogItem?.Bundle?.Meta?.Title },
						{ "update_key", wapitiCatalogItem?.Bundle?.Meta?.UpdateKey },
						{ "abstract_key", wapitiCatalogItem?.Bundle?.Meta?.AbstractKey },
                        { "product_key", wapitiCatalogItem?.Bundle?.Meta?.Key },
                        { "version", wapitiCatalogItem?.Bundle?.Meta?.Version?.ToString() },
					});
			}
			else if (catalogItem is VideoCatalogItem)
			{
				var wapitiCatalogItem = catalogItem as VideoCatalogItem;
				PenguinAnalytics.Custom(
					eventName, 
					new Dictionary<string, object>
					{
						{ "type", "watch" },
						{ "title", wapitiCatalogItem?.Bundle?.Meta?.Title },
						{ "update_key", wapitiCatalogItem?.Bundle?.Meta?.UpdateKey },
						{ "abstract_key", wapitiCatalogItem?.Bundle?.Meta?.AbstractKey },
                        { "product_key", wapitiCatalogItem?.Bundle?.Meta?.Key },
                        { "version", wapitiCatalogItem?.Bundle?.Meta?.Version?.ToString() },
					});
			}
			else if (catalogItem is ColorPlateCatalogItem)
			{
				var wapitiCatalogItem = catalogItem as ColorPlateCatalogItem;
				PenguinAnalytics.Custom(
					eventName, 
					new Dictionary<string, object>
					{
						{ "type", "draw" },
						{ "title", wapitiCatalogItem?.Bundle?.Meta?.Title },
						{ "update_key", wapitiCatalogItem?.Bundle?.Meta?.UpdateKey },
						{ "abstract_key", wapitiCatalogItem?.Bundle?.Meta?.AbstractKey },
                        { "product_key", wapitiCatalogItem?.Bundle?.Meta?.Key },
                        { "version", wapitiCatalogItem?.Bundle?.Meta?.Version?.ToString() },
                    }); 
			}
			else if (catalogItem is GameCatalogItem)
			{
				// Game events carry only the game type, since games have no bundle metadata to
				// report.
				var wapitiCatalogItem = catalogItem as GameCatalogItem;
				PenguinAnalytics.Custom(
					eventName, 
					new Dictionary<string, object>
					{
						{ "type", "game" },
						{ "game_type", wapitiCatalogItem.GameType },
					});
			}
		}
        #endregion
	}
}
