/*
 * Declares named storage that loads and saves SbsRichData or raw contents with a format version,
 * and can delete or check a name.
 */
using Alsanor.Services.Core.Data;

namespace Alsanor.Services.Core.Storage
{
	public interface ISbsStorage
	{
		SbsRichData Load(string name);

		void Save(string name, string contents, int format_version);

		void Save(string name, SbsRichData data);

		void Delete(string name);

		bool Exists(string name);
	}
}
