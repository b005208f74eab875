namespace Primary.ViewModels
{
    /// <summary>
    /// One weighed piece of an order, sent in orderPiecesList of /order/add and of the order
    /// update. Public fields, serialized as they are named.
    /// </summary>
    public class OrderPieces
    {
        public int? orderId;
        public decimal? length;
        public decimal? width;
        public decimal? height;
        public decimal? scaleWeight;
        public decimal? volumetricWeight;
        public decimal? weight;
        public string volumetricWeightDescription;
        public string memo;
    }
}
