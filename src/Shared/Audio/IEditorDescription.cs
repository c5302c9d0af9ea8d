namespace Shared.Audio
{
	/// <summary>
	/// A component that names what it holds (the sound file) for the editor's inspector.
	/// </summary>
	public interface IEditorDescription
	{
		string GetEditorDescription();
	}
}
