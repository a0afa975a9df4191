/*
 * Article id and quantity with snake_case names, the same shape as SparePartBodyToPost.
 */
namespace GEOS.Models.TSM.Orders
{
    public class EditSparePartModel
    {
        public int article_id { get; set; }
        public int quantity { get; set; }
    }
}
