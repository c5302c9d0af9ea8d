/*
 * Declares access to manifest, session and bootstrap data for the WebGL backend, with the
 * bootstrap type chosen by the caller.
 */
namespace PearlsPeril.Backend
{
    public interface IWebGLBackend
    {
        WebGLBackendManifestData GetManifestData();
        WebGLBackendSessionData GetSessionData();
        T GetBootstrapData<T>();
    }
}
