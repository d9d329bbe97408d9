// Stands in for the NativeShare plug-in (the device's share sheet): records what was shared; opens nothing.
using System.Collections.Generic;

public static class NativeShare
{
	public class SharedItem
	{
		public string Body, FilePath, Url, Subject, MimeType;
	}

	/// <summary>Everything shared so far, oldest first.</summary>
	public static readonly List<SharedItem> Shared = new List<SharedItem>();

	public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
	{
		Shared.Add(new SharedItem { Body = body, FilePath = filePath, Url = url, Subject = subject, MimeType = mimeType });
	}
}
