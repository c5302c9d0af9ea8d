///////////////////////////////////////////////////////////////////////////////
//Retrieve Magic8Ball Predictions
///////////////////////////////////////////////////////////////////////////////
using System.Collections;
using System.Linq;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.Shared;
using System.Collections.Generic;

namespace PearlsPeril.Magic8Ball
{
    /// <summary>
    /// Fetches the named prediction from the backend and writes the result into the prediction
    /// storage of type T, resolved from the injected context.
    /// </summary>
    public class RetrieveMagic8BallPrediction
    {
        [Inject]
        public IContext context;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public IMagic8BallBackendService backendService;

        /// <summary>
        /// Runs the fetch as a coroutine on the injected runner and returns the handle, so a caller
        /// can yield on it and read the storage only after the prediction has been written.
        /// </summary>
        public UnityEngine.Coroutine Execute<T>(string name=null, int timeoutInSeconds=10) where T : IPredictionStorage
        {
            return wooroutineRunner.StartCoroutine(ExecuteRoutine<T>(name, timeoutInSeconds));
        }

        IEnumerator ExecuteRoutine<T>(string name, int timeoutInSeconds) where T : IPredictionStorage
        {
            var request = backendService.RequestPredictions(name, timeoutInSeconds);
            // Suspends until the backend request finishes; HasError and ReturnValue are read only
            // after this point.
            yield return request;

            Magic8BallPrediction prediction = null;
            if (!request.HasError)
            {
                var response = request.ReturnValue;
                if (response != null && response.models != null)
                {
                    // Takes the first model whose name equals the requested name, so any later
                    // models with the same name are ignored; a null name matches only models whose
                    // name is null.
                    var responseData = response.models.FirstOrDefault(x => x.name == name);
                    if (responseData != null && !string.IsNullOrEmpty(responseData.value))
                    {
                        // The timestamp comes from the response as a whole, not from the matched
                        // model, and is converted from Unix time.
                        var predictionTime = response.time.FromUnixTimeStamp();
                        prediction = new Magic8BallPrediction(responseData.name, responseData.value, predictionTime);
                    }
                }
            }

            var storage = context.Get<T>();
            // Storage is written on every completed run: a backend error, a null response or model
            // list, no matching name, or an empty value all store a default-constructed prediction
            // instead of leaving the previous one.
            storage.SetPrediction(prediction ?? new Magic8BallPrediction());
        }
    }
}
///////////////////////////////////////////////////////////////////////////////
//Targeted Offers
///////////////////////////////////////////////////////////////////////////////

namespace PearlsPeril.Magic8Ball
{
    public class TargetedOffersService : ITargetedOffersService, IPredictionStorage
    {
        const string NONE_IDENTIFIER = "none";
        const string NONE_NOT_REACHABLE = "none-not-reachable";

        /// <summary>
        /// Starts with a default prediction so the properties below can be read before any fetch
        /// has completed.
        /// </summary>
        Magic8BallPrediction prediction = new Magic8BallPrediction();
        public string TargetedOfferId
        {
            get
            {
                // If the prediction is unavailable the id is "none-not-reachable"; if it is
                // available but its value is null the id is "none"; otherwise the value is
                // returned.
                var targetedOfferId = NONE_NOT_REACHABLE;
                if (prediction.IsAvailable)
                {
                    targetedOfferId = prediction.Value ?? NONE_IDENTIFIER;
                }
                return targetedOfferId;
            }
        }

        public void SetPrediction(Magic8BallPrediction prediction)
        {
            this.prediction = prediction;
        }

        public bool IsAvailable {
            // Also false when the backend value is literally "none", because the id is compared to
            // that string after the null substitution above.
            get { return prediction.IsAvailable && TargetedOfferId != NONE_IDENTIFIER; }
        }
    }
}
