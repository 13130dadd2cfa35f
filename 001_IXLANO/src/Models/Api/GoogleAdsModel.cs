/*
 * Pairs a client identifier with a list of Events; both are supplied through the constructor and
 * can still be replaced afterwards.
 */
using System.Collections.Generic;

namespace IXLANO.Models.Api
{
    public class GoogleAdsModel
    {
        public string clientID { get; set; }

        public List<Events> events { get; set; }

        public GoogleAdsModel(string clientID, List<Events> events)
        {
            this.clientID = clientID;
            this.events = events;
        }
    }
}
