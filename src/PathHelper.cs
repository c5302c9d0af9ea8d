/// <summary>
/// Builds paths under Unity's data folder and falls back to a fixed relative path under Assets when
/// reading Application.dataPath or combining throws.
/// </summary>
public class PathHelper
{
	public static string FixturesPath
	{
		get 
		{
			try 
			{
                return System.IO.Path.Combine(UnityEngine.Application.dataPath, "Tests/Editor/Fixtures/");
			} 
			catch 
			{
        		return "../../../Assets/Tests/Editor/Fixtures/";
			}
		}
	}
	
	public static string GetFullPath(string relativePath)
	{
		try
		{
            return System.IO.Path.Combine(UnityEngine.Application.dataPath, relativePath);
        }
        catch
        {
            return "../../../Assets/" + relativePath;
        }
	}
}
