/*
 * Defines a lookup that returns a Unity Material for a given name.
 */
using UnityEngine;

namespace Shared.Scripts
{
    public interface IMaterialLibrary
    {
        Material Get(string name);
    }
}
