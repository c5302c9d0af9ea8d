/*
 * Logs a derived grid size once at start: a 50 diagonal gives a side of 50/√2 ≈ 35.36, which times
 * 80 logs about 2828.4.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
    public class DebugGridBehaviour : MonoBehaviour
    {
        public float tileDiagonal = 100f;

        void Start()
        {
            var size = GetSize(50f);
            size *= 40f * 2f;
            Debug.Log(size);
        }

        void Update()
        {
        }

        float GetSize(float diagonal)
        {
            return diagonal / Mathf.Sqrt(2);
        }

        float GetDiagonal(float size)
        {
            return Mathf.Sqrt(size * size + size * size);
        }
    }
}
