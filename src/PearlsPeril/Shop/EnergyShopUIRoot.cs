/*
 * Runs an energy shop panel. Show stores a tracking source and activates the object. Enabling
 * picks a content render strategy based on an A/B test, may wait for a targeted-offer prediction,
 * then shows the content view and sends an open event. Disabling deactivates the view and sends a
 * close event. The close button and the back signal both lead to deactivation.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.EnergyShop;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Shop
{
    public class EnergyShopUIRoot : AShopPanel
    {
        [Inject] public Shared.TrackingService trackingService;
        [Inject] public IGameStateService gameStateService;
        [Inject] public ITargetedOffersService targetedOffersService;
        [Inject] public RetrieveMagic8BallPrediction retrieveMagic8BallPrediction;
        
        [SerializeField] private UnityEngine.UI.Button closeButton;
        [SerializeField] private EnergyShopContentView shopContentView;
        
        private const int TEO_TIMEOUT_IN_SECONDS = 3;

        private TrackingSource paymentDetailsTrackingSource;

        public EnergyShopTargetedOffersRenderStrategy targetedOfferRenderingStrategy;
        public EnergyShopContentLegacyRenderStrategy legacyRenderingStrategy;
        
        protected override void Awake()
        {
            // Both strategies are initialised up front because either one can be chosen on each
            // enable, depending on the test.
            targetedOfferRenderingStrategy.Init();
            legacyRenderingStrategy.Init();
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            closeButton.onClick.AddListener( Deactivate );
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener( Deactivate );
            base.OnEnable();
            
            // Running this as a coroutine lets the view wait for the server prediction across
            // frames without blocking.
            StartCoroutine( OnEnableRoutine() );
        }

        private IEnumerator OnEnableRoutine()
        {
            var areTargetedOffersEnabled = gameStateService.GameData.ab_tests.HasTest( "targeted_energy_offers" );
            var strategy = areTargetedOffersEnabled ? (AEnergyShopContentRenderStrategy) targetedOfferRenderingStrategy : legacyRenderingStrategy;

            // The wait is skipped when offers are already available. If the request times out, the
            // targeted strategy chosen above is still passed to the view, because the choice is
            // not re-evaluated.
            if( areTargetedOffersEnabled && !targetedOffersService.IsAvailable)
            {
                // Wait a maximum of 3 seconds to get an answer from the server.
                yield return retrieveMagic8BallPrediction.Execute<ITargetedOffersService>( "energy_conversion", TEO_TIMEOUT_IN_SECONDS );
            }

            shopContentView.Show( strategy, this );
            
            TrackOpenShop( areTargetedOffersEnabled );
        }

        protected override void OnDisable()
        {
            shopContentView.Deactivate();
            TrackCloseShop();
            onBackButtonSignal.RemoveListener( Deactivate );
            base.OnDisable();
        }

        /// <summary>
        /// The source is stored before activation so that the tracking done in OnEnableRoutine can
        /// read it. If the object is already active, only the stored source changes and no new open
        /// event is sent.
        /// </summary>
        public void Show( TrackingSource trackingSource )
        {
            paymentDetailsTrackingSource = trackingSource;
            
            if( !gameObject.activeInHierarchy )
            {
                gameObject.SetActive( true );
            }
        }

        private void Deactivate()
        {
            gameObject.SetActive( false );
        }
        
        private void TrackOpenShop( bool areTargetedOffersEnabled )
        {
            // A source of FROM_UNKOWN turns off payment-detail tracking for this panel.
            if( paymentDetailsTrackingSource == TrackingSource.FROM_UNKOWN ) return;
            
            var trackingParams = new Dictionary<string, object>();

            if( areTargetedOffersEnabled )
            {
                // The offer id is attached only when the targeted-offers test is on.
                trackingParams[ TrackingParameters.ST1 ] = targetedOffersService.TargetedOfferId;
            }
            
            trackingService.TrackPaymentDetails( "payment_details__open_energy_popup", paymentDetailsTrackingSource, trackingParams );
        }

        private void TrackCloseShop()
        {
            // This uses the same guard as TrackOpenShop, so close events follow the same source
            // rule as open events.
            if( paymentDetailsTrackingSource == TrackingSource.FROM_UNKOWN ) return;
            
            trackingService.TrackPaymentDetails( "payment_details__close_energy_popup", paymentDetailsTrackingSource, null );
        }
    }
}
