/*
 * Declares a delegate type that takes one ABTestRequirement and returns a bool.
 */
namespace Alsanor.CoreServices.Unity3D.Alsanor.Services.ConfigService.ABTesting
{
    public delegate bool ABTestRequirementValidator(ABTestRequirement r);
}
