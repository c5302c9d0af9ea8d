/*
 * Internal contract for a tweened value: apply a progress fraction, report duration and validity.
 */
using UnityEngine;


namespace TMPro
{
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
    }
}
