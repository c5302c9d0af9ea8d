using Alsanor.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.EnergyShop
{
    /// <summary>
    /// One card of the energy shop for one card type. A press dispatches clickedSignal with the
    /// model the card shows; each card type's view fills its own labels in Show.
    /// </summary>
    public abstract class AEnergyCardView : MonoBehaviour
    {
        public EnergyProductCardType productCardType;

        [SerializeField]
        protected Button button;

        public readonly PPSignal<IEnergyCardModel> clickedSignal = new PPSignal<IEnergyCardModel>();

        protected IEnergyCardModel Model { get; private set; }

        protected virtual void Awake()
        {
            button.onClick.AddListener(() => clickedSignal.Dispatch(Model));
        }

        public virtual void Show(IEnergyCardModel model)
        {
            Model = model;
        }

        public virtual void OnReturnToPool()
        {
            Model = null;
        }
    }
}
