using System;
using System.Xml.Linq;

namespace MediaManager.EF
{
	/// <summary>
	/// The new content of one set's file, prepared by a save and not yet written.
	/// </summary>
	internal class PendingSave
	{
		private readonly Action onWritten;

		public PendingSave(string filePath, XDocument document, Action onWritten)
		{
			FilePath = filePath;
			Document = document;
			this.onWritten = onWritten;
		}

		public string FilePath { get; }

		public XDocument Document { get; }

		public void OnWritten()
		{
			onWritten();
		}
	}
}
