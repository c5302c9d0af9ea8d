// Stand-in for the Unity engine: EventSystem, which owns the selection and runs the current input module each frame.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Enabled systems share a list whose first entry is current; only that one runs Update, which
	/// ticks the active modules, switches to the first willing one and processes it.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

		private readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();

		private BaseInputModule m_CurrentInputModule;

		[SerializeField]
		private int m_DragThreshold = 10;

		private GameObject m_CurrentSelected;

		private bool m_SelectionGuard;

		public static EventSystem current
		{
			get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
			set
			{
				int index = m_EventSystems.IndexOf(value);
				if (index >= 0)
				{
					m_EventSystems.RemoveAt(index);
					m_EventSystems.Insert(0, value);
				}
			}
		}

		public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }

		public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		public bool alreadySelecting { get { return m_SelectionGuard; } }

		public void UpdateModules()
		{
			GetComponents(m_SystemInputModules);
			m_SystemInputModules.RemoveAll(module => !module.IsActive());
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A select made while another is running is dropped silently, while Unity logs an
			// error first.
			if (m_SelectionGuard || selected == m_CurrentSelected)
				return;
			m_SelectionGuard = true;
			try
			{
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			finally
			{
				m_SelectionGuard = false;
			}
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			if (m_CurrentInputModule != null)
			{
				m_CurrentInputModule.DeactivateModule();
				m_CurrentInputModule = null;
			}
			m_EventSystems.Remove(this);
			base.OnDisable();
		}

		protected virtual void Update()
		{
			if (current != this)
				return;
			UpdateModules();
			foreach (BaseInputModule module in m_SystemInputModules)
				module.UpdateModule();
			if (m_CurrentInputModule == null || !m_CurrentInputModule.IsActive() || !m_CurrentInputModule.ShouldActivateModule())
			{
				BaseInputModule next = m_SystemInputModules.Find(module => module.ShouldActivateModule());
				if (next != null)
					ChangeEventModule(next);
			}
			if (m_CurrentInputModule != null)
				m_CurrentInputModule.Process();
		}

		private void ChangeEventModule(BaseInputModule module)
		{
			if (m_CurrentInputModule == module)
				return;
			if (m_CurrentInputModule != null)
				m_CurrentInputModule.DeactivateModule();
			module.ActivateModule();
			m_CurrentInputModule = module;
		}
	}
}
