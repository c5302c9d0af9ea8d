/*
 * Describes one item to download: its relative path, an optional remote URL and a non-asset flag,
 * with an audio variant that also carries an AudioGroup.
 */
using UnityEngine;
using Shared.Audio;

namespace Alsanor.Downloads
{
	public class LoadUrl
	{
		public readonly string relativePath;
		public string remoteUrl;
		public bool isNonAsset;

		public LoadUrl (string relativePath)
		{
			this.relativePath = relativePath;
		}

		public LoadUrl (string relativePath, string remoteUrl, bool isNonAsset = false) : this (relativePath)
		{
			this.remoteUrl = remoteUrl;
			this.isNonAsset = isNonAsset;
		}

		public override string ToString()
		{
			return string.Format("[LoadUrl: relativeUrl={0}, remoteUrl={1}]", relativePath, remoteUrl);
		}
	}

	public class AudioLoadUrl: LoadUrl {
		public AudioGroup audioGroup;

		/// <summary>
		/// This constructor leaves remoteUrl null and isNonAsset false.
		/// </summary>
		public AudioLoadUrl (string relativePath, AudioGroup audioGroup) : base(relativePath)
		{
			this.audioGroup = audioGroup;
		}
	}
}
