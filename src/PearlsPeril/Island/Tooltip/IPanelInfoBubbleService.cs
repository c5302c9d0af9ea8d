/*
 * Manages bubbles per IsoItem inside a CanvasGroup container: add, remove, show, hide and query
 * one panel, plus group-wide show, hide, transparency and interactivity; it also inherits the
 * touch and pointer-enter handlers and IDisposable.
 */
using System;
using UnityEngine;

namespace PearlsPeril.Island.Tooltip
{
	public interface IPanelInfoBubbleService : IPanelInfoInteractionHandler, IDisposable
	{
		void Init(CanvasGroup container);

		void AddPanel(IsoItem isoItem, PanelInfoBubble panelInfoBubble);

		void RemovePanel(IsoItem isoItem);

		void ShowPanel(IsoItem isoItem);

		void HidePanel(IsoItem isoItem);

		void HideAll();

		void ShowAll();

		void SetTransparency(float alpha);

		void SetInteractive(bool isInteractive);

		bool HasPanel(IsoItem isoItem);
	}
}
