/*
 * Appends timestamped lines to one log file per breadcrumb id and can later report each existing
 * file as a warning through Log, then delete it. Open append streams are cached per id in
 * fileStreams, so repeated writes reuse one handle. DeleteBreadcrumb closes and drops a cached
 * stream before removing its file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Core.Utilities;
using PearlsPeril.Shared;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Breadcrumbs {
	public class LocalBreadcrumbService
		{
			[Inject]
			public IPPTime ppTime;
			
			private Dictionary<LocalBreadcrumbId, FileStream> fileStreams = new Dictionary<LocalBreadcrumbId, FileStream>();

			public void AddBreadcrumb(LocalBreadcrumbId breadcrumbId, string breadcrumb)
			{
				var fs = GetFileStream(breadcrumbId);
				
				var time = ppTime.RealtimeSinceStartup;
				// The F4 format gives four decimals, so 12.5 seconds and id CH29S2 produce
				// "12.5000 [CH29S2] - " followed by the text.
				var line = string.Format("{0:F4} [{1}] - {2}", time, breadcrumbId, breadcrumb);
				var bytes = new System.Text.UTF8Encoding(true).GetBytes(line + "\n");
				fs.Write(bytes,0,bytes.Length);
				// Flushing after each write pushes the line out of the stream's buffer at once
				// instead of waiting for the stream to close.
				fs.Flush();
			}

			public void DeleteBreadcrumb(LocalBreadcrumbId breadcrumbId)
			{
				if (fileStreams.ContainsKey(breadcrumbId))
				{
					GetFileStream(breadcrumbId).Close();
					fileStreams.Remove(breadcrumbId);
				}

				var directory = Path.GetDirectoryName(breadcrumbId.FilePath);
				if (Directory.Exists(directory))
				{
					File.Delete(breadcrumbId.FilePath);
				}
			}
			
			public void SendBreadcrumbsToSBSIfAvailable()
			{
				// Only public static fields of LocalBreadcrumbId are scanned, so adding such a
				// field makes a new id reportable. A field whose value is not a LocalBreadcrumbId
				// casts to null and is skipped.
				var fields = typeof(LocalBreadcrumbId).GetFields(
					System.Reflection.BindingFlags.Static | 
					System.Reflection.BindingFlags.Public);

				for (int i = 0; i < fields.Length; i++)
				{
					var id = fields[i].GetValue(null) as LocalBreadcrumbId;
					if (id == null || !File.Exists(id.FilePath))
					{
						continue;
					}
					
					var lines = File.ReadAllLines(id.FilePath);
					var meta = new Dictionary<string, object> {{"breadcrumb", lines}};
					Log.Warning(string.Format("[{0}] - Found Local Error Analytics Breadcrumb", id), null, meta);
					
					// Deleting after the warning means each file's contents are reported once;
					// this also closes any stream still open on that file.
					DeleteBreadcrumb(id);
				}
			}

			private FileStream GetFileStream(LocalBreadcrumbId breadcrumbId)
			{
				// The factory creates the logs directory and opens the file in Append mode, so
				// lines from earlier runs are kept.
				return fileStreams.GetValueOrAddAndReturnDefault(breadcrumbId, () =>
				{
					Directory.CreateDirectory(breadcrumbId.LogDirectory);
					return File.Open(breadcrumbId.FilePath, FileMode.Append);
				});
			}
		}
}
