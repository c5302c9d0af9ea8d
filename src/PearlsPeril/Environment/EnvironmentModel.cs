/*
 * Exposes the environment and platform of an EnvironmentConfig through IEnvironment. Init must run
 * first; until it does, every accessor dereferences a null Config.
 */
using UnityEngine;
using System;

namespace PearlsPeril.Environment
{
	/// <summary>
	/// Wrapper around Environment Config
	/// Emulation of Environment Settings in Editor
	/// </summary>
	public class EnvironmentModel : IEnvironment
	{
		public EnvironmentModel ()
		{
		}

		public string Platform
		{
			get{ return Config.platform; }
		}

		public string EnvironmentId
		{
			get{ return Config.sbsEnvironment; }
		}

		public bool IsEnvironment( string environmentId )
		{
			return Config.sbsEnvironment == environmentId;
		}

		public bool IsPlatform( string platformId )
		{
			return Config.platform == platformId;
		}

		public EnvironmentConfig Config
		{
			get;
			private set;
		}
		public void Init( EnvironmentConfig config )
		{
			// Config is assigned before the null check, so a failed Init leaves it null.
			Config = config;
			if( Config == null )
			{
				throw new Exception("Config cannot be null.");
			}
		}
	}
}
