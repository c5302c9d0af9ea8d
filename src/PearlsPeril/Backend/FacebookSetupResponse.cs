/*
 * Plain field container for a setup reply carrying session id, transaction id, days since install
 * and buyer flag.
 */
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;


#pragma warning disable 0649, 0169

namespace PearlsPeril.Backend
{
    public class FacebookSetupResponse
    {
        public string session_id;
        public int transaction_id;
        public int days_since_install;
        public bool buyer;
    }
}
