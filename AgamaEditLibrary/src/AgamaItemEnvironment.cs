namespace NorriZo {

	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Derives from KeyNotFoundException, so handlers written for dictionary misses also catch it.
	/// </summary>
	public class ItemNotFoundException : System.Collections.Generic.KeyNotFoundException {
		public ItemNotFoundException(string name, Exception InnerException) : base(string.Format("Item not found: {0}", name), InnerException) {
		}
	}

	/// <summary>
	/// Base class for collections of AgamaItems.  Defines a map of items by their name.
	/// </summary>
	public abstract class AgamaItemSet {
		Dictionary<string, AgamaItem> ItemMap = new Dictionary<string, AgamaItem>();

		/// <summary>
		/// Associate an item in this set by its name
		/// </summary>
		/// <param name="item">The item to put.</param>
		public virtual void PutItem(AgamaItem item) {
			// Putting an item whose name is already present replaces the old one.
			ItemMap[item.Name] = item;
		}

		/// <summary>
		/// Associate multiple items in this set by their names
		/// <param name="items">The items to put.</param>
		/// <param name="callback">Callback to report progress to</param>
		/// </summary>
		public virtual void PutItems(IEnumerable<AgamaItem> items, ProgressReportCallback callback) {
			foreach (var item in items) {
				PutItem(item);
			}
		}

		/// <summary>Get an item from this set by its name</summary>
		/// <param name="name">The name to find the item</param>
		/// <returns>The item</returns>
		/// <exception cref="ItemNotFoundException">Thrown if the item is not found in the set</exception>
		public AgamaItem GetItem(string name) {
			try {
				return ItemMap[name];
			} catch (KeyNotFoundException e) {
				// Converts a dictionary miss into ItemNotFoundException, which the loaders catch
				// to report unknown names.
				throw new ItemNotFoundException(name, e);
			}
		}

		/// <summary>Get an sorted collection of names of all items associated with this set</summary>
		/// <returns>The names</returns>
		public IEnumerable<string> GetItemNames() {
			var names = new List<string>();
			foreach (var name in ItemMap.Keys) {
				names.Add(name);
			}
			// Sorted by name so callers get a stable order. GetAllItems follows dictionary order
			// instead.
			names.Sort();
			return names;
		}

		/// <summary>Get an enumerable list of all items associated with this set</summary>
		public IEnumerable<AgamaItem> GetAllItems() {
			// Iterated lazily, so adding items to this set while enumerating throws.
			foreach (var item in ItemMap.Values) {
				yield return item;
			}
		}

		/// <summary>Get an enumerable list of all items with certain names</summary>
		public IEnumerable<AgamaItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback) {
			// Lazy as well, so a missing name throws only when enumeration reaches it. The
			// callback is never invoked.
			foreach (var name in names) {
				yield return GetItem(name);
			}
		}

		/// <summary>Returns whether an item with the given name is associated with this set</summary>
		public bool HasItem(string name) {
			return ItemMap.ContainsKey(name);
		}
	}


	/// <summary>
	/// An AgamaItemEnvironment represents a collection of associated AgamaItems.
	/// </summary>
	///
	/// <para>
	/// It has an associated ItemDef representing the definition of its items, and
	/// a set of key value pairs containing its items.
	/// </para>
	///
	/// <para>
	/// Also contains metadata tags for the unit, name, etc.
	/// </para>
	public class AgamaItemEnvironment : AgamaItemSet, AgamaItemSource {


		/// <summary>ItemDef</summary>
		AgamaItemDef itemDef;
		/// <summary>dirty</summary>
		bool dirty;

		/// <summary>Item definitions for this environment</summary>
		public AgamaItemDef ItemDef { get { return itemDef; } }
		/// <summary>Whether any items have been modified since the environment was created</summary>
		public bool Dirty         { get { return dirty; } set { dirty = value; } }
		/// <summary>
		/// Always true for an in-memory environment.
		/// </summary>
		public bool Local        { get { return true; } }

		public string Unit = "";           //Unit Name
		public string Name = "";           //Parameter Configuration Name
		public string Location = "";       //Geographic Location
		public string Comment = "";        //Comment
	  public string Date = "";           //Last date modified

		/// <summary>Constructor.  Itemdef should be for the same version as the attached FlexFit.</summary>
		public AgamaItemEnvironment(AgamaItemDef itemdef) {
			itemDef = itemdef;
		}

		/// <summary>Modify the PutItem() method in AgamaItemSet to mark this environment as dirty
		/// when an item is changed</summary>
		public override void PutItem(AgamaItem item) {
			base.PutItem(item);
			// Putting an item moves its Environment pointer to this set, so putting one item into
			// two sets leaves it pointing at the last one.
			item.Environment = this;
			// Any put marks the environment dirty, even when loading from a file.
			dirty = true;
		}
	}
}
