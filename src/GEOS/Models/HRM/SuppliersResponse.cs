/*
 * The GenericResponse fields plus the list of supplier contacts.
 */
using System.Collections.Generic;

namespace GEOS.Models.HRM
{
    public class SuppliersResponse : GenericResponse
    {
        public List<Contact> Suppliers { get; set; }
    }
}
