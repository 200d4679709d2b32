namespace NorriZo {

	using System.Collections.Generic;

	/// <summary>
	/// A place items are read from and written to: a parameter file in memory
	/// (AgamaItemEnvironment) or a live controller (AgamaConnection).
	/// </summary>
	public interface AgamaItemSource {
		/// <summary>Item definitions the items of this source follow</summary>
		AgamaItemDef ItemDef { get; }
		/// <summary>Whether items were changed since the source was loaded or saved</summary>
		bool Dirty { get; set; }
		/// <summary>True for an in-memory file, false for a controller</summary>
		bool Local { get; }

		AgamaItem GetItem(string name);
		IEnumerable<AgamaItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback);
		void PutItem(AgamaItem item);
		void PutItems(IEnumerable<AgamaItem> items, ProgressReportCallback callback);
	}
}
