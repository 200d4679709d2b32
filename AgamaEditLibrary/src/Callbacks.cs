namespace NorriZo {

	/// <summary>Reports how far a transfer has come out of its total.</summary>
	public delegate void ProgressReportCallback(int soFar, int total);

	/// <summary>Reports how far a transfer has come when the caller knows the total.</summary>
	public delegate void ProgressReportCallbackWithoutTotal(int soFar);

	/// <summary>Asks the user to pick one of the options; returns the index of the one chosen.</summary>
	public delegate int InteractionRequestCallback(string caption, string text, string[] options, int defaultOption);

	/// <summary>Tells the user which step an operation is in.</summary>
	public delegate void StatusMessageCallback(string message);
}
