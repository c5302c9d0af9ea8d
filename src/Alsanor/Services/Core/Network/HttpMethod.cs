/*
 * Enumerates five HTTP request methods: GET, POST, PUT, HEAD and DELETE.
 */
namespace Alsanor.Services.Core.Network {
  public enum HttpMethod {
    GET,
    POST,
    PUT,
    HEAD,
    DELETE
  }
}
