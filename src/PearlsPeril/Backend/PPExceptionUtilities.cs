/*
 * When a session id exists, shortens a URL to its host plus the path segments after the first
 * three, dropping the scheme and the query. Otherwise the URL is returned unchanged.
 */
using System;
using System.Linq;
using PearlsPeril.Shared;
using Alsanor.Downloads;
using Alsanor.UnityFramework;

namespace PearlsPeril.Backend
{
    public static class PPExceptionUtilities
    {
        public static string CleanURL(string url)
        {
            var authenticationService = ServiceLocator.Get<AuthenticationService>(true);
            if (authenticationService != null && authenticationService.SessionId != null)
            {
                var uri = new Uri(url);
                // For a path like /a/b/c/d, the segments are "/", "a/", "b/", "c/", "d", so only
                // "c/" and "d" are joined to the host.
                return UrlUtil.Combine(uri.Host, uri.Segments.Skip(3).ToArray());
            }
            return url;
        }
    }
}
