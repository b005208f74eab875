using System;

namespace Primary.ViewModels
{
    /// <summary>
    /// One waybill line of a forwarded bag, posted in siteForwardingItems to /siteForwarding/add,
    /// /siteForwarding/update and /siteForwarding/receive.
    /// </summary>
    public class SiteForwardingItem
    {
        public Nullable<int> id;
        public string bagNum;
        public string waybillNum;
        public Nullable<int> sendPieces;
        public Nullable<int> receivePieces;
        public Nullable<int> match;
    }
}
