/*
 * Shapes the reply of a box fetch and the objects the packing pages build from it.
 * WMS_FetchBoxesResponse adds a Boxes list to GenericResponse. Each WMS_Box has its customer,
 * size, weights, flags, contents and attachments. WorkOrderGroup gathers box contents under one
 * work order as an observable collection for a grouped list, and WMS_BoxToDisplay holds the
 * per-box values a list row shows.
 */
using GEOS.Models.TSM;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;

namespace GEOS.Models.WMS.Packing
{
    // Used for the response of WS "WMS_FetchBoxes"
    public class WMS_FetchBoxesResponse: GenericResponse
    {
        public List<WMS_Box> Boxes { get; set; }
    }

    public class WMS_Box
    {
        public int Id { get; set; }
        public Customer Customer { get; set; }
        public string Number { get; set; }
        public string Type { get; set; }
        public SizeInCm SizeInCm { get; set; }
        public double TareWeightInKg { get; set; }
        public double GrossWeightInKg { get; set; }
        /// <summary>
        /// Tare, gross and net weights are independent values; none is computed from the others
        /// here.
        /// </summary>
        public double NetWeightInKg { get; set; }
        public bool IsClosed { get; set; }
        public bool IsStackable { get; set; }
        public string OriginOfContents { get; set; }
        public List<WMS_BoxContent> Contents { get; set; }
        public List<Attachment> Attachments { get; set; }
    }


    public class WMS_BoxContent
    {
        public string WorkOrder { get; set; }
        public string ItemNumber { get; set; }
        public string Reference { get; set; }
        public int Quantity { get; set; }

        // Extra
        public ImageSource ImageSource { get; set; }
        /// <summary>
        /// ItemsQty_ColumnWidht is a display width kept per content row, also present on
        /// WMS_BoxToDisplay.
        /// </summary>
        public int ItemsQty_ColumnWidht { get; set; }
    }

    public class WorkOrderGroup : ObservableCollection<WMS_BoxContent>
    {
        /// <summary>
        /// The private setter fixes a group's WorkOrder once constructed.
        /// </summary>
        public string WorkOrder { get; private set; }
        /// <summary>
        /// The base constructor copies the given items into the collection. Later changes to the
        /// source sequence do not reach the group, while adding to or removing from the group
        /// raises collection notices.
        /// </summary>
        public WorkOrderGroup(string workOrder, IEnumerable<WMS_BoxContent> items) : base(items)
        {
            WorkOrder = workOrder;
        }
    }

    public class SizeInCm
    {
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    // Class to display Stackable Boxes in BoxesListViewPage
    public class WMS_BoxToDisplay
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public bool IsOpen { get; set; }
        /// <summary>
        /// IsOpen and IsClosed are two separate flags; nothing here keeps one the opposite of the
        /// other.
        /// </summary>
        public bool IsClosed { get; set; }
        public string StatusString { get; set; }
        public Color StatusBackgroundColor { get; set; }
        public int ItemsQty { get; set; }
        public int ItemsQty_ColumnWidht { get; set; }
        public bool IsStackable { get; set; }
        public Color BoxIsStackableColor { get; set; }
        public string BoxIconStatus { get; set; }
        public string CustomerPlant { get; set; }
        public string CustomerCountry_Flag { get; set; }
        public string Dimensions_LxWxH { get; set; }
        public string Weight { get; set; }
        public double TareWeightInKg { get; set; }
        /// <summary>
        /// TareWeightInKg and SizeInCm keep raw values next to the formatted Weight and
        /// Dimensions_LxWxH texts.
        /// </summary>
        public SizeInCm SizeInCm { get; set; }
    }
}
