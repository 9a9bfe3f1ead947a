using System;
using System.Linq;

namespace MktProApi.Models
{
    /// <summary>
    /// Envelope shared by all order replies: head carries status text, body the typed payload.
    /// </summary>
    public class OrderResponse<T>
    {
        public Reshead head { get; set; }
        public T body { get; set; }
    }

    public  class Reshead
    {
        /// <summary>
        /// Demo responses set status "0" with an empty responseCode to mean success.
        /// </summary>
        public string responseCode { get; set; }
        public string status { get; set; }  
        public string statusDescription { get; set; }  
    }
        /// <summary>
        /// Flattened order outcome combining broker IDs, status and a success flag.
        /// </summary>
        public class OrderResult
        {
            /// <summary>Broker assigned Order ID</summary>
            public int BrokerOrderID { get; set; }

            /// <summary>Your local order reference ID</summary>
            public string RemoteOrderID { get; set; }

            

            /// <summary>Order status returned by broker</summary>
            public string Status { get; set; }

            /// <summary>Broker message</summary>
            public string Message { get; set; }

            /// <summary>True = Order placed, False = Failed</summary>
            public bool IsSuccess { get; set; }

            /// <summary>Response timestamp from broker</summary>
            public DateTime ResponseTime { get; set; }
            public string OrderMode { get; set; }
        }

    
}
