/*
 * Keeps the water object active only when the high-quality graphics feature is on and the player's
 * water quality is High. It applies its mesh sorting order on each enable.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	public class WaterController : ContextBehaviour
	{
		[Inject]    public IPlayerPrefsService   playerPrefsService;
		[Inject]    public IFeaturesService      featuresService;	
		
		private     GameState.GraphicsQuality    Quality
		{
			get
			{
				// With the feature off, the stored player setting is ignored and quality reads as
				// Low.
				if (!featuresService.IsFeatureEnabled(FeatureType.HIGH_QUALITY_GRAPHICS))
				{
					return GraphicsQuality.Low;
				}
					
				GraphicsQuality q = playerPrefsService.Data.graphics.waterQuality;
				return q;
			}
		}
		    
		public 		void                         UpdateQuality()
		{
			gameObject.SetActive(Quality == GraphicsQuality.High);
		}
		
		public int sortingOrder = -2000;
		MeshRenderer meshRenderer;

		void Awake()
		{
			// Injection must come before UpdateQuality, because Quality reads the injected
			// services.
			Context.Inject(this);
			
			UpdateQuality();
		}
		
		void OnEnable()
		{
			SetSortingOrder();
		}

		void SetSortingOrder()
		{
			// The renderer is looked up once and reused, since OnEnable can run many times.
			if (!meshRenderer)
			{
				meshRenderer = GetComponent<MeshRenderer>();
			}
			meshRenderer.sortingOrder = sortingOrder;
		}
	}
}
