/*
 * Renders the cloud camera into a render texture, then after each render publishes the map's scale
 * and offset as global shader floats and blurs the texture in place.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
	[RequireComponent(typeof(Camera))]
	public class CloudCameraController : MonoBehaviour
	{
		[SerializeField] GameObject container;
		[SerializeField] RenderTexture cloudsRenderTexture;

		[SerializeField] float blurSize = 3.5f;
		[SerializeField] int blurIterations = 2;

		Camera cloudCamera;
		float cameraAspect;

		void Start()
		{
			cloudCamera = GetComponent<Camera>();
			cloudCamera.SetTargetBuffers(cloudsRenderTexture.colorBuffer, cloudsRenderTexture.depthBuffer);
			// The aspect comes from the texture, so a 1024x512 texture gives 2.
			cameraAspect = cloudsRenderTexture.width / (float)cloudsRenderTexture.height;
		}

		void OnPostRender()
		{
			//Cloud position and size arguments
			Shader.SetGlobalFloat("_CloudMapScaleX", cloudCamera.orthographicSize * 2 * cameraAspect);
			Shader.SetGlobalFloat("_CloudMapScaleY", cloudCamera.orthographicSize * 2);
			Shader.SetGlobalFloat("_CloudMapOffsetX", transform.position.x - cloudCamera.orthographicSize * 2);
			Shader.SetGlobalFloat("_CloudMapOffsetY", transform.position.y - cloudCamera.orthographicSize);

			// No downSample argument is passed, so offsets are not scaled.
			BlurHelper.ApplyBlur(cloudsRenderTexture, blurIterations, blurSize);
		}

		public void SetEnabled(bool enable)
		{
			container.SetActive(enable);
		}

		public void Render()
		{
			cloudCamera.Render();
		}


	}
}
