/*
 * Pairs a purchase-order id with a transition id in one message.
 */
namespace GEOS.Models.SRM
{
    public class MessageToTransitionPO
    {
        public int IdPO{ get; set; }
        public int IdTransition { get; set; }
    }
}
