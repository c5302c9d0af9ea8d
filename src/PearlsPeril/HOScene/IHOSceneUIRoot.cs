/*
 * Declares the root of an HO scene UI, which gives its IHOSceneUIView and its Camera.
 */
namespace PearlsPeril.HOScene
{
    using UnityEngine;

    public interface IHOSceneUIRoot
    {
        IHOSceneUIView UIView { get; }

        Camera GetCamera();
    }
}
