/*
 * Article id and quantity in snake_case, the same two fields as EditSparePartModel.
 */
namespace GEOS.Models.TSM.Orders
{
    public class SparePartBodyToPost
    {
        public int article_id { get; set; }
        public int quantity { get; set; }
    }
}
