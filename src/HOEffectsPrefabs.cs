/*
 * Holds prefab references for tap, hint, sparkle, pickup and score effects as public fields the
 * Unity editor can assign; it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Assertions;
using DG.Tweening;
using PearlsPeril;
using Alsanor.Signals;

public class HOEffectsPrefabs : MonoBehaviour
{
    public GameObject missedTapPrefab;
    public GameObject hintEffectPrefab;
    public GameObject sparkleEffectPrefab;
    public GameObject tapGizmo;
    public GameObject itemPickup;
    public GameObject itemFoundParticleEffect;
    public GameObject eventPickup;
    public GameObject scoreParticles;
}
