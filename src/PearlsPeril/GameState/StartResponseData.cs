/*
 * Field-only holders for backend setup and start replies; GameStateService copies several start
 * fields onto the user's GameStateData.
 */
using PearlsPeril.Config;

namespace PearlsPeril.GameState {

	public class SetupResponseData
	{
		public string session_id;
		public string error;
	}

	public class StartResponseData
	{
		public GameStateData user;
		public SalesConfig auto_sales;
		public int activity_segment;
		public ABTestsState ab_tests;
		public int buyer_segment;
		public int days_since_install;
		public int last_purchase;
		public int last_purchase_amount;
		public float money_spent_total;
	}

}
