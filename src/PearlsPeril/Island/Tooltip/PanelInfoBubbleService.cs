/*
 * Keeps at most one info bubble per iso item, all parented under a single CanvasGroup container.
 * Init must supply the container before panels are added or transparency and interactivity are
 * set. Bubbles come in through AddPanel and report touches and pointer entry back here, and this
 * class forwards them to the interaction delegator or to mouse hover. HideAll and ShowAll toggle
 * the whole container, while ShowPanel and HidePanel act on single bubbles.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Island.Interaction;
using PearlsPeril.Island.IsoItems;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.Tooltip 
{
	public class PanelInfoBubbleService : IPanelInfoBubbleService, IPanelInfoInteractionHandler, IDisposable 
	{
		[Inject]
		public IIslandInteractionDelegator islandInteractionDelegator;

		[Inject]
		public IIsoItemViewControllerService isoItemViewControllerService;

		[Inject]
		public IMouseHover mouseHover;

		private readonly Dictionary<IsoItem, PanelInfoBubble> views = new Dictionary<IsoItem, PanelInfoBubble>();

		private CanvasGroup container;
		/// <summary>
		/// Starts true, so a call to SetInteractive(true) before any call with false leaves the
		/// container untouched.
		/// </summary>
		private bool interactive = true;


		public void Dispose() 
		{
			views.Clear();
		}

		public void HandleButtonTouched( IsoItem isoItem ) 
		{
			islandInteractionDelegator.HandleItemSelectedFromPanelInfoBubble(isoItem);
		}

		public void HandlePointerEnter( IsoItem isoItem ) 
		{
			if( HasPanel(isoItem) && interactive ) 
			{
				mouseHover.ForceHover(isoItem);
			}
		}


		public void Init( CanvasGroup container ) 
		{
			this.container = container;
		}

		public void AddPanel(IsoItem isoItem, PanelInfoBubble panelInfoBubble) 
		{
			// A second bubble for an item that is already in the map is ignored: it is not
			// parented, initialised or stored.
			if (views.ContainsKey(isoItem))
			{
				return;
			}
			// worldPositionStays is true, so the bubble keeps its current world position when it
			// is moved under the container.
			panelInfoBubble.transform.SetParent(container.transform, true);
			panelInfoBubble.Init(isoItem, this);
			views.Add(isoItem, panelInfoBubble);
		}

		public void RemovePanel( IsoItem isoItem ) 
		{
			if (HasPanel(isoItem))
			{
				var panel = views[isoItem];
				panel.Delete();
				views.Remove(isoItem);
			}
		}

		public void ShowPanel( IsoItem isoItem ) 
		{
			if( HasPanel(isoItem) ) 
			{
				PanelInfoBubble panel = views[isoItem];
				panel.Show();
				// The bubble is placed at the item's tooltip position as it stands at the time of
				// this call.
				UpdatePosition(isoItem);
			}
		}

		public void HidePanel( IsoItem isoItem ) 
		{
			if (HasPanel(isoItem))
			{
				var panel = views[isoItem];
				panel.gameObject.SetActive(false);
			}
		}
		
		public void HideAll() 
		{
			if (container) 
			{
				container.gameObject.SetActive(false);
			}
		}

		public void ShowAll() 
		{
			if (container) 
			{
				container.gameObject.SetActive(true);
			}
		}

		public void SetTransparency(float alpha) 
		{
			container.alpha = alpha;
		}

		public void SetInteractive(bool isInteractive) 
		{
			if (interactive != isInteractive) 
			{
				container.blocksRaycasts = isInteractive;
				container.interactable = isInteractive;
				interactive = isInteractive;
			}
		}
		public bool HasPanel(IsoItem isoItem) 
		{
			return views.ContainsKey(isoItem);
		}

		private void UpdatePosition(IsoItem isoItem) 
		{
			IsoItemViewController viewController = isoItemViewControllerService.GetViewController(isoItem);
			Vector2 position = viewController.GetToolTipPosition();
			PanelInfoBubble panel = views[isoItem];
			panel.transform.position = position;
		}

	}

}
