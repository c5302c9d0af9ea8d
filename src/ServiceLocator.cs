/*
 * An empty global-namespace subclass that exposes the framework ServiceLocator's static members
 * under this name.
 */
using UnityEngine;
using Alsanor.Coroutines;
using PearlsPeril;
using Alsanor.UnityFramework;

public class ServiceLocator : Alsanor.UnityFramework.ServiceLocator
{
}
