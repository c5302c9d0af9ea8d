/*
 * Names a local log file by id, stored at persistentDataPath/logs/<id>.log. The constructor is
 * private, so the public static fields such as CHAPTER_29 are the only instances, and
 * LocalBreadcrumbService finds them by reflection.
 */
using UnityEngine;

namespace PearlsPeril.Breadcrumbs {
	public sealed class LocalBreadcrumbId
	{
		public readonly string breadcrumbId;

		private LocalBreadcrumbId(string breadcrumbId)
		{
			this.breadcrumbId = breadcrumbId;
		}

		public string LogDirectory {
			get {
				return Application.persistentDataPath + "/logs/";
			}
		}

		public string FilePath
		{
			get {
				return LogDirectory + breadcrumbId + ".log";
			}
		}

		public override string ToString()
		{
			return breadcrumbId;
		}
		
		public static readonly LocalBreadcrumbId CHAPTER_29 = new LocalBreadcrumbId("CH29S2");
	}
}
