/*
 * Declares public fields on the drawer view model: one list of components, ten single component
 * references and one selected component. Nothing shown here fills or reads them, so any code that
 * relies on their values has to assign them first.
 */
using GEOS.Models;
using GEOS.Models.TSM;
using GEOS.ViewModels.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GEOS.ViewModels.TSM.QRModule
{
    public partial class ModuleTSM_DrawerViewModel : BaseViewModel
    {
        #region [- VARIABLES -]

        public List<TSM_Component> listOfAllDrawing;
        /// <summary>
        /// Despite the list prefix, this field and the nine after it each hold a single component,
        /// not a collection.
        /// </summary>
        public TSM_Component listOfChambers;
        public TSM_Component listOfPrivatization;
        public TSM_Component listOfBoxForWireTransition;
        public TSM_Component listOfTrayRack;
        public TSM_Component listOfConduit;
        public TSM_Component listOfTrays;
        public TSM_Component listOfTensionMember;
        public TSM_Component listOfMicroDuct;
        public TSM_Component listOfBarrelUnderStructureDuctBank;
        public TSM_Component listOfStructureCable;


        public TSM_Component selectedValue;
        #endregion
    }
}
