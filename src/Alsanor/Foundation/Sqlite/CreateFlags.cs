using System;

namespace Alsanor.Foundation.Sqlite
{
	[Flags]
	public enum CreateFlags
	{
		None = 0x000,
		ImplicitPK = 0x001, // create a primary key for field called 'Id' (Orm.ImplicitPKName)
		ImplicitIndex = 0x002, // create an index for fields ending in 'Id' (Orm.ImplicitIndexSuffix)

		/// <summary>
		/// Equals ImplicitPK | ImplicitIndex: 0x001 | 0x002 = 0x003.
		/// </summary>
		AllImplicit = 0x003, // do both above

		AutoIncPK = 0x004  // force PK field to be auto inc
	}
}
