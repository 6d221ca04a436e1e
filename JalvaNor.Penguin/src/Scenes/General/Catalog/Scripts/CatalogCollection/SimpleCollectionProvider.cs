/*
 * Two collection providers. One calls its delegate on every GetCollection and so returns whatever
 * list the source holds at that moment. The other keeps returning the list it was given.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Model;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection {
	public class SimpleCollectionProvider : ICollectionProvider {
		private readonly System.Func<List<ICatalogItem>> collectionGetter;

		public SimpleCollectionProvider(System.Func<List<ICatalogItem>> collectionProvider) {
			collectionGetter = collectionProvider;
		}

		public IList<ICatalogItem> GetCollection() {
			return collectionGetter?.Invoke();
		}
	}

	public class CachedCollectionProvider : ICollectionProvider {
		private readonly List<ICatalogItem> items;

		public CachedCollectionProvider(List<ICatalogItem> collection) {
			// The list is held by reference, so later changes the caller makes to it show up in
			// GetCollection.
			items = collection;
		}

		public IList<ICatalogItem> GetCollection() {
			return items;
		}
	}
}
