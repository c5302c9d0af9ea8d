/*
 * Image that bakes a Gradient into a one-row texture and passes it to its material along with the
 * gradient type and rotation. Start and UpdateGradient rebuild the texture. UpdateMaterial sets
 * _GradientTex, a radial flag and the rotation in radians.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Scripts.UI
{
    public class GradientImage : Image
    {
        public enum GradientType
        {
            Linear = 0,
            Reflected = 1,
            Radial = 2,
        }

        public Gradient gradient;
        public GradientType gradientType;
        [Range(0f, 360f)]
        public float gradientRotation;
        public bool invertGradient;

        public Texture2D gradientTexture;

        [Range(2, 128)]
        public int gradientTextureSize = 16;


        public void UpdateGradient()
        {
            GenerateTexture();
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            material.SetTexture("_GradientTex", gradientTexture);
            // Reflected is sent as 0, the same as Linear, because its mirroring is already baked
            // into the texture.
            material.SetInt("_GradientType", (gradientType == GradientType.Radial) ? 1 : 0);
            material.SetFloat("_GradientRotation", Mathf.Deg2Rad * gradientRotation);
        }

        private void Start()
        {
            UpdateGradient();
        }

        private void GenerateTexture()
        {
            // A new texture is created only when none exists or the size changed; otherwise the
            // existing one is rewritten in place.
            if (gradientTexture == null || gradientTexture.width != gradientTextureSize)
            {
                gradientTexture = new Texture2D(gradientTextureSize, 1, TextureFormat.ARGB32, false) { wrapMode = TextureWrapMode.Clamp };
            }

            if (this.gradient != null)
            {
                for (int x = 0; x < gradientTextureSize; x++)
                {
                    var time = CalculateGradientEvaluateTime(x);
                    Color color = gradient.Evaluate(time);
                    gradientTexture.SetPixel(x, 1, color);
                }
            }

            gradientTexture.Apply(false);
        }

        private float CalculateGradientEvaluateTime(int x)
        {
            // Example: size 16 and x = 12 give 0.75. Reflected folds that to 0.25 and doubles it
            // to 0.5, the same value as x = 4. The last texel gets 15/16, so time 1 is never
            // sampled.
            float time = (float)x / gradientTextureSize;

            if (gradientType == GradientType.Reflected)
            {
                if (time > .5f)
                {
                    time = 1f - time;
                }

                time *= 2f;
            }

            if (invertGradient)
            {
                time = 1f - time;
            }

            return time;
        }
    }
}
