/*
 * Declares four collection backend calls, each returning void rather than a coroutine.
 */
namespace PearlsPeril.Backend
{
	public interface ICollectionsBackendService: IBackendService {
		void ClaimCollectionReward(string setId, string collectionId);
	
		void ClaimMasteryReward();
	
		void ScheduleDelivery(string itemId);
	
		void DeliverCollectionItem();
	}
}
