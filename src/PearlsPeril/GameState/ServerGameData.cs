namespace PearlsPeril.GameState
{
    //NOTE: Size and order matter for server data structs!
    //This is ugly, obscure stuff, but needed to be done like this.
    public class ServerGameData
    {
        /// <summary>
        /// Field names must stay the same as the server's JSON keys.
        /// </summary>
        public GameStateData user;
        public Config.SalesConfig auto_sales;
        public int activity_segment;
        public ABTestsState ab_tests;
        public bool buyer;
        public int buyer_segment;
        public string session_id;
        public int transaction_id;
        public int days_since_install;
        /// <summary>
        /// Read as a server error string, separate from the game data.
        /// </summary>
        public string error;
        public int last_purchase;
        public int last_purchase_amount;
    }
}
